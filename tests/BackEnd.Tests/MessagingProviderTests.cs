/*
 * Sends one queue item at a time through CommunicationService for messaging and push providers,
 * then checks what reached the local HTTP server at StandIn and what landed in the log table.
 * Marked ties an API detail's key and secret to a fresh marker, so Sent(marker) can pick out every
 * outbox line that the send produced. Sent parses JSON bodies into objects so that SelectToken
 * paths can reach inside them. Each test then checks the request fields, their order and count,
 * and the single log row kept under the API detail's code.
 */
using System.Text;
using Newtonsoft.Json.Linq;
using Violet.Communication.Models.Configuration;
using Xunit;
using static BackEnd.Tests.TestEnvironment;

namespace BackEnd.Tests
{
    public class MessagingProviderTests
    {
        // Key and secret carry the marker, so every request of this API detail holds it.
        static APIDetail Marked(string provider, string marker, string url = StandIn)
        {
            APIDetail api = Api(provider, url);
            api.APIKey = "key" + marker;
            api.SecretKey = "secret" + marker;
            return api;
        }

        static List<JObject> Sent(string marker)
        {
            return Requests(marker).Select(request =>
            {
                string body = (string)request["body"];
                // A body that begins with a brace is replaced by its parsed object, so paths such
                // as body.message.token resolve; form and plain-text bodies stay strings, and the
                // Teams test splits its form body by hand.
                if (body.StartsWith("{"))
                {
                    request["body"] = JObject.Parse(body);
                }
                return request;
            }).ToList();
        }

        /// <summary>
        /// Each row gives the provider, the To the item carries, the value that must reach the
        /// provider and the log, a body template in which {m} becomes the marker, and a semicolon
        /// list of path=value checks on the single request. In the Firebase row the item's To and
        /// the sent value differ: the separator in the item's token must arrive as a colon.
        /// </summary>
        [Theory]
        [InlineData("OneSignal", "player1", "player1", "Hello {m}",
            "path=/;headers.Authorization=Basic {secret};body.app_id={from};body.contents.en={body};body.headings.en={subject};body.include_player_ids[0]={to}")]
        [InlineData("Kapture", "employee1", "employee1", "Hello {m}",
            "path=/;headers.Authorization=Basic {basic};body.employee_code={to};body.header={subject};body.description={body};body.sender={from}")]
        [InlineData("Firebase", "device$VIOLET$token", "device:token", "Hello {m}",
            "path=/projects/tenant/messages:send;headers.Authorization=Bearer {key};body.message.token={to};body.message.notification.title={subject};body.message.notification.body={body}")]
        [InlineData("CMWorkplace", "member1", "member1", "Hello {m}",
            "path=/me/messages;query=?access_token={key}%7c{secret};body.recipient.id={to};body.message.text={body}")]
        [InlineData("Chat360", "919876543210", "919876543210", "{\"templateId\":\"{m}\",\"lang\":\"en\"}",
            "path=/;headers.Authorization=Api-Key {key};body.task_name=whatsapp_push_notification;body.task_body[0].client_number={from};body.task_body[0].receiver_number={to};body.task_body[0].template_data.templateId={m}")]
        [InlineData("MayTapi", "919876543210", "919876543210", "{\"type\":\"text\",\"message\":\"{m}\"}",
            "path=/{key}/{from}/sendMessage;headers['x-maytapi-key']={secret};body.type=text;body.to_number={to};body.message={m}")]
        [InlineData("waultimate", "919876543210", "919876543210", "{\"type\":\"text\",\"message\":\"{m}\"}",
            "path=/send;body.instance_id={from};body.access_token={key};body.type=text;body.number={to};body.message={m}")]
        public void ProviderPostsTheItemAndLogsItsAnswer(string provider, string to, string sent, string body, string expected)
        {
            string m = Marker();
            APIDetail api = Marked(provider, m);
            var item = Item(api, to, body.Replace("{m}", m));
            // Expected Basic credential: the key and secret joined by a colon, UTF-8 encoded and
            // then Base64, which only the Kapture row uses.
            string basic = Convert.ToBase64String(Encoding.UTF8.GetBytes(api.APIKey + ":" + api.SecretKey));
            string from = item.From, subject = item.Subject, text = item.Body;
            // All rows share the WhatsApp mode and differ only in provider and item.
            Send(api, "WhatsApp", item);

            // Exactly one outbox line may carry the marker, so a second call or a retry fails the
            // test here.
            var request = Assert.Single(Sent(m));
            // Splitting with a limit of two cuts only at the first '=', so the left side is the
            // JSON path and any later '=' stays in the value.
            foreach (var field in expected.Split(';').Select(spec => spec.Split('=', 2)))
            {
                // Placeholders are filled from the API detail and the item; {to} becomes the sent
                // column, not the item's To.
                string value = field[1].Replace("{m}", m).Replace("{key}", api.APIKey).Replace("{secret}", api.SecretKey).Replace("{basic}", basic)
                    .Replace("{from}", from).Replace("{subject}", subject).Replace("{body}", text).Replace("{to}", sent);
                Assert.Equal(value, (string)request.SelectToken(field[0]));
            }
            // One log row per send under this API detail; its to column holds the transformed
            // number and its response must carry the server's reply text.
            var log = Assert.Single(Logs(api));
            Assert.Equal(sent, log["to"]);
            Assert.Contains("Queued. Thank you.", (string)log["response"]);
        }

