/*
 * Runs CommunicationService and ServiceWorker against the local PostgreSQL database and the HTTP
 * server at StandIn, checking recipient rules, body keys, campaign logging, failure mails,
 * in-house storage and the exception log file. The worker tests put rows into the queue table by
 * SQL under a fresh communication-mode GUID, start a worker configured from in-memory settings,
 * wait until a log row or a mail shows up, then stop it. The other tests call Send, CampaignSend,
 * GetRecipient or SendExceptionMail directly and read back log rows and outbox lines, filtered by
 * the API detail code or by a marker.
 */
using System.Web;
using Violet.API.Security;
using Violet.Communication.Models.Configuration;
using Violet.Communication.Services;
using Xunit;
using static BackEnd.Tests.TestEnvironment;

namespace BackEnd.Tests
{
    public class ServiceTests
    {
        static APIDetail Mailgun()
        {
            APIDetail api = Api("MailGun", StandIn + "v3/");
            // The secret key holds the mail domain, matching the domain in the message path that
            // the tests assert.
            api.SecretKey = "mg.test.local";
            return api;
        }

        static ServiceWorker Worker(string serviceName, Guid mode, APIDetail api)
        {
            // The worker reads one API detail from the indexed APIDetails:0 keys. DomainID 7 and
            // ThreadID 1 match what Queue inserts, and the fresh CommunicationMode limits the
            // worker to this test's rows.
            return new ServiceWorker(Config(("ConnectionName", "BackEnd"), ("ServiceName", serviceName), ("CommunicationMode", mode.ToString()), ("Mode", "Email"),
                ("DomainID", "7"), ("ThreadID", "1"), ("APIDetails:0:APIDetails_Code", api.APIDetails_Code.ToString()), ("APIDetails:0:ServiceProvider", api.ServiceProvider),
                ("APIDetails:0:API", api.API), ("APIDetails:0:APIKey", api.APIKey), ("APIDetails:0:SecretKey", api.SecretKey)));
        }

        static void Queue(Guid mode, Guid apiCode, string body)
        {
            // The "to" and "from" columns are quoted because both are SQL reserved words. Only the
            // mode, the API code and the body vary; the strategy and encryption key mirror Item's
            // defaults.
            Rows("INSERT INTO queue (communication_mode, domain_id, thread_id, apidetails_code, \"to\", \"from\", subject, body, email_strategy, encryption_key)" +
                " VALUES (@p0, 7, '1', @p1, 'user@test.local', 'sender@test.local', 'Hello', @p2, 'Default Recipients', 'secret')", mode, apiCode, body);
        }

        [Fact]
        public void StartMailsStartTakesTheQueueThroughMailgunAndMailsStop()
        {
            APIDetail api = Mailgun();
            Guid mode = Guid.NewGuid();
            string serviceName = "Service" + Marker(), body = "Body" + Marker();
            Queue(mode, api.APIDetails_Code, body);
            ServiceWorker worker = Worker(serviceName, mode, api);
            // The worker sends on another thread, so after StartAsync the test polls with WaitFor
            // until the log row appears.
            worker.StartAsync(CancellationToken.None).Wait();
            Assert.True(WaitFor(() => Logs(api).Count == 1));
            worker.StopAsync(CancellationToken.None).Wait();

            // Every row queued under this mode must have been taken by now.
            Assert.Empty(Rows("SELECT 1 FROM queue WHERE communication_mode = @p0 AND NOT is_taken", mode));
            Assert.Equal("user@test.local", Logs(api)[0]["to"]);
            // The logged response is the provider's JSON answer, checked only for an id field.
            Assert.Contains("\"id\"", (string)Logs(api)[0]["response"]);
            Assert.Equal("/v3/mg.test.local/messages", (string)Assert.Single(Requests(body))["path"]);
            // The start and stop notices are found by the service name, and the start mail comes
            // first in outbox order.
            Assert.Contains("Service%20Started", (string)Requests(serviceName)[0]["body"]);
            Assert.Contains("Service%20Stopped", (string)Requests(serviceName)[1]["body"]);
        }

