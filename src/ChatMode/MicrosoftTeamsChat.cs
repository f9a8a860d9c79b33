/*
 * Sends a chat message with three requests in order. First it gets a token for the sender with the
 * password grant. Then it creates a one-on-one chat that has sender and recipient as owners.
 * Finally it posts the message into the chat whose id the second call returned. The one bearer
 * token is reused for both Graph calls. The sign-in base URL comes from the MicrosoftLoginAPI
 * setting, with a built-in default.
 */
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using Violet.Communication.Models.ChatMode.MicrosoftTeamsChat;

namespace Violet.Communication.ChatMode
{
    /// <summary>
    /// Teams chat client: signs the sender in (password grant), creates the one-to-one chat through Graph and posts the message in it.
    /// </summary>
    public class MicrosoftTeamsChat
    {
        private readonly APIDetails apiDetails;
        private readonly string loginAPI;

        public MicrosoftTeamsChat(APIDetails apiDetails, IConfiguration configuration)
        {
            this.apiDetails = apiDetails;
            // A null configuration leaves loginAPI null, which the check below treats like a
            // missing setting.
            loginAPI = configuration?["MicrosoftLoginAPI"];
            // Both a missing and an empty setting fall back to the default. The value must end
            // with a slash because the tenant id is appended directly.
            if (string.IsNullOrEmpty(loginAPI))
            {
                loginAPI = "https://login.microsoftonline.com/";
            }
        }

        public async Task<JToken> Send(RequestParameters requestParameters)
        {
            RestRequest tokenRequest = new RestRequest(Method.POST);
            tokenRequest.AddParameter("grant_type", "password");
            tokenRequest.AddParameter("client_id", apiDetails.apiKey);
            tokenRequest.AddParameter("client_secret", apiDetails.secretKey);
            tokenRequest.AddParameter("scope", "Chat.ReadWrite");
            tokenRequest.AddParameter("username", requestParameters.From);
            tokenRequest.AddParameter("password", apiDetails.Password);
            // The token URL is loginAPI, then tenantID, then "/oauth2/v2.0/token". Signing in uses
            // the sender's address from From and the shared password from the account details.
            JToken token = ProviderResponse.Parse(await new RestClient(loginAPI + apiDetails.tenantID + "/oauth2/v2.0/token").ExecuteAsync(tokenRequest));
            string authorization = "Bearer " + (string)token["access_token"];
            // The id in this response is what the message post below is addressed to.
            JToken chat = await Post("chats", new
            {
                chatType = "oneOnOne",
                members = new[] { Member(requestParameters.From), Member(requestParameters.ToRecipient) }
            }, authorization);
            // The body is sent as HTML, so Body can carry markup.
            return await Post("chats/" + (string)chat["id"] + "/messages", new
            {
                subject = requestParameters.Subject,
                body = new { contentType = "html", content = requestParameters.Body }
            }, authorization);
        }

        private JObject Member(string address)
        {
            // Each member is bound by reference: the api base, then users('<address>') with the
            // address inserted as given.
            return new JObject
            {
                ["@odata.type"] = "#microsoft.graph.aadUserConversationMember",
                ["roles"] = new JArray("owner"),
                ["user@odata.bind"] = apiDetails.api + "users('" + address + "')"
            };
        }

        private async Task<JToken> Post(string path, object body, string authorization)
        {
            RestRequest request = new RestRequest(Method.POST);
            request.AddHeader("Authorization", authorization);
            request.AddParameter("application/json", JsonConvert.SerializeObject(body), ParameterType.RequestBody);
            // Every Graph call goes through here and uses a new RestClient built from api plus the
            // relative path.
            return ProviderResponse.Parse(await new RestClient(apiDetails.api + path).ExecuteAsync(request));
        }
    }
}
