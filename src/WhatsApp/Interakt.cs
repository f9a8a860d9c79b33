/*
 * Two public calls share one private Post: AddUser targets track/users/ and Send targets
 * track/events/, each appended to the configured base address. Because of that, the base address
 * needs a trailing slash. Each call posts its argument as JSON with null properties left out and
 * authenticates with the stored key after the Basic prefix. The parsed answer is converted to
 * SendResponse.
 */
using Newtonsoft.Json;
using RestSharp;
using Violet.Communication.Models.WhatsApp.Interakt;

namespace Violet.Communication.WhatsApp
{
    /// <summary>
    /// Interakt client: JSON posts to the track users and track events endpoints with Basic apiKey.
    /// </summary>
    public class Interakt
    {
        private readonly APIDetails apiDetails;

        public Interakt(APIDetails apiDetails)
        {
            this.apiDetails = apiDetails;
        }

        public SendResponse AddUser(UsertrackRequestParameters requestParameters)
        {
            return Post("track/users/", requestParameters);
        }

        public SendResponse Send(RequestParameters requestParameters)
        {
            return Post("track/events/", requestParameters);
        }

        private SendResponse Post(string path, object body)
        {
            RestRequest request = new RestRequest(Method.POST);
            request.AddHeader("Authorization", "Basic " + apiDetails.apiKey);
            request.AddParameter("application/json", JsonConvert.SerializeObject(body, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }), ParameterType.RequestBody);
            return ProviderResponse.Parse(new RestClient(apiDetails.api + path).Execute(request)).ToObject<SendResponse>();
        }
    }
}
