/*
 * Sends one message through a GET whose query string holds the stored username and password. The
 * type, dlr, destination, source and message values are copied as they are from the request
 * parameters, so the caller chooses the message type and delivery-report flag. The answer is
 * returned through ProviderResponse.Parse, with a new RestClient for each send.
 */
using Newtonsoft.Json.Linq;
using RestSharp;
using Violet.Communication.Models.SMS.RouteMobile;

namespace Violet.Communication.SMS
{
    /// <summary>
    /// Route Mobile SMS client: the bulksms GET with username, password, type, dlr, destination, source and message.
    /// </summary>
    public class RouteMobile
    {
        private readonly APIDetails apiDetails;

        public RouteMobile(APIDetails apiDetails)
        {
            this.apiDetails = apiDetails;
        }

        public JToken Send(RequestParameters requestParameters)
        {
            RestRequest request = new RestRequest(Method.GET);
            request.AddParameter("username", apiDetails.username);
            request.AddParameter("password", apiDetails.password);
            request.AddParameter("type", requestParameters.type);
            request.AddParameter("dlr", requestParameters.dlr);
            request.AddParameter("destination", requestParameters.destination);
            request.AddParameter("source", requestParameters.source);
            request.AddParameter("message", requestParameters.message);
            return ProviderResponse.Parse(new RestClient(apiDetails.api).Execute(request));
        }
    }
}