        [Fact]
        public void AnExceptionOutOfABatchIsLoggedToTheThreadFileAndMailedWithIt()
        {
            Guid mode = Guid.NewGuid();
            string serviceName = "Service" + Marker();
            // No API detail matches this item, so the batch throws.
            Queue(mode, Guid.NewGuid(), "Body");
            ServiceWorker worker = Worker(serviceName, mode, Mailgun());
            worker.StartAsync(CancellationToken.None).Wait();
            // Two mails carry the service name by this point, the start notice and the error mail;
            // the stop mail can only follow StopAsync, so index 1 is the error mail.
            Assert.True(WaitFor(() => Requests(serviceName).Count == 2));
            worker.StopAsync(CancellationToken.None).Wait();

            string mail = (string)Requests(serviceName)[1]["body"];
            Assert.Contains("Service Error Occured", mail);
            // The error mail attaches the thread's logs.log, whose rows begin with the service
            // name and a tab, as the LoggingService test shows.
            Assert.Contains("filename=\"logs.log\"", mail);
            Assert.Contains(serviceName + "\t", mail);
            // The expected text is the start of the .NET NullReferenceException message.
            Assert.Contains("Object reference not set", mail);
        }

        [Fact]
        public void SeparateStrategySendsOneMailPerAddressEachWithItsOwnUnsubscribeLink()
        {
            APIDetail api = Mailgun();
            string marker = Marker();
            // This item has two To addresses and an unsubscribe placeholder; the second item has
            // only a CC address and no To.
            var item = Item(api, "a@test.local|b@test.local", "Leave: {{User_Unsubscribe_Link}} " + marker);
            var ccOnly = Item(api, "");
            ccOnly.CC = "c@test.local";
            item.EmailStrategy = ccOnly.EmailStrategy = "Separate email TO Multiple IDs";
            // The CC-only item is sent first yet yields no log row, so the logs hold just the two
            // To addresses, in order.
            Send(api, "Email", ccOnly, item);

            var logs = Logs(api);
            Assert.Equal(new[] { "a@test.local", "b@test.local" }, logs.Select(row => (string)row["to"]));
            // One request per address, since each mail goes out on its own.
            Assert.Equal(2, Requests(marker).Count);
            foreach (var row in logs)
            {
                // Expected link: the row's log_code encrypted with the item's key "secret", then
                // URL-encoded three times, standing in place of the placeholder in the logged
                // body.
                string link = HttpUtility.UrlEncode(HttpUtility.UrlEncode(HttpUtility.UrlEncode(ClsEncryption.EncryptString(row["log_code"].ToString(), "secret"))));
                Assert.Equal("Leave: " + link + " " + marker, row["body"]);
            }
        }

        [Fact]
        public void AGroupWithNoAddressIsLoggedAsInvalidAndNotSent()
        {
            APIDetail api = Mailgun();
            // Personal entries don't count under Default Recipients.
            var item = Item(api, "P:p@test.local");
            Send(api, "Email", item);

            Assert.Equal("Invalid recipients", Assert.Single(Logs(api))["response"]);
            // With no address left there is a single log row saying Invalid recipients, and no
            // outbox line holds the marker, which is the second word of Item's default body.
            Assert.Empty(Requests(item.Body.Split(' ')[1]));
        }

        [Fact]
        public void AnUnfilledKeyRedirectsTheMailToSupportAsInvalidMailBody()
        {
            APIDetail api = Mailgun();
            string marker = Marker();
            // Neither key has a value to fill it.
            Send(api, "Email", Item(api, "user@test.local", "Hi {{Name}}, code {{Code}} " + marker));

            var log = Assert.Single(Logs(api));
            // The unfilled keys are listed by name, comma-separated, in the order they appear in
            // the body.
            Assert.Equal("Invalid Mail Body Key not replaced : Name,Code", log["response"]);
            // The log and the mail go to the item's SupportEmailID instead of the recipient, and
            // the recipient's encoded address must not appear in the mail.
            Assert.Equal("support@test.local", log["to"]);
            string mail = (string)Assert.Single(Requests(marker))["body"];
            Assert.Contains("to=support%40test.local", mail);
            Assert.DoesNotContain("user%40test.local", mail);
        }

