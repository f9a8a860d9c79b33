/*
 * Sends one chat message per queue item in a single POST. The recipient id comes from To and the
 * text from Body. The access token is the app id and secret joined by a pipe, passed in the query
 * string. It returns the response content after ProviderResponse.Check.
 */
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using RestSharp;
using Violet.Communication.Models.CMWorkplace;
using Violet.Communication.Models.Queue;

namespace Violet.Communication.CMWorkplace
{
    /// <summary>
    /// Workplace chat client: posts the item's Body to its recipient through {api}me/messages with the app access token appID|SecrectKey.
    /// </summary>
    public class CMWorkplace
    {
        private readonly APIDetails apiDetails;

        public CMWorkplace(APIDetails apiDetails, IConfiguration configuration)
        {
            this.apiDetails = apiDetails;
        }

        public string Send(QueueItem item)
        {
            RestRequest request = new RestRequest(Method.POST);
            // For example, app id 12 and secret s give an access_token of 12|s.
            request.AddQueryParameter("access_token", apiDetails.appID + "|" + apiDetails.SecrectKey);
            request.AddParameter("application/json", JsonConvert.SerializeObject(new
            {
                recipient = new { id = item.To },
                message = new { text = item.Body }
            }), ParameterType.RequestBody);
            // The URL is api followed directly by "me/messages", so api must end with a slash.
            return ProviderResponse.Check(new RestClient(apiDetails.api + "me/messages").Execute(request)).Content;
        }
    }
}
