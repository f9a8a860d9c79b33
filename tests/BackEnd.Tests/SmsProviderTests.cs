/*
 * Checks how each SMS provider's request is built and how sends are logged, using the HTTP server
 * at StandIn under a path per provider. Sms points the API detail at that path, Body wraps the
 * text in the JSON envelope that one provider needs, and Flat renders a recorded request as text
 * so expected fragments can be matched with Contains. Further tests cover account-usage codes, a
 * blank number and a provider that cannot be reached.
 */
using System.Text;
using Newtonsoft.Json.Linq;
using Violet.Communication.Models.Configuration;
using Xunit;
using static BackEnd.Tests.TestEnvironment;

namespace BackEnd.Tests
{
    public class SmsProviderTests
    {
        static APIDetail Sms(string provider, string api = null)
        {
            // Each provider gets its own path, so the request path shows which provider sent it; a
            // given URL replaces that path in the unreachable case.
            return Api(provider, api ?? StandIn + "sms/" + provider);
        }

        static string Body(string provider, string text)
        {
            // ElvonexMFSMS takes its text inside a JSON envelope with template id T1; the other
            // providers get the bare text.
            return provider == "ElvonexMFSMS" ? "{\"otpfor\":\"login\",\"otptyp\":\"sms\",\"data\":{\"templateid\":\"T1\",\"content\":\"" + text + "\"}}" : text;
        }

        // Method and query, body, then one "name=value" line per header.
        static string Flat(JObject request)
        {
            // Method and query are joined with no separator, so an expected fragment such as
            // GET?user=... spans both.
            return request["method"] + "" + request["query"] + "\n" + request["body"] + "\n" + string.Join("\n", ((JObject)request["headers"]).Properties().Select(header => header.Name + "=" + header.Value));
        }

        /// <summary>
        /// Each row is a space-separated list of fragments that must all appear in Flat; #n, #t,
        /// #k, #s and #b become the number, text, key, secret and Basic credential. Splitting on
        /// spaces works because the marker text has none.
        /// </summary>
        [Theory]
        [InlineData("OTPZone", "GET?aid=#k&pin=#s&signature=sender%40test.local&mnumber=#n&message=#t")]
        [InlineData("DoveSoft", "GET?user=#k&key=#s&mobile=#n&message=#t&senderid=sender%40test.local&accusage=1")]
        [InlineData("GupShup", "GET?method=SendMessage&send_to=#n&msg=#t&msg_type=TEXT&userid=#k&auth_scheme=plain&password=#s&v=1.1")]
        [InlineData("BRITEDOR", "GET?user=#k&key=#s&mobile=#n&message=#t&senderid=sender%40test.local")]
        [InlineData("RouteMobile", "GET?username=#k&password=#s&type=0&dlr=0&destination=#n&source=sender%40test.local&message=#t")]
        [InlineData("NetCore", "GET?username=#k&password=#s&To=#n&Text=#t&senderid=sender%40test.local")]
        [InlineData("AclMobile", "GET?userId=#k&pass=#s&to=#n&from=sender%40test.local&text=#t")]
        [InlineData("Wizhcomm", "GET?username=#k&password=#s&to=#n&message=#t")]
        [InlineData("MuleSoft", "POST\n{\"mobileNumber\":#n,\"text\":\"#t\",\"source\":\"sender@test.local\",\"type\":\"SMS\", Authorization=Basic #b")]
        [InlineData("ElvonexSMS", "POST\n{\"mobile_no\":\"#n\",\"sms_content\":\"#t\"}\n x-account-id=#k x-template-id=#s x-client-name=sender@test.local")]
        [InlineData("ElvonexMFSMS", "POST?mobile_no=#n\n{\"frmcmp\":\"sender@test.local\",\"otpfor\":\"login\",\"otptyp\":\"sms\",\"data\":{\"creqid\":\"tenant\",\"mobile\":\"#n\",\"email\":\"\",\"templateid\":\"T1\",\"content\":\"#t\"}}\n x-account-id=#k x-template-id=#s x-client-name=sender@test.local")]
        public void SendMakesOneRequestAndOneLogPerNumber(string provider, string expected)
        {
            APIDetail api = Sms(provider);
            string text = Marker(), basic = Convert.ToBase64String(Encoding.UTF8.GetBytes(api.APIKey + ":" + api.SecretKey));
            // Two numbers separated by a comma give two requests and two log rows, in number
            // order.
            Send(api, "SMS", Item(api, "9000000001,9000000002", Body(provider, text)));

            var requests = Requests(text);
            var logs = Logs(api);
            Assert.Equal(2, requests.Count);
            Assert.Equal(2, logs.Count);
            // Request i and log i belong to the number 900000000 followed by i + 1.
            for (int i = 0; i < 2; i++)
            {
                string number = "900000000" + (i + 1);
                Assert.Equal("/sms/" + provider, (string)requests[i]["path"]);
                foreach (string part in expected.Replace("#n", number).Replace("#t", text).Replace("#k", api.APIKey).Replace("#s", api.SecretKey).Replace("#b", basic).Split(' '))
                {
                    Assert.Contains(part, Flat(requests[i]));
                }
                Assert.Equal(number, logs[i]["to"]);
                Assert.Contains("\"message\":\"Queued. Thank you.\"", (string)logs[i]["response"]);
            }
        }