        /// <summary>
        /// An item with no To, sent through the mail provider or one of several messaging and SMS
        /// providers, must log Invalid recipients once in campaign_log and write nothing to log.
        /// The CC is empty in the mail row and filled in the others.
        /// </summary>
        [Theory]
        [InlineData("MailGun", "")]
        [InlineData("GupShup", "c@test.local")]
        [InlineData("Interakt", "c@test.local")]
        [InlineData("Kapture", "c@test.local")]
        [InlineData("Chat360", "c@test.local")]
        [InlineData("MayTapi", "c@test.local")]
        [InlineData("waultimate", "c@test.local")]
        [InlineData("ElvonexSMS", "c@test.local")]
        [InlineData("ElvonexMFSMS", "c@test.local")]
        public void CampaignLogsAnItemWithoutToOnceInTheCampaignLog(string provider, string cc)
        {
            APIDetail api = Api(provider);
            var item = Item(api, "");
            item.CC = cc;
            Service().CampaignSend(new List<APIDetail>() { api }, Guid.NewGuid(), "SMS", 7, "1", queueItem: new[] { item });

            Assert.Equal("Invalid recipients", Assert.Single(Logs(api, "campaign_log"))["response"]);
            Assert.Empty(Logs(api));
        }

        [Fact]
        public void GetRecipientAppliesEachStrategyAndLeavesOutUnsubscribed()
        {
            // Both addresses are unsubscribed at domain 7: gone with a NULL sender, and
            // otherSender only from one other sender.
            string gone = Marker() + "@test.local", otherSender = Marker() + "@test.local";
            Rows("INSERT INTO unsubscribes (email, sender, domain_id) VALUES (@p0, NULL, 7), (@p1, 'other@test.local', 7)", gone, otherSender);
            var service = Service();
            // One plain address, a P:-marked personal address joined by '~' to gone, and
            // otherSender.
            string to = "a@test.local|P:p@test.local~" + gone + "|" + otherSender;

            // Default Recipients keeps the plain addresses without gone, passes CC through and
            // drops the personal entry, so personalAddress is null.
            var byDefault = service.GetRecipient(to, "c@test.local", null, "Default Recipients", "sender@test.local", 7);
            Assert.Equal("a@test.local," + otherSender, byDefault.officialAddress.To);
            Assert.Equal("c@test.local", byDefault.officialAddress.CC);
            Assert.Null(byDefault.personalAddress);

            // Either OR keeps the official addresses while any remain after unsubscribes. In the
            // next call the only official address is gone, so the personal address is used
            // instead.
            Assert.Equal("a@test.local," + otherSender, service.GetRecipient(to, null, null, "Either OR", "sender@test.local", 7).officialAddress.To);
            Assert.Equal("p@test.local", service.GetRecipient("P:p@test.local|" + gone, null, null, "Either OR", "sender@test.local", 7).officialAddress.To);
            // When the sender is the one otherSender unsubscribed from, that address is dropped
            // and To is empty.
            Assert.Empty(service.GetRecipient(otherSender, null, null, "Either OR", "other@test.local", 7).officialAddress.To);

            // Single email TO Multiple IDs puts the official and personal addresses into one To,
            // and the unsubscribed gone is removed from BCC as well.
            Assert.Equal("a@test.local,p@test.local," + otherSender, service.GetRecipient(to, null, null, "Single email TO Multiple IDs", "sender@test.local", 7).officialAddress.To);
            Assert.Empty(service.GetRecipient(gone, gone, gone, "Single email TO Multiple IDs", "sender@test.local", 7).officialAddress.BCC);

            // Separate email TO Multiple IDs returns the official and personal addresses as
            // separate sets.
            var separate = service.GetRecipient(to, null, null, "Separate email TO Multiple IDs", "sender@test.local", 7);
            Assert.Equal("a@test.local," + otherSender, separate.officialAddress.To);
            Assert.Equal("p@test.local", separate.personalAddress.To);

            // An unknown strategy name yields no official address set at all.
            Assert.Null(service.GetRecipient(to, null, null, "Nobody", "sender@test.local", 7).officialAddress);
        }

