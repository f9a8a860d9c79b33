/*
 * Builds a JSON request for sendEmail. The caller loads attachments first with CreateRequestFiles,
 * as Base64 content with file names, and passes them to Send. Send copies from, subject and
 * content, and rebuilds each personalization with cleaned cc and bcc lists. Empty lists and empty
 * attachments become null, and null fields are left out of the body.
 */
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using Violet.Communication.Models.Emails.Pepipost;

namespace Violet.Communication.Emails
{
    /// <summary>
    /// Sends mail through Pepipost's v2 sendEmail API.
    /// </summary>
    public class Pepipost
    {
        readonly APIDetails aPIDetails;

        public Pepipost(APIDetails aPIDetails, IConfiguration configuration)
        {
            this.aPIDetails = aPIDetails;
        }

        public List<Request> CreateRequestFiles(string[] attachments)
        {
            // Blank entries are skipped, and each file is read fully and Base64-encoded.
            return EmailHelper.Clean(attachments).Select(a => new Request { fileContent = Convert.ToBase64String(EmailHelper.ReadFile(a)), fileName = EmailHelper.FileName(a) }).ToList();
        }

        public JToken Send(RequestParameters requestParameters, List<Request> requestFiles)
        {
            // An empty or all-blank list becomes null, so the serializer leaves it out instead of
            // sending [].
            string[] NullIfEmpty(string[] values)
            {
                string[] clean = EmailHelper.Clean(values);
                return clean.Length > 0 ? clean : null;
            }
            var body = new
            {
                requestParameters.from,
                requestParameters.subject,
                requestParameters.content,
                personalizations = requestParameters.personalizations.Select(p => new Personalization
                {
                    recipient = p.recipient,
                    recipient_cc = NullIfEmpty(p.recipient_cc),
                    recipient_bcc = NullIfEmpty(p.recipient_bcc),
                    attributes = p.attributes
                }),
                attachments = requestFiles.Count > 0 ? requestFiles : null
            };
            RestRequest request = new RestRequest("sendEmail", Method.POST);
            request.AddHeader("api_key", aPIDetails.apiKey);
            // NullValueHandling.Ignore drops null fields at every level, including inside each
            // personalization.
            request.AddParameter("application/json", JsonConvert.SerializeObject(body, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }), ParameterType.RequestBody);
            return ProviderResponse.Parse(new RestClient(aPIDetails.api).Execute(request));
        }
    }
}
