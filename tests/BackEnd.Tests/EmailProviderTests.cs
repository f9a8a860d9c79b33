/*
 * Exercises each e-mail provider end to end. Every test builds an APIDetail and one or more items
 * and passes them to Send. It then checks the HTTP requests received, the .eml files stored by the
 * SMTP server, and the rows written to the send log. Mailgun, Microsoft Office 365, three JSON
 * providers and SMTP each get checks of path, authentication and body fields. The Mailgun refusal
 * test follows the failure path through the support resend and the campaign_log fail reason.
 */
using System.Text;
using System.Web;
using Newtonsoft.Json.Linq;
using Violet.Communication.Models.Configuration;
using Xunit;
using static BackEnd.Tests.TestEnvironment;

namespace BackEnd.Tests
{
    public class EmailProviderTests
    {
        static APIDetail Mailgun()
        {
            // SecretKey ends up in the Mailgun request path, as the first test asserts with
            // /v3/{SecretKey}/messages.
            APIDetail api = Api("MailGun", StandIn + "v3/");
            api.SecretKey = "mg" + Marker() + ".test.local";
            return api;
        }

        static APIDetail Smtp(bool extraColumnUsed)
        {
            APIDetail api = Api("SMTP");
            api.IsExtraColumnUsed = extraColumnUsed;
            // Extras carries the SMTP host and port as JSON. extraColumnUsed decides whether they
            // are used: with false, the last test expects no mail and no log row.
            api.Extras = "{\"Host\":\"127.0.0.1\",\"Port\":2525}";
            return api;
        }

        static string Eml(string text)
        {
            // Returns the first stored .eml whose text contains the given string, or null when
            // none does, which the last test relies on.
            return Directory.GetFiles(Outbox, "*.eml").Select(File.ReadAllText).FirstOrDefault(eml => eml.Contains(text));
        }

        static void AssertLoggedAnswer(APIDetail api, string to)
        {
            // Expects exactly one log row for the detail, with the recipient, and a stored JSON
            // response whose message is Queued. Thank you.
            var log = Assert.Single(Logs(api));
            Assert.Equal(to, log["to"]);
            Assert.Equal("Queued. Thank you.", (string)JObject.Parse((string)log["response"])["message"]);
        }

