/*
 * Turns the request parameters into a JSON object with null properties dropped and adds
 * instance_id and access_token from the stored account details. It posts the compact JSON to the
 * base address with send appended and returns what ProviderResponse.Parse yields.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using Violet.Communication.Models.WhatsApp.waultimate;

namespace Violet.Communication.WhatsApp
{
    /// <summary>
    /// waultimate client: posts the message JSON with instance_id and access_token to {api}send.
    /// </summary>
    public class waultimate
    {
        private readonly APIDetails apiDetails;

        public waultimate(APIDetails apiDetails)
        {
            this.apiDetails = apiDetails;
        }

        public JToken Send(RequestParameters requestParameters)
        {
            JObject body = JObject.FromObject(requestParameters, JsonSerializer.Create(new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));
            // These are set after serialization, so the account values overwrite any same-named
            // property coming from the caller.
            body["instance_id"] = apiDetails.instanceId;
            body["access_token"] = apiDetails.accessToken;
            RestRequest request = new RestRequest(Method.POST);
            request.AddParameter("application/json", body.ToString(Formatting.None), ParameterType.RequestBody);
            return ProviderResponse.Parse(new RestClient(apiDetails.api + "send").Execute(request));
        }
    }
}
