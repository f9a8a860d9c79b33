/*
 * Sends a JSON string the caller has already built, unchanged, as the POST body to the sendMessage
 * path under the configured product and phone ids. The stored token goes in the x-maytapi-key
 * header, and the answer goes through ProviderResponse.Parse.
 */
using Newtonsoft.Json.Linq;
using RestSharp;
using Violet.Communication.Models.WhatsApp.MayTapi;

namespace Violet.Communication.WhatsApp
{
    /// <summary>
    /// MayTapi client: posts the given JSON to {api}{product_id}/{phone_id}/sendMessage with the x-maytapi-key header.
    /// </summary>
    public class MayTapi
    {
        private readonly APIDetails apiDetails;

        public MayTapi(APIDetails apiDetails)
        {
            this.apiDetails = apiDetails;
        }

        public JToken Send(string json)
        {
            RestRequest request = new RestRequest(Method.POST);
            request.AddHeader("x-maytapi-key", apiDetails.Token);
            request.AddParameter("application/json", json, ParameterType.RequestBody);
            // With an api ending in a slash, product p1 and phone 7, the target becomes
            // {api}p1/7/sendMessage.
            return ProviderResponse.Parse(new RestClient(apiDetails.api + apiDetails.product_id + "/" + apiDetails.phone_id + "/sendMessage").Execute(request));
        }
    }
}
