/*
 * Sends one SMS as a GET whose query carries the account username and password plus the recipient,
 * text and sender id from the request parameters. It returns whatever ProviderResponse.Parse makes
 * of the answer.
 */
using Newtonsoft.Json.Linq;
using RestSharp;
using Violet.Communication.Models.SMS.NetCore;

namespace Violet.Communication.SMS
{
    /// <summary>
    /// NetCore SMS client: the single message GET with username, password, To, Text and senderid.
    /// </summary>
    public class NetCore
    {
        private readonly APIDetails apiDetails;

        public NetCore(APIDetails apiDetails)
        {
            this.apiDetails = apiDetails;
        }

        public JToken Send(RequestParameters requestParameters)
        {
            RestRequest request = new RestRequest(Method.GET);
            request.AddParameter("username", apiDetails.username);
            request.AddParameter("password", apiDetails.password);
            // The capitalized To and Text names are sent exactly as written, next to lowercase
            // username, password and senderid.
            request.AddParameter("To", requestParameters.to);
            request.AddParameter("Text", requestParameters.text);
            request.AddParameter("senderid", requestParameters.senderid);
            return ProviderResponse.Parse(new RestClient(apiDetails.api).Execute(request));
        }
    }
}
