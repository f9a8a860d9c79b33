/*
 * Sends one SMS to BRITEDOR by GET, mapping the model's fields to the provider's parameter names,
 * and returns the answer through ProviderResponse.
 */
using Newtonsoft.Json.Linq;
using RestSharp;
using Violet.Communication.Models.SMS.BRITEDOR;

namespace Violet.Communication.SMS
{
    /// <summary>
    /// BRITEDOR SMS client: a GET with user, key, mobile, message and senderid.
    /// </summary>
    public class BRITEDOR
    {
        private readonly APIDetails apiDetails;

        public BRITEDOR(APIDetails apiDetails)
        {
            this.apiDetails = apiDetails;
        }

        public JToken Send(RequestParameters requestParameters)
        {
            RestRequest request = new RestRequest(Method.GET);
            request.AddParameter("user", apiDetails.user);
            request.AddParameter("key", apiDetails.key);
            // mnumber and senderId go out as "mobile" and "senderid".
            request.AddParameter("mobile", requestParameters.mnumber);
            request.AddParameter("message", requestParameters.message);
            request.AddParameter("senderid", requestParameters.senderId);
            // Throws on no answer or a non-success status; otherwise returns the parsed JSON, or
            // the raw text as a JValue.
            return ProviderResponse.Parse(new RestClient(apiDetails.api).Execute(request));
        }
    }
}
