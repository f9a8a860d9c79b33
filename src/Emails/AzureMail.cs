/*
 * Sends mail as a Microsoft 365 user in two requests. First it gets a client-credentials token for
 * the default Graph scope. Then it posts a Graph message to users/{From}/sendMail. The caller
 * loads attachments first with CreateRequestFiles and passes them to Send. There they are embedded
 * as Base64 file attachments together with the To, Cc and Bcc lists.
 */
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using Violet.Communication.Models.Emails.Azure;

namespace Violet.Communication.Emails
{
    /// <summary>
    /// Sends mail as a Microsoft 365 user through Microsoft Graph, signed in with client credentials.
    /// </summary>
    public class AzureMail
    {
        readonly APIDetails aPIDetails;
        readonly string loginAPI;

        public AzureMail(APIDetails aPIDetails, IConfiguration configuration)
        {
            this.aPIDetails = aPIDetails;
            // The ?? operator only replaces a null, which comes from a missing setting or null
            // configuration. An empty string setting is kept as it is.
            loginAPI = configuration?["MicrosoftLoginAPI"] ?? "https://login.microsoftonline.com/";
        }

        public List<Request> CreateRequestFiles(string[] attachments)
        {
            // Blank entries are dropped, and each file is read fully into memory; URL entries are
            // downloaded.
            return EmailHelper.Clean(attachments).Select(a => new Request { name = EmailHelper.FileName(a), content = EmailHelper.ReadFile(a) }).ToList();
        }

        static JArray Recipients(string list)
        {
            // Splits a comma-separated list. For example, "p, ,q" gives two entries. A null or
            // empty list gives an empty array, not a missing property.
            return new JArray(EmailHelper.Split(list).Select(a => new JObject { ["emailAddress"] = new JObject { ["address"] = a } }));
        }

        public async Task<JToken> Send(RequestParameters requestParameters, List<Request> requestFiles)
        {
            RestRequest tokenRequest = new RestRequest(Method.POST);
            tokenRequest.AddParameter("client_id", aPIDetails.apiKey);
            tokenRequest.AddParameter("client_secret", aPIDetails.secretKey);
            tokenRequest.AddParameter("scope", "https://graph.microsoft.com/.default");
            tokenRequest.AddParameter("grant_type", "client_credentials");
            // The token URL is loginAPI, then tenantID, then "/oauth2/v2.0/token".
            JToken token = ProviderResponse.Parse(await new RestClient(loginAPI + aPIDetails.tenantID + "/oauth2/v2.0/token").ExecuteAsync(tokenRequest));

            JObject message = new JObject
            {
                ["subject"] = requestParameters.Subject,
                ["body"] = new JObject { ["contentType"] = "HTML", ["content"] = requestParameters.Body },
                ["toRecipients"] = Recipients(requestParameters.ToRecipient),
                ["ccRecipients"] = Recipients(requestParameters.CcRecipients),
                ["bccRecipients"] = Recipients(requestParameters.BccRecipients),
                ["attachments"] = new JArray(requestFiles.Select(f => new JObject
                {
                    ["@odata.type"] = "#microsoft.graph.fileAttachment",
                    ["name"] = f.name,
                    ["contentBytes"] = Convert.ToBase64String(f.content)
                }))
            };
            RestRequest request = new RestRequest(Method.POST);
            request.AddHeader("Authorization", "Bearer " + (string)token["access_token"]);
            request.AddParameter("application/json", JsonConvert.SerializeObject(new JObject { ["message"] = message }), ParameterType.RequestBody);
            // From is placed in the path, so the message is sent from that user's mailbox.
            return ProviderResponse.Parse(await new RestClient(aPIDetails.api + "users/" + requestParameters.From + "/sendMail").ExecuteAsync(request));
        }
    }
}
