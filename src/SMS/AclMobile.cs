/*
 * Sends one SMS through a GET that carries the account credentials and the message, and returns
 * the answer through ProviderResponse.
 */
using Newtonsoft.Json.Linq;
using RestSharp;
using Violet.Communication.Models.SMS.AclMobile;

namespace Violet.Communication.SMS
{
    /// <summary>
    /// ACL Mobile SMS client: the text listener GET with userId, pass, to, from and text.
    /// </summary>
    public class AclMobile
    {
        private readonly APIDetails apiDetails;

        public AclMobile(APIDetails apiDetails)
        {
            this.apiDetails = apiDetails;
        }

        public JToken Send(RequestParameters requestParameters)
        {
            RestRequest request = new RestRequest(Method.GET);
            // On a GET, RestSharp puts these parameters into the query string, the credentials
            // included.
            request.AddParameter("userId", apiDetails.userId);
            request.AddParameter("pass", apiDetails.pass);
            request.AddParameter("to", requestParameters.to);
            request.AddParameter("from", requestParameters.from);
            request.AddParameter("text", requestParameters.text);
            // An answer that is not JSON comes back as a JValue holding the raw text; failures
            // throw.
            return ProviderResponse.Parse(new RestClient(apiDetails.api).Execute(request));
        }
    }
}
