/*
 * Sends mail through Mailgun in three steps. CreateRequestParameters turns the message fields into
 * form fields, and CreateRequestFiles loads attachments and inline images into memory. Send then
 * posts both as one request to the domain's messages resource with basic authentication. The
 * account's calendar-invite flag changes how every attachment is named and typed.
 */
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;
using RestSharp;
using RestSharp.Authenticators;
using Violet.Communication.Models.Emails.Mailgun;

namespace Violet.Communication.Emails
{
    /// <summary>
    /// Sends mail through Mailgun's messages API.
    /// </summary>
    public class Mailgun
    {
        readonly APIDetails aPIDetails;

        public Mailgun(APIDetails aPIDetails, IConfiguration configuration)
        {
            this.aPIDetails = aPIDetails;
        }

        public List<Request> CreateRequestParameters(RequestParameters requestParameters)
        {
            List<Request> requests = new List<Request>();
            // Each non-blank value becomes its own field of the same name, so two recipients give
            // two "to" fields. Blank values add nothing.
            void Add(string name, params string[] values)
            {
                requests.AddRange(EmailHelper.Clean(values).Select(v => new Request { name = name, value = v }));
            }
            Add("from", requestParameters.from);
            Add("to", requestParameters.to);
            Add("cc", requestParameters.cc);
            Add("bcc", requestParameters.bcc);
            // Subject and html are always added, even when they are null.
            requests.Add(new Request { name = "subject", value = requestParameters.subject });
            requests.Add(new Request { name = "html", value = requestParameters.html });
            Add("o:tag", requestParameters.o_tag);
            return requests;
        }

        public List<Request> CreateRequestFiles(RequestParameters requestParameters)
        {
            List<Request> files = EmailHelper.Clean(requestParameters.attachment).Select(a => new Request
            {
                name = "attachment",
                fileName = aPIDetails.IsCalendarInviteasEmailAttachment ? Path.ChangeExtension(EmailHelper.FileName(a), ".ics") : EmailHelper.FileName(a),
                content = EmailHelper.ReadFile(a),
                contentType = aPIDetails.IsCalendarInviteasEmailAttachment ? "text/calendar; method=REQUEST" : null
            }).ToList();
            files.AddRange((requestParameters.inline ?? new List<InlineImage>()).Select(i => new Request
            {
                name = "inline",
                fileName = string.IsNullOrWhiteSpace(i.fileName) ? EmailHelper.FileName(i.url) : i.fileName,
                content = EmailHelper.ReadFile(i.url)
            }));
            return files;
        }

        public JToken Send(List<Request> requestParameters, List<Request> requestFiles)
        {
            RestClient client = new RestClient(aPIDetails.api);
            // The user name is the literal "api", and the account's apiKey is the password.
            client.Authenticator = new HttpBasicAuthenticator("api", aPIDetails.apiKey);
            // The resource is the account's domain plus "/messages", relative to the api base.
            RestRequest request = new RestRequest(aPIDetails.domain + "/messages", Method.POST);
            foreach (Request parameter in requestParameters)
            {
                request.AddParameter(parameter.name, parameter.value);
            }
            foreach (Request file in requestFiles)
            {
                // Each file is added under its field name, "attachment" or "inline", which sets
                // how the mail shows it.
                request.AddFile(file.name, file.content, file.fileName, file.contentType);
            }
            return ProviderResponse.Parse(client.Execute(request));
        }
    }
}
