/*
 * Reads, marks and writes queue, log, unsubscribe, user and in-app rows in PostgreSQL over a
 * single connection that the constructor opens and Dispose releases. The public methods are thin
 * wrappers that pick a fixed table name. They pass it to the shared helpers TakeQueue, AddLog or
 * AddForApp, which build the SQL and run it through Command and Execute. Command binds every value
 * as a parameter. Queue reading is destructive: a row that has been returned is already marked
 * taken.
 */
using Microsoft.Extensions.Configuration;
using Npgsql;
using Violet.Communication.Models.Queue;
using Violet.Communication.Models.WhatsApp.Interakt;

namespace Violet.Communication.BusinessLogicLayer.Events
{
    /// <summary>
    /// The data layer on PostgreSQL (tables in schema.sql): the queues, the logs, unsubscribes,
    /// users and the in-app store. Every value goes in as a parameter.
    /// </summary>
    public class EventProcessing_BL : IDisposable
    {
        /// <summary>
        /// Every command in this class runs on this one connection. Npgsql runs one command at a
        /// time per connection, so each reader has to be disposed before the next command starts,
        /// which the using blocks below do.
        /// </summary>
        readonly NpgsqlConnection connection;

        public EventProcessing_BL(IConfiguration configuration, string connectionName)
        {
            connection = new NpgsqlConnection(configuration.GetConnectionString(connectionName));
            // Opening here means a database that cannot be reached makes the constructor throw,
            // not the first query.
            connection.Open();
        }

        public IList<QueueItem> GetQueue(Guid communicationMode, Guid aPIDetailsCode, long domainID, string threadID, bool serviceCheck)
        {
            // Passing Guid.Empty as aPIDetailsCode matches rows for any provider account. With
            // serviceCheck false, threadID is ignored.
            return TakeQueue("queue", communicationMode, aPIDetailsCode, domainID, threadID, serviceCheck);
        }

        public IList<QueueItem> CampaignGetQueue(Guid communicationMode, Guid aPIDetailsCode, long domainID, string threadID, bool serviceCheck)
        {
            // Same query as GetQueue, run against the campaign table.
            return TakeQueue("campaign_queue", communicationMode, aPIDetailsCode, domainID, threadID, serviceCheck);
        }

        public void AddInLogs(QueueItem item, Guid logCode)
        {
            // The caller supplies logCode. For campaign logs, UpdateFailFlag later finds the row
            // by that same code.
            AddLog("log", item, logCode);
        }

        public void CampaignAddInLogs(QueueItem item, Guid logCode)
        {
            AddLog("campaign_log", item, logCode);
        }

        public void UpdateFailFlag(Guid campaignLogCode, string reason)
        {
            // When no row has this code, nothing changes and no error is raised.
            Execute("UPDATE campaign_log SET is_failed = true, fail_reason = @reason WHERE log_code = @code", ("reason", reason), ("code", campaignLogCode));
        }

        public void AddInAppNotification(QueueItem item)
        {
            AddForApp("in_app_notifications", item);
        }

        public void AddAnnouncements(QueueItem item)
        {
            AddForApp("announcements", item);
        }

        public bool CheckForEmailUnubscribe(string address, string from, long domainID)
        {
            // Email and sender are compared case-insensitively. A row with a null sender blocks
            // every sender for that address and domain; a row with a sender blocks only that one
            // sender.
            using (NpgsqlCommand command = Command("SELECT EXISTS (SELECT 1 FROM unsubscribes WHERE lower(email) = lower(@email) AND domain_id = @domain AND (sender IS NULL OR lower(sender) = lower(@from)))", ("email", address), ("domain", domainID), ("from", from)))
            {
                // EXISTS always yields exactly one boolean row, so the cast never meets a null.
                return (bool)command.ExecuteScalar();
            }
        }

        public traits GetUserdetails(long domainID, long userID)
        {
            // When no user matches, the caller gets this empty object with its fields unset, not
            // null.
            traits traits = new traits();
            using (NpgsqlCommand command = Command("SELECT name, email, phone_number FROM users WHERE domain_id = @domain AND user_id = @user", ("domain", domainID), ("user", userID)))
            using (NpgsqlDataReader reader = command.ExecuteReader())
            {
                // Only the first matching row is read; any further rows with the same domain and
                // user id are ignored.
                if (reader.Read())
                {
                    // The as-cast turns a database null into a C# null.
                    traits.name = reader["name"] as string;
                    traits.email = reader["email"] as string;
                    traits.phoneNumber = reader["phone_number"] as string;
                }
            }
            return traits;
        }

