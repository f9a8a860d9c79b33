/*
 * Sends one FCM HTTP v1 message for a configured project and returns the provider's parsed answer,
 * throwing when the request fails or is not successful.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using Violet.Communication.Models.PushNotifications.Firebase;

namespace Violet.Communication.PushNotifications
{
    /// <summary>
    /// Firebase client: posts the FCM HTTP v1 message to {api}projects/{TenantID}/messages:send with the apiKey as bearer.
    /// </summary>
    public class Firebase
    {
        private readonly APIDetails apiDetails;

        public Firebase(APIDetails apiDetails)
        {
            this.apiDetails = apiDetails;
        }

        public JToken SendV2(RequestParametersV2 requestParameters)
        {
            RestRequest request = new RestRequest(Method.POST);
            request.AddHeader("Authorization", "Bearer " + apiDetails.apiKey);
            // Null members are dropped, so platform blocks left unset are not sent at all.
            request.AddParameter("application/json", JsonConvert.SerializeObject(requestParameters, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }), ParameterType.RequestBody);
            // Plain concatenation, so api needs its trailing slash: "base/" + "projects/" + "p1" +
            // "/messages:send" gives "base/projects/p1/messages:send".
            return ProviderResponse.Parse(new RestClient(apiDetails.api + "projects/" + apiDetails.TenantID + "/messages:send").Execute(request));
        }
    }
}
