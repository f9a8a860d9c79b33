/*
 * Sends one message as a GET carrying the stored username and password and the caller's recipient
 * and text, each added as a query value. It returns the provider's answer as parsed by
 * ProviderResponse.Parse, building a new RestClient for each send.
 */
using Newtonsoft.Json.Linq;
using RestSharp;
using Violet.Communication.Models.SMS.Wizhcomm;

namespace Violet.Communication.SMS
{
    /// <summary>
    /// Wizhcomm SMS client: a GET with username, password, to and message.
    /// </summary>
    public class Wizhcomm
    {
        private readonly APIDetails apiDetails;

        public Wizhcomm(APIDetails apiDetails)
        {
            this.apiDetails = apiDetails;
        }

        public JToken Send(RequestParameters requestParameters)
        {
            RestRequest request = new RestRequest(Method.GET);
            request.AddParameter("username", apiDetails.username);
            request.AddParameter("password", apiDetails.password);
            request.AddParameter("to", requestParameters.to);
            request.AddParameter("message", requestParameters.message);
            return ProviderResponse.Parse(new RestClient(apiDetails.api).Execute(request));
        }
    }
}