        [Fact]
        public void MailgunPostsTheItemWithTagsAndAttachmentAndLogsTheAnswer()
        {
            APIDetail api = Mailgun();
            string file = Path.Combine(Path.GetTempPath(), Marker() + ".txt"), content = "File" + Marker();
            File.WriteAllText(file, content);
            var item = Item(api, "user@test.local");
            item.CC = "c@test.local";
            item.Tags = "Promo";
            item.EventIdentifier = "signup";
            item.Attachment = file;
            Send(api, "Email", item);

            // A single request containing the file's content shows the attachment was read and
            // sent, and it picks out this test's request.
            var request = Assert.Single(Requests(content));
            Assert.Equal("/v3/" + api.SecretKey + "/messages", (string)request["path"]);
            Assert.Equal("Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("api:" + api.APIKey)), (string)request["headers"]["Authorization"]);
            string body = (string)request["body"];
            // Each field must appear as its own multipart part. o:tag repeats: once for the item's
            // tag and once each for domain, event and template.
            foreach (var (name, value) in new[] { ("from", item.From), ("to", "user@test.local"), ("cc", "c@test.local"), ("subject", item.Subject), ("html", item.Body),
                ("o:tag", "Promo"), ("o:tag", "Domain:test.local"), ("o:tag", "Event:signup"), ("o:tag", "Template:welcome") })
            {
                Assert.Contains("name=\"" + name + "\"\r\n\r\n" + value + "\r\n", body);
            }
            Assert.Contains("filename=\"" + Path.GetFileName(file) + "\"", body);
            AssertLoggedAnswer(api, "user@test.local");
        }

        [Fact]
        public void MailgunRefusalGoesToSupportWithTheExceptionWhichIsLogged()
        {
            APIDetail api = Mailgun();
            // A to value with no @ is answered 400, which starts the failure path.
            var item = Item(api, "not-an-address");
            item.SupportManager = "manager@test.local";
            item.Extras = Guid.NewGuid().ToString();
            // A campaign_log row keyed by the item's Extras lets the test later check that the
            // failure reason was stored against it.
            Rows("INSERT INTO campaign_log (log_code) VALUES (@p0::uuid)", item.Extras);
            string body = item.Body;
            Send(api, "Email", item);

            // The second word of the body finds both the refused request and the resend, because
            // the resend's html ends with the original body.
            var requests = Requests(body.Split(' ')[1]);
            Assert.Equal(2, requests.Count);
            Assert.Contains("to=not-an-address", (string)requests[0]["body"]);
            // The resend is read as a URL-encoded form and goes to the support address with the
            // manager copied.
            var resent = HttpUtility.ParseQueryString((string)requests[1]["body"]);
            Assert.Equal("support@test.local", resent["to"]);
            Assert.Equal("manager@test.local", resent["cc"]);
            Assert.Equal("Communication Management | test.local | Mailgun | " + item.Subject, resent["subject"]);
            Assert.Contains("Dear Support", resent["html"]);
            Assert.EndsWith("<br>" + body, resent["html"]);
            var log = Assert.Single(Logs(api));
            Assert.Equal("not-an-address", log["to"]);
            string message = (string)JObject.Parse((string)log["response"])["Message"];
            // The logged response is JSON whose Message starts with the 400 status, and that whole
            // response text is quoted in the support mail.
            Assert.StartsWith("Provider answered 400", message);
            Assert.Contains((string)log["response"], resent["html"]);
            Assert.Equal(message, Assert.Single(Rows("SELECT fail_reason FROM campaign_log WHERE log_code = @p0::uuid", item.Extras))["fail_reason"]);

            // With no support address the resend is refused too; the item is still logged and
            // the batch goes on.
            APIDetail unsupported = Mailgun();
            var refused = Item(unsupported, "not-an-address");
            refused.SupportEmailID = null;
            // Both items appear in the log in order, so the refused one did not stop the second.
            Send(unsupported, "Email", refused, Item(unsupported, "user@test.local"));
            Assert.Equal(new[] { "not-an-address", "user@test.local" }, Logs(unsupported).Select(row => (string)row["to"]));
        }

        [Fact]
        public void MicrosoftOffice365GetsATokenForTheTenantThenSendsAsTheSenderWithIt()
        {
            APIDetail api = Api("MicrosoftOffice365", StandIn + "graph/v1.0/");
            api.TenantID = "tenant" + Marker();
            var item = Item(api, "user@test.local");
            item.CC = "c@test.local";
            Send(api, "Email", item);

            // Exactly one request contains the tenant: the token form with the API key as
            // client_id, the secret key as client_secret, and client_credentials as the grant.
            var token = Assert.Single(Requests(api.TenantID));
            Assert.Equal("/" + api.TenantID + "/oauth2/v2.0/token", (string)token["path"]);
            var form = HttpUtility.ParseQueryString((string)token["body"]);
            Assert.Equal(new[] { api.APIKey, api.SecretKey, "client_credentials" }, new[] { form["client_id"], form["client_secret"], form["grant_type"] });
            var mail = Assert.Single(Requests(item.Subject));
            Assert.Equal("/graph/v1.0/users/sender@test.local/sendMail", (string)mail["path"]);
            // The mail goes to the sender's sendMail path with a Bearer value of exactly 32
            // lowercase hex digits.
            Assert.Matches("^Bearer [0-9a-f]{32}$", (string)mail["headers"]["Authorization"]);
            var message = JObject.Parse((string)mail["body"])["message"];
            Assert.Equal(item.Body, (string)message["body"]["content"]);
            Assert.Equal("user@test.local", (string)message["toRecipients"][0]["emailAddress"]["address"]);
            Assert.Equal("c@test.local", (string)message["ccRecipients"][0]["emailAddress"]["address"]);
            AssertLoggedAnswer(api, "user@test.local");
        }

        /// <summary>
        /// Each row gives the provider, its base path, the expected request path, and the header
        /// and scheme that carry the API key. It also gives JSON paths for to, cc, from and body;
        /// subject is always read from the top-level subject field.
        /// </summary>
        [Theory]
        [InlineData("SendGrid", "", "/v3/mail/send", "Authorization", "Bearer ", "personalizations[0].to[0].email", "personalizations[0].cc[0].email", "from.email", "content[0].value")]
        [InlineData("Pepipost", "pepipost/v2/", "/pepipost/v2/sendEmail", "api_key", "", "personalizations[0].recipient", "personalizations[0].recipient_cc[0]", "from.fromEmail", "content")]
        [InlineData("NetCoreEmail", "netcore/v5/", "/netcore/v5/mail/send", "api_key", "", "personalizations[0].to[0].email", "cc", "from.email", "content[0].value")]
        public void JsonProviderPostsTheItemWithItsKeyAndLogsTheAnswer(string provider, string apiPath, string path, string header, string scheme, string to, string cc, string from, string body)
        {
            APIDetail api = Api(provider, StandIn + apiPath);
            var item = Item(api, "user@test.local");
            item.CC = "c@test.local";
            Send(api, "Email", item);

            var request = Assert.Single(Requests(item.Subject));
            Assert.Equal(path, (string)request["path"]);
            Assert.Equal(scheme + api.APIKey, (string)request["headers"][header]);
            var json = JObject.Parse((string)request["body"]);
            // SelectToken reads each field by its JSON path. Pepipost's recipient is a plain
            // string, and NetCoreEmail's cc is a top-level field.
            Assert.Equal(new[] { "user@test.local", "c@test.local", item.From, item.Subject, item.Body },
                new[] { to, cc, from, "subject", body }.Select(field => (string)json.SelectToken(field)));
            AssertLoggedAnswer(api, "user@test.local");
        }

        [Fact]
        public void NetCoreEmailSendsOnePerAddressOfToAndNothingWithoutTo()
        {
            APIDetail api = Api("NetCoreEmail", StandIn + "netcore/v5/");
            // A pipe-separated To gives one request per address, each with its own to field, and
            // one log row each.
            var item = Item(api, "a@test.local|b@test.local");
            Send(api, "Email", item);
            // An empty To with only a CC sends nothing, but still logs a row with an empty to and
            // the response Invalid recipients.
            var noTo = Item(api, "");
            noTo.CC = "c@test.local";
            Send(api, "Email", noTo);

            Assert.Equal(new[] { "a@test.local", "b@test.local" }, Requests(item.Subject).Select(r => (string)JObject.Parse((string)r["body"])["to"]));
            Assert.Empty(Requests(noTo.Subject));
            Assert.Equal(new[] { "a@test.local", "b@test.local", "" }, Logs(api).Select(row => (string)row["to"]));
            Assert.Equal("Invalid recipients", Logs(api)[2]["response"]);
        }

        [Fact]
        public void SmtpDeliversTheItemToTheServerInExtrasAndLogsIt()
        {
            APIDetail api = Smtp(true);
            var item = Item(api, "user@test.local");
            item.CC = "c@test.local";
            Send(api, "Email", item);

            string eml = Eml(item.Body);
            Assert.NotNull(eml);
            // Each header line must end in CRLF inside the stored message that Eml found by its
            // body.
            foreach (string line in new[] { "Subject: " + item.Subject, "To: user@test.local", "Cc: c@test.local" })
            {
                Assert.Contains(line + "\r\n", eml);
            }
            var log = Assert.Single(Logs(api));
            Assert.Equal("user@test.local", log["to"]);
            // SMTP logs a fixed success text instead of a provider JSON answer.
            Assert.Equal("Mail sent successfully.", log["response"]);
        }

        [Fact]
        public void SmtpWithoutTheExtraColumnSendsAndLogsNothing()
        {
            APIDetail api = Smtp(false);
            var item = Item(api, "user@test.local");
            Send(api, "Email", item);

            Assert.Null(Eml(item.Body));
            Assert.Empty(Logs(api));
        }
    }
}