        [Fact]
        public void ExceptionMailReachesSupportAndFlagsTheCampaignLog()
        {
            APIDetail api = Api("GupShup");
            var item = Item(api, "9876543210");
            // Extras carries the campaign_log code that the failure marks.
            item.Extras = Guid.NewGuid().ToString();
            Rows("INSERT INTO campaign_log (log_code) VALUES (@p0::uuid)", item.Extras);
            string marker = Marker();
            // The exception message carries the marker, so both the outbox line and the
            // fail_reason can be found by it.
            Service().SendExceptionMail(item, new Exception("Refused " + marker), "GupShup");

            var mail = Assert.Single(Requests(marker));
            Assert.Equal("/v3/mg.test.local/messages", (string)mail["path"]);
            Assert.Contains("to=support%40test.local", (string)mail["body"]);
            var flagged = Assert.Single(Rows("SELECT is_failed, fail_reason FROM campaign_log WHERE log_code = @p0::uuid", item.Extras));
            // is_failed must be set, and fail_reason must hold the exception message unchanged.
            Assert.Equal(true, flagged["is_failed"]);
            Assert.Equal("Refused " + marker, flagged["fail_reason"]);
        }

        [Theory]
        [InlineData("InApp", "in_app_notifications", "Notification sent successfully.")]
        [InlineData("Announcements", "announcements", "Announcements sent successfully.")]
        public void InHouseProviderStoresTheItemForTheApp(string mode, string table, string response)
        {
            // This provider name selects in-house storage, and Mode picks the table.
            APIDetail api = Api("Violet Alvano Private Limited");
            api.Mode = mode;
            // To holds the user id, which must be stored as 42 in the user_id column.
            var item = Item(api, "42");
            Send(api, mode, item);

            Assert.Equal(response, Assert.Single(Logs(api))["response"]);
            // The stored row is found by the item's body, which is unique to this test.
            var stored = Assert.Single(Rows("SELECT * FROM " + table + " WHERE body = @p0", item.Body));
            Assert.Equal(42L, stored["user_id"]);
            Assert.Equal(item.Subject, stored["subject"]);
        }

        [Fact]
        public void LoggingServiceWritesHeaderAndTabSeparatedRowsPerThread()
        {
            string thread = Marker();
            // The log file lives under the base directory, in a domain/thread/mode/exception-logs
            // folder.
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "7", thread, "Email", "exception-logs", "logs.log");
            var logging = new LoggingService("7", thread, "Email");
            // A time with a PM hour checks that the 12-hour format is used.
            logging.AddExceptionInLogs("7", thread, "Email", new CustomLog() { ServiceName = "Mailer", ErrorOccurredOn = new DateTime(2026, 1, 2, 15, 4, 5), Message = "Broken", InnerExceptionMessage = "Inner", StackTrace = "at Here" });

            string[] lines = File.ReadAllLines(file);
            Assert.Equal("Service Name\tError Occurred On\tMessage\tInner Exception\tStack trace", lines[0]);
            Assert.Equal("Mailer\t02-Jan-2026 03:04:05 PM\tBroken\tInner\tat Here", lines[1]);
            // A new LoggingService for the same domain, thread and mode leaves only the header
            // line, so the earlier row is gone.
            new LoggingService("7", thread, "Email");
            Assert.Single(File.ReadAllLines(file));
            // RemoveFile deletes the file itself.
            logging.RemoveFile("7", thread, "Email");
            Assert.False(File.Exists(file));
        }
    }
}
