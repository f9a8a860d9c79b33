/*
 * Sends one message to the configured endpoint as a POST whose body is the request parameters
 * serialized to JSON by Newtonsoft. It authenticates with HTTP basic auth from the stored username
 * and password and returns the answer parsed by ProviderResponse.Parse. The client and request are
 * built fresh on every call.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using RestSharp.Authenticators;
using Violet.Communication.Models.SMS.MuleSoft;

namespace Violet.Communication.SMS
{
    /// <summary>
    /// MuleSoft SMS client: a POST of the message as JSON with basic authentication.
    /// </summary>
    public class MuleSoft
    {
        private readonly APIDetails apiDetails;

        public MuleSoft(APIDetails apiDetails)
        {
            this.apiDetails = apiDetails;
        }

        public JToken Send(RequestParameters requestParameters)
        {
            RestClient client = new RestClient(apiDetails.api);
            client.Authenticator = new HttpBasicAuthenticator(apiDetails.username, apiDetails.password);
            RestRequest request = new RestRequest(Method.POST);
            request.AddParameter("application/json", JsonConvert.SerializeObject(requestParameters), ParameterType.RequestBody);
            return ProviderResponse.Parse(client.Execute(request));
        }
    }
}
