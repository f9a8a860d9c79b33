/*
 * Sends one SMS to Dove Soft by GET with the credentials, message, route code and optional DLT
 * fields, and returns the answer through ProviderResponse.
 */
using Newtonsoft.Json.Linq;
using RestSharp;
using Violet.Communication.Models.SMS.DoveSoft;

namespace Violet.Communication.SMS
{
    /// <summary>
    /// Dove Soft SMS client: the submitsms GET with user, key, mobile, message, senderid, accusage and the DLT ids.
    /// </summary>
    public class DoveSoft
    {
        private readonly APIDetails apiDetails;

        public DoveSoft(APIDetails apiDetails)
        {
            this.apiDetails = apiDetails;
        }

        public JToken Send(RequestParameters requestParameters)
        {
            RestRequest request = new RestRequest(Method.GET);
            request.AddParameter("user", apiDetails.user);
            request.AddParameter("key", apiDetails.key);
            request.AddParameter("mobile", requestParameters.mnumber);
            request.AddParameter("message", requestParameters.message);
            request.AddParameter("senderid", requestParameters.senderId);
            // The enum is sent as its number, so Promotional sends 2 and an unset value sends 0.
            request.AddParameter("accusage", (int)requestParameters.accusage);
            // Optional fields are added only when non-null, so a null omits the parameter while an
            // empty string is still sent.
            if (requestParameters.unicode != null)
            {
                request.AddParameter("unicode", requestParameters.unicode);
            }
            if (requestParameters.entityID != null)
            {
                // Renamed for the provider: entityID goes as "entityid" and dltTemplateID as
                // "tempid".
                request.AddParameter("entityid", requestParameters.entityID);
            }
            if (requestParameters.dltTemplateID != null)
            {
                request.AddParameter("tempid", requestParameters.dltTemplateID);
            }
            // Throws on no answer or a non-success status; otherwise returns the parsed answer.
            return ProviderResponse.Parse(new RestClient(apiDetails.api).Execute(request));
        }
    }
}
