/*
 * Serializes the request parameters to JSON and drops top-level fields that are null or blank. It
 * replaces the comma-separated attachments value with an array of Base64 file objects, then posts
 * the result to mail/send using an api_key header.
 */
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using Violet.Communication.Models.Emails.NetCore;

namespace Violet.Communication.Emails
{
    /// <summary>
    /// Sends mail through Netcore's v5 mail send API.
    /// </summary>
    public class NetCoreEmail
    {
        readonly APIDetails aPIDetails;

        public NetCoreEmail(APIDetails aPIDetails, IConfiguration configuration)
        {
            this.aPIDetails = aPIDetails;
        }

        public JToken SendEmail(RequestParameters requestParameters)
        {
            JObject body = JObject.FromObject(requestParameters);
            // Only top-level properties are checked, and a value of "  " is removed as well.
            // ToList takes a copy first because removing properties while enumerating them would
            // throw.
            foreach (JProperty blank in body.Properties().Where(p => p.Value.Type == JTokenType.Null || p.Value.Type == JTokenType.String && string.IsNullOrWhiteSpace((string)p.Value)).ToList())
            {
                blank.Remove();
            }
            // If the list gives no entries, for example " , ", the attachments value stays as it
            // was after the blank-removal step.
            string[] attachments = EmailHelper.Split(requestParameters.attachments);
            if (attachments.Length > 0)
            {
                body["attachments"] = new JArray(attachments.Select(a => new JObject
                {
                    ["name"] = EmailHelper.FileName(a),
                    ["content"] = Convert.ToBase64String(EmailHelper.ReadFile(a))
                }));
            }
            RestRequest request = new RestRequest("mail/send", Method.POST);
            request.AddHeader("api_key", aPIDetails.apiKey);
            request.AddParameter("application/json", JsonConvert.SerializeObject(body), ParameterType.RequestBody);
            // The mail/send path is relative to the account's api base.
            return ProviderResponse.Parse(new RestClient(aPIDetails.api).Execute(request));
        }
    }
}
