/*
 * Builds one GET request for GupShup's SendMessage method and returns the provider's answer as
 * parsed by ProviderResponse.Parse. The recipient and text come from the request parameters, and
 * the user id and password come from the account details. A new RestClient is made for each call,
 * so sends share no state.
 */
using Newtonsoft.Json.Linq;
using RestSharp;
using Violet.Communication.Models.SMS.GupShup;

namespace Violet.Communication.SMS
{
    /// <summary>
    /// GupShup Enterprise SMS client: the SendMessage GET with plain password authentication.
    /// </summary>
    public class GupShup
    {
        private readonly APIDetails apiDetails;

        public GupShup(APIDetails apiDetails)
        {
            this.apiDetails = apiDetails;
        }

        public JToken Send(RequestParameters requestParameters)
        {
            RestRequest request = new RestRequest(Method.GET);
            request.AddParameter("method", "SendMessage");
            request.AddParameter("send_to", requestParameters.send_to);
            request.AddParameter("msg", requestParameters.msg);
            // Message type, auth scheme and version are fixed, so only send_to and msg change from
            // one message to the next. On a GET, RestSharp puts all of these values in the query
            // string.
            request.AddParameter("msg_type", "TEXT");
            request.AddParameter("userid", apiDetails.userid);
            request.AddParameter("auth_scheme", "plain");
            request.AddParameter("password", apiDetails.password);
            request.AddParameter("v", "1.1");
            return ProviderResponse.Parse(new RestClient(apiDetails.api).Execute(request));
        }
    }
}