        [Fact]
        public void DoveSoftAccountUsageIsWhatsAppThenInternationalThenPromotionalThenTransactional()
        {
            APIDetail api = Sms("DoveSoft");
            // Four items go to one number, and the expected usage code is 4 in WhatsApp mode, 3
            // for international SMS, 2 for promotional and 1 for transactional.
            var items = Enumerable.Range(0, 4).Select(i => Item(api, "9000000001")).ToArray();
            items[0].IsInternationalSMSAllowed = items[1].IsInternationalSMSAllowed = true;
            items[0].MessageType = items[1].MessageType = items[2].MessageType = "promotional";
            // A null MessageType counts as transactional here, and its Unicode, EntityID and
            // template id are appended to the query after accusage=1.
            items[3].MessageType = null;
            items[3].Unicode = "1";
            items[3].EntityID = "E1";
            items[3].DLT_Template_ID = "T1";
            Send(api, "WhatsApp", items[0]);
            Send(api, "SMS", items[1], items[2], items[3]);

            for (int i = 0; i < 4; i++)
            {
                // Each item's request is found by the marker in its default body; the expected
                // code is 4 - i, so 4, 3, 2, 1.
                Assert.Contains("&accusage=" + (4 - i), (string)Assert.Single(Requests(items[i].Body.Split(' ')[1]))["query"]);
            }
            Assert.EndsWith("&accusage=1&unicode=1&entityid=E1&tempid=T1", (string)Requests(items[3].Body.Split(' ')[1])[0]["query"]);
        }

        [Fact]
        public void MuleSoftSendsABlankNumberAsZero()
        {
            APIDetail api = Sms("MuleSoft");
            string text = Marker();
            // The entry after the comma is blank.
            Send(api, "SMS", Item(api, "9000000001, ", text));

            var requests = Requests(text);
            Assert.Equal(2, requests.Count);
            // The blank number is sent as an unquoted 0 in the JSON body and logged as "0".
            Assert.Contains("\"mobileNumber\":0,", (string)requests[1]["body"]);
            Assert.Equal("0", Logs(api)[1]["to"]);
        }

        [Theory]
        [InlineData("OTPZone")]
        [InlineData("DoveSoft")]
        [InlineData("GupShup")]
        [InlineData("BRITEDOR")]
        [InlineData("RouteMobile")]
        [InlineData("NetCore")]
        [InlineData("AclMobile")]
        [InlineData("Wizhcomm")]
        [InlineData("MuleSoft")]
        [InlineData("ElvonexSMS")]
        [InlineData("ElvonexMFSMS")]
        public void AnUnreachableProviderIsLoggedWithTheErrorAndMailedToSupport(string provider)
        {
            // Port 9 on the loopback address; the test expects the call to get no HTTP answer.
            APIDetail api = Sms(provider, "http://127.0.0.1:9/");
            string text = Marker();
            Send(api, "SMS", Item(api, "9000000001", Body(provider, text)));

            var log = Assert.Single(Logs(api));
            Assert.Equal("9000000001", log["to"]);
            // The failed call is logged with status 0 in its response.
            Assert.StartsWith("Provider answered 0", (string)log["response"]);
            var mail = Assert.Single(Requests(text));
            Assert.Equal("/v3/mg.test.local/messages", (string)mail["path"]);
            Assert.Contains("to=support%40test.local", (string)mail["body"]);
            // The support mail carries the logged response, URL-encoded as it appears in the form
            // body.
            Assert.Contains(Uri.EscapeDataString((string)log["response"]), (string)mail["body"]);
        }
    }
}