        /// <summary>
        /// Each row gives the raw To, the number the provider must receive and the JSON field that
        /// holds it. The rule differs by provider: the ten-digit 9876543210 becomes 919876543210 in
        /// every ten-digit row, while the five-digit 98765 gains 91 for Chat360 and Interakt and is
        /// left as it is for MayTapi and waultimate.
        /// </summary>
        [Theory]
        [InlineData("Chat360", "9876543210", "919876543210", "task_body[0].receiver_number")]
        [InlineData("Chat360", "98765", "9198765", "task_body[0].receiver_number")]
        [InlineData("Interakt", "98765", "9198765", "fullPhoneNumber")]
        [InlineData("MayTapi", "9876543210", "919876543210", "to_number")]
        [InlineData("MayTapi", "98765", "98765", "to_number")]
        [InlineData("waultimate", "9876543210", "919876543210", "number")]
        [InlineData("waultimate", "98765", "98765", "number")]
        public void NinetyOneIsPrefixedUnderEachProvidersLengthRule(string provider, string to, string sent, string field)
        {
            string m = Marker();
            APIDetail api = Marked(provider, m);
            Send(api, "WhatsApp", Item(api, to, "{\"type\":\"text\",\"message\":\"" + m + "\"}"));

            var requests = Sent(m);
            Assert.NotEmpty(requests);
            // Some providers make more than one request per item, as the user-then-event test
            // shows, so every request must carry the prefixed number instead of exactly one.
            Assert.All(requests, request => Assert.Equal(sent, (string)request["body"].SelectToken(field)));
            Assert.Equal(sent, Assert.Single(Logs(api))["to"]);
        }

        [Fact]
        public void InteraktAddsTheUserWithTheirDetailsAndThenSendsTheEvent()
        {
            string m = Marker();
            APIDetail api = Marked("Interakt", m);
            // A random id in a high range makes a clash with user rows from earlier runs unlikely;
            // domain 7 matches the item's Ref_Domain_ID.
            long user = Random.Shared.NextInt64(1L << 40, 1L << 50);
            // Name, email and phone carry the marker and must come back unchanged as traits.
            Rows("INSERT INTO users (domain_id, user_id, name, email, phone_number) VALUES (7, @p0, @p1, @p2, @p3)", user, "Name" + m, m + "@test.local", "Phone" + m);
            var item = Item(api, "919876543210");
            item.Ref_User_ID = user;
            // EntityID is expected back as the Mailbox trait.
            item.EntityID = "Mailbox" + m;
            Send(api, "WhatsApp", item);

            var requests = Sent(m);
            // The assertion fixes the order: the user is added first and the event is sent second.
            Assert.Equal(new[] { "/track/users/", "/track/events/" }, requests.Select(request => (string)request["path"]));
            Assert.All(requests, request =>
            {
                // Here the Authorization header carries the secret key as it is, not
                // Base64-encoded.
                Assert.Equal("Basic " + api.SecretKey, (string)request["headers"]["Authorization"]);
                Assert.Equal("919876543210", (string)request["body"]["fullPhoneNumber"]);
                Assert.Equal(user.ToString(), (string)request["body"]["userId"]);
            });
            var traits = new JObject { ["name"] = "Name" + m, ["email"] = m + "@test.local", ["phoneNumber"] = "Phone" + m, ["Mailbox"] = "Mailbox" + m };
            // DeepEquals requires the traits object to match exactly, so an extra or a missing
            // trait fails.
            Assert.True(JToken.DeepEquals(traits, requests[0]["body"]["traits"]));
            // The event name comes from the TemplateIdentifier that Item sets.
            Assert.Equal("welcome", (string)requests[1]["body"]["event"]);
            var log = Assert.Single(Logs(api));
            Assert.Equal("919876543210", log["to"]);
            Assert.Contains("Queued. Thank you.", (string)log["response"]);
        }

