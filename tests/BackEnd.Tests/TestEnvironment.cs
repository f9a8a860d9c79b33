/*
 * Shared helpers for the tests: settings that point at local PostgreSQL, the HTTP server at
 * StandIn and its outbox file, builders for API details and queue items, a Send shortcut, and
 * readers for outbox lines and database rows. Fresh GUIDs from Api, Send and Marker keep each
 * test's rows and requests apart in the shared database and outbox, and Logs and Requests filter
 * on them.
 */
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;
using Npgsql;
using Violet.Communication.Models.Configuration;
using Violet.Communication.Models.Queue;
using Violet.Communication.Services;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BackEnd.Tests
{
    /// <summary>
    /// Test plumbing: settings that point at local PostgreSQL and the provider stand-in, direct
    /// SQL, and the stand-in's outbox.
    /// </summary>
    public static class TestEnvironment
    {
        public const string StandIn = "http://127.0.0.1:5080/";
        public const string ConnectionString = "Host=127.0.0.1;Port=5432;Database=backend;Username=backend;Password=backend";
        /// <summary>
        /// STANDIN_OUTBOX overrides the path; otherwise the path walks five folders up from the
        /// test output directory to the stubs folder.
        /// </summary>
        public static readonly string Outbox = Environment.GetEnvironmentVariable("STANDIN_OUTBOX") ?? Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "..", "stubs", "ProviderStandIn", "outbox");

        public static IConfiguration Config(params (string key, string value)[] settings)
        {
            var values = new Dictionary<string, string>()
            {
                ["ConnectionStrings:BackEnd"] = ConnectionString,
                ["MailgunAPI"] = StandIn + "v3/",
                ["MailgunDomain"] = "mg.test.local",
                ["MailgunKey"] = "mailgun-key",
                ["FromEmail"] = "service@test.local",
                ["To"] = "team@test.local",
                ["SendExceptionalMail"] = "Yes",
                ["SendInformationalMail"] = "Yes",
                ["SendGridAPI"] = StandIn + "v3/mail/send",
                ["MicrosoftLoginAPI"] = StandIn,
                ["DelaySettings:DelayOptions:0"] = "1"
            };
            // Given settings override the defaults key by key, so a test can replace any default.
            foreach (var (key, value) in settings)
            {
                values[key] = value;
            }
            return new ConfigurationBuilder().AddInMemoryCollection(values).Build();
        }

        public static CommunicationService Service()
        {
            // Each call builds a new service with the default settings.
            return new CommunicationService(Config(), "BackEnd");
        }

        public static APIDetail Api(string provider, string api = StandIn)
        {
            // A new APIDetails_Code on each call lets Logs find only this detail's rows; the key
            // and secret carry markers.
            return new APIDetail() { APIDetails_Code = Guid.NewGuid(), ServiceProvider = provider, API = api, APIKey = "key" + Marker(), SecretKey = "secret" + Marker(), TenantID = "tenant", Password = "password" };
        }

        public static QueueItem Item(APIDetail api, string to, string body = null)
        {
            // Body defaults to "Body <marker>", so Body.Split(' ')[1] in the tests is the marker;
            // domain 7 matches the domain that Send passes.
            return new QueueItem()
            {
                APIDetails_Code = api.APIDetails_Code,
                To = to,
                CC = "",
                BCC = "",
                From = "sender@test.local",
                Subject = "Subject " + Marker(),
                Body = body ?? "Body " + Marker(),
                EmailStrategy = "Default Recipients",
                EncryptionKey = "secret",
                SupportEmailID = "support@test.local",
                MessageType = "Transactional",
                DomainName = "test.local",
                TemplateIdentifier = "welcome",
                Ref_Domain_ID = 7,
                Ref_User_ID = 42
            };
        }

        public static void Send(APIDetail api, string mode, params QueueItem[] items)
        {
            // Each call uses a new mode GUID, with domain 7 and thread "1".
            Service().Send(new List<APIDetail>() { api }, Guid.NewGuid(), mode, 7, "1", queueItem: items);
        }

        public static string Marker()
        {
            // Thirty-two hex digits with no dashes, so the marker passes through URL and form
            // encoding unchanged and Contains still finds it in encoded bodies.
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// The requests in the stand-in's outbox whose line holds the text.
        /// </summary>
        public static List<JObject> Requests(string text)
        {
            string file = Path.Combine(Outbox, "requests.jsonl");
            // A missing file means nothing has been sent yet; matching is a substring test on the
            // raw JSON line, done before parsing.
            return !File.Exists(file) ? new List<JObject>() : File.ReadAllLines(file).Where(line => line.Contains(text)).Select(JObject.Parse).ToList();
        }

        /// <summary>
        /// The log rows of one API detail, oldest first.
        /// </summary>
        public static List<Dictionary<string, object>> Logs(APIDetail api, string table = "log")
        {
            // The table name is joined into the SQL, and the callers here pass only the fixed
            // names log and campaign_log.
            return Rows("SELECT * FROM " + table + " WHERE apidetails_code = @p0 ORDER BY log_id", api.APIDetails_Code);
        }

        public static List<Dictionary<string, object>> Rows(string sql, params object[] values)
        {
            var rows = new List<Dictionary<string, object>>();
            using (var connection = new NpgsqlConnection(ConnectionString))
            {
                connection.Open();
                using (var command = new NpgsqlCommand(sql, connection))
                {
                    for (int i = 0; i < values.Length; i++)
                    {
                        // Values bind to @p0, @p1 and so on, in argument order.
                        command.Parameters.AddWithValue("p" + i, values[i]);
                    }
                    // Statements that return no rows, such as INSERT, give an empty list.
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Each row becomes a map from column name to value, with DBNull turned
                            // into null.
                            rows.Add(Enumerable.Range(0, reader.FieldCount).ToDictionary(reader.GetName, i => reader.IsDBNull(i) ? null : reader.GetValue(i)));
                        }
                    }
                }
            }
            return rows;
        }

        /// <summary>
        /// Waits up to ten seconds for a condition that another thread makes true.
        /// </summary>
        public static bool WaitFor(Func<bool> condition)
        {
            // Up to 100 checks, 100 ms apart; the condition is checked once more after the loop,
            // so a success on the last wait still counts.
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
            return condition();
        }
    }
}
