/*
 * Posts one Kapture notification as JSON under basic authentication and returns the answer parsed
 * by ProviderResponse, which throws on a failed or unsuccessful call.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using RestSharp.Authenticators;
using Violet.Communication.Models.PushNotifications.Kapture;

namespace Violet.Communication.PushNotifications
{
    /// <summary>
    /// Kapture client: posts the notification JSON to the api with basic auth apiKey:secretKey.
    /// </summary>
    public class Kapture
    {
        private readonly APIDetails apiDetails;

        public Kapture(APIDetails apiDetails)
        {
            this.apiDetails = apiDetails;
        }

        public JToken Send(RequestParameters requestParameters)
        {
            RestClient client = new RestClient(apiDetails.api);
            // The authenticator builds the Authorization header from apiKey and secretKey for
            // requests on this client.
            client.Authenticator = new HttpBasicAuthenticator(apiDetails.apiKey, apiDetails.secretKey);
            RestRequest request = new RestRequest(Method.POST);
            // Null properties are left out of the JSON body.
            request.AddParameter("application/json", JsonConvert.SerializeObject(requestParameters, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }), ParameterType.RequestBody);
            return ProviderResponse.Parse(client.Execute(request));
        }
    }
}