        [Fact]
        public void TeamsChatSignsTheSenderInCreatesTheChatAndPostsTheMessageInIt()
        {
            // The API URL is the graph base, but the token path asserted below starts at the root
            // with the tenant from Api, not under the graph base.
            string m = Marker(), to = m + "@test.local", graph = StandIn + "graph/v1.0/";
            APIDetail api = Marked("MicrosoftTeamsChat", m, graph);
            var item = Item(api, to, "Hello " + m);
            Send(api, "Chat", item);

            var requests = Sent(m);
            // Three calls, in order: the password-grant token request, the chat creation and the
            // message post.
            Assert.Equal(3, requests.Count);
            Assert.Equal("/tenant/oauth2/v2.0/token", (string)requests[0]["path"]);
            string form = (string)requests[0]["body"];
            // The form body is split on '&' so that each pair must match whole; the username is
            // the item's sender, URL-encoded, and the password is the API detail's Password.
            foreach (string pair in new[] { "grant_type=password", "client_id=key" + m, "client_secret=secret" + m, "username=sender%40test.local", "password=password" })
            {
                Assert.Contains(pair, form.Split('&'));
            }
            Assert.Equal("/graph/v1.0/chats", (string)requests[1]["path"]);
            // Members are bound by URLs built on the graph base, sender first and recipient
            // second.
            Assert.Equal(new[] { graph + "users('sender@test.local')", graph + "users('" + to + "')" }, requests[1]["body"]["members"].Select(member => (string)member["user@odata.bind"]));
            // The chat id from the create call, in 36-character GUID form, must appear in the
            // message path.
            Assert.Matches("^/graph/v1.0/chats/[0-9a-f-]{36}/messages$", (string)requests[2]["path"]);
            Assert.Equal(item.Subject, (string)requests[2]["body"]["subject"]);
            Assert.Equal("Hello " + m, (string)requests[2]["body"]["body"]["content"]);
            // The bearer token from the token call is 32 hex characters, and the same token is
            // used for both graph calls.
            string bearer = (string)requests[1]["headers"]["Authorization"];
            Assert.Matches("^Bearer [0-9a-f]{32}$", bearer);
            Assert.Equal(bearer, (string)requests[2]["headers"]["Authorization"]);
            var log = Assert.Single(Logs(api));
            Assert.Equal(to, log["to"]);
            Assert.Contains("Queued. Thank you.", (string)log["response"]);
        }

        [Fact]
        public void TwilioSkipsNumbersWithoutPlusAndMailsSupportWhenTheSendFails()
        {
            // A plain Api rather than Marked, so only the message marker links outbox lines to
            // this test.
            APIDetail api = Api("Twilio");
            string m = Marker();
            // The two numbers are joined by '|'. The one without a leading plus is logged with a
            // null response and is never sent; the plus number is tried, and the test expects that
            // send to fail.
            Send(api, "WhatsApp", Item(api, "9876543210|+15550001111", "Hello " + m));

            var logs = Logs(api);
            Assert.Equal(new[] { "9876543210", "+15550001111" }, logs.Select(row => (string)row["to"]));
            Assert.Null(logs[0]["response"]);
            Assert.StartsWith("Provider answered 0", (string)logs[1]["response"]);
            // The only outbox line with the marker is the support mail on the Mailgun path, and
            // its form body names the provider between encoded pipes.
            var mail = Assert.Single(Requests(m));
            Assert.Equal("/v3/mg.test.local/messages", (string)mail["path"]);
            Assert.Contains("to=support%40test.local", (string)mail["body"]);
            Assert.Contains("%7CTwilio%7C%20Exception%20occurred", (string)mail["body"]);
        }
    }
}