        // Marks the waiting rows as taken in the same statement that reads them, so a row is
        // returned once only, even to several instances at once.
        IList<QueueItem> TakeQueue(string table, Guid communicationMode, Guid aPIDetailsCode, long domainID, string threadID, bool serviceCheck)
        {
            List<QueueItem> items = new List<QueueItem>();
            // The inner select picks waiting rows by mode and domain. "@api = @none" lets
            // Guid.Empty match any account, and "NOT @check" turns off the thread filter. FOR
            // UPDATE SKIP LOCKED passes over rows another transaction holds, so two takers at once
            // get disjoint rows. The table name is joined in as text, but it only ever comes from
            // the two fixed names in the wrappers.
            string sql = "UPDATE " + table + " SET is_taken = true WHERE queue_id IN (SELECT queue_id FROM " + table +
                " WHERE NOT is_taken AND communication_mode = @mode AND domain_id = @domain AND (@api = @none OR apidetails_code = @api)" +
                " AND (NOT @check OR thread_id = @thread) FOR UPDATE SKIP LOCKED) RETURNING *";
            // A null threadID is sent as an empty string. With serviceCheck true, that matches
            // only rows whose thread_id is an empty string.
            using (NpgsqlCommand command = Command(sql, ("mode", communicationMode), ("domain", domainID), ("api", aPIDetailsCode), ("none", Guid.Empty), ("check", serviceCheck), ("thread", threadID ?? string.Empty)))
            using (NpgsqlDataReader reader = command.ExecuteReader())
            {
                // No explicit transaction is used, so the UPDATE commits by itself. Rows stay
                // taken even if the caller's processing fails later. The direct casts below need
                // non-null values in those columns.
                while (reader.Read())
                {
                    items.Add(new QueueItem()
                    {
                        QueueID = (long)reader["queue_id"],
                        APIDetails_Code = (Guid)reader["apidetails_code"],
                        To = reader["to"] as string,
                        CC = reader["cc"] as string,
                        BCC = reader["bcc"] as string,
                        From = reader["from"] as string,
                        Subject = reader["subject"] as string,
                        Body = reader["body"] as string,
                        EmailStrategy = reader["email_strategy"] as string,
                        EncryptionKey = reader["encryption_key"] as string,
                        Extras = reader["extras"] as string,
                        Response = reader["response"] as string,
                        SupportEmailID = reader["support_email_id"] as string,
                        SupportManager = reader["support_manager"] as string,
                        ResponsibleDeveloper = reader["responsible_developer"] as string,
                        Unicode = reader["unicode"] as string,
                        EntityID = reader["entity_id"] as string,
                        DLT_Template_ID = reader["dlt_template_id"] as string,
                        IsInternationalSMSAllowed = (bool)reader["is_international_sms_allowed"],
                        MessageType = reader["message_type"] as string,
                        PN_DeepLink = reader["pn_deeplink"] as string,
                        Attachment = reader["attachment"] as string,
                        IsCalendarInviteasEmailAttachment = (bool)reader["is_calendar_invite_as_email_attachment"],
                        Tags = reader["tags"] as string,
                        DomainName = reader["domain_name"] as string,
                        EventIdentifier = reader["event_identifier"] as string,
                        TemplateIdentifier = reader["template_identifier"] as string,
                        InlineImages = reader["inline_images"] as string,
                        Ref_Domain_ID = (long)reader["domain_id"],
                        Ref_User_ID = (long)reader["ref_user_id"]
                    });
                }
            }
            // RETURNING gives no set order, so the items are sorted by queue id: ids returned as
            // 7, 3, 5 come back as 3, 5, 7.
            return items.OrderBy(x => x.QueueID).ToList();
        }

        void AddLog(string table, QueueItem item, Guid logCode)
        {
            // "to" and "from" are quoted because they are reserved words in PostgreSQL.
            Execute("INSERT INTO " + table + " (log_code, queue_id, apidetails_code, domain_id, \"to\", cc, bcc, \"from\", subject, body, response, extras)" +
                " VALUES (@code, @queue, @api, @domain, @to, @cc, @bcc, @from, @subject, @body, @response, @extras)",
                ("code", logCode), ("queue", item.QueueID), ("api", item.APIDetails_Code), ("domain", item.Ref_Domain_ID), ("to", item.To), ("cc", item.CC), ("bcc", item.BCC),
                ("from", item.From), ("subject", item.Subject), ("body", item.Body), ("response", item.Response), ("extras", item.Extras));
        }

        void AddForApp(string table, QueueItem item)
        {
            // The user id comes from Ref_User_ID and the deep link from PN_DeepLink, so both must
            // be set on the item before storing.
            Execute("INSERT INTO " + table + " (domain_id, user_id, \"to\", \"from\", subject, body, deep_link, attachment)" +
                " VALUES (@domain, @user, @to, @from, @subject, @body, @link, @attachment)",
                ("domain", item.Ref_Domain_ID), ("user", item.Ref_User_ID), ("to", item.To), ("from", item.From), ("subject", item.Subject),
                ("body", item.Body), ("link", item.PN_DeepLink), ("attachment", item.Attachment));
        }

        /// <summary>
        /// Runs a statement for its effect only; the affected-row count is discarded.
        /// </summary>
        void Execute(string sql, params (string name, object value)[] parameters)
        {
            using (NpgsqlCommand command = Command(sql, parameters))
            {
                command.ExecuteNonQuery();
            }
        }

        NpgsqlCommand Command(string sql, params (string name, object value)[] parameters)
        {
            // The command is bound to the shared connection, and disposing it is left to the
            // caller.
            NpgsqlCommand command = new NpgsqlCommand(sql, connection);
            foreach (var (name, value) in parameters)
            {
                // ADO.NET parameters take DBNull rather than null for a missing value.
                NpgsqlParameter parameter = new NpgsqlParameter(name, value ?? DBNull.Value);
                // DBNull carries no type for Npgsql to infer, so a type has to be set explicitly.
                if (value == null)
                {
                    // Only text columns take nulls here.
                    parameter.NpgsqlDbType = NpgsqlTypes.NpgsqlDbType.Text;
                }
                command.Parameters.Add(parameter);
            }
            return command;
        }

        public void Dispose()
        {
            // After this, any call on the object fails because the connection is gone.
            connection.Dispose();
        }
    }
}
