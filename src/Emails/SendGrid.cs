/*
 * Sends mail through SendGrid's v3 API in one POST. To, Cc and Bcc go into a single
 * personalization; lists with no entries are left out. Body is sent as text/html, and attachments
 * are added inline as Base64. The endpoint is read from the SendGridAPI setting, which is the full
 * send URL, not a base URL.
 */
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using Violet.Communication.Models.Emails.SendGrid;
using Violet.Communication.Models.Queue;

namespace Violet.Communication.Emails
{
    /// <summary>
    /// Sends mail through SendGrid's v3 mail send API.
    /// </summary>
    public class SendGrid
    {
        readonly APIDetails aPIDetails;
        readonly string sendGridAPI;

        public SendGrid(APIDetails aPIDetails, IConfiguration configuration)
        {
            this.aPIDetails = aPIDetails;
            // Only a missing setting or null configuration uses the default; an empty setting is
            // kept.
            sendGridAPI = configuration?["SendGridAPI"] ?? "https://api.sendgrid.com/v3/mail/send";
        }

        public JToken Send(QueueItem item)
        {
            JObject personalization = new JObject();
            foreach ((string name, string list) in new[] { ("to", item.To), ("cc", item.CC), ("bcc", item.BCC) })
            {
                string[] addresses = EmailHelper.Split(list);
                if (addresses.Length > 0)
                {
                    // For example, To "a, b" with no Cc gives a "to" array of two and no "cc" key.
                    personalization[name] = new JArray(addresses.Select(a => new JObject { ["email"] = a }));
                }
            }
            JObject mail = new JObject
            {
                ["personalizations"] = new JArray(personalization),
                ["from"] = new JObject { ["email"] = item.From },
                ["subject"] = item.Subject,
                ["content"] = new JArray(new JObject { ["type"] = "text/html", ["value"] = item.Body })
            };
            string[] attachments = EmailHelper.Split(item.Attachment);
            if (attachments.Length > 0)
            {
                mail["attachments"] = new JArray(attachments.Select(a => new JObject
                {
                    ["content"] = Convert.ToBase64String(EmailHelper.ReadFile(a)),
                    ["filename"] = EmailHelper.FileName(a)
                }));
            }
            RestRequest request = new RestRequest(Method.POST);
            request.AddHeader("Authorization", "Bearer " + aPIDetails.APIKey);
            request.AddParameter("application/json", JsonConvert.SerializeObject(mail), ParameterType.RequestBody);
            // The request is posted straight to sendGridAPI with no relative path, using the
            // account's APIKey as the bearer token.
            return ProviderResponse.Parse(new RestClient(sendGridAPI).Execute(request));
        }
    }
}
