/*
 * Posts the request parameters as JSON to the configured endpoint, with the stored key in the
 * Authorization header after the Api-Key prefix. It returns the answer as parsed by
 * ProviderResponse.Parse.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using Violet.Communication.Models.WhatsApp.Chat360;

namespace Violet.Communication.WhatsApp
{
    /// <summary>
    /// Chat360 client: posts the task JSON to the api with "Api-Key" authorization.
    /// </summary>
    public class Chat360
    {
        private readonly APIDetails apiDetails;

        public Chat360(APIDetails apiDetails)
        {
            this.apiDetails = apiDetails;
        }

        public JToken Send(RequestParameters requestParameters)
        {
            RestRequest request = new RestRequest(Method.POST);
            request.AddHeader("Authorization", "Api-Key " + apiDetails.apiKey);
            // NullValueHandling.Ignore leaves out null properties rather than sending them as JSON
            // null.
            request.AddParameter("application/json", JsonConvert.SerializeObject(requestParameters, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }), ParameterType.RequestBody);
            return ProviderResponse.Parse(new RestClient(apiDetails.api).Execute(request));
        }
    }
}
