using Newtonsoft.Json.Linq;
using RestSharp;
using Violet.Communication.Models.SMS.OTPZone;

namespace Violet.Communication.SMS
{
    /// <summary>
    /// OTP Zone SMS client: a GET to the HTTP link with aid, pin, signature, mnumber and message.
    /// </summary>
    public class OTPZone
    {
        private readonly APIDetails apiDetails;

        public OTPZone(APIDetails apiDetails)
        {
            this.apiDetails = apiDetails;
        }

        public JToken Send(RequestParameters requestParameters)
        {
            RestRequest request = new RestRequest(Method.GET);
            request.AddParameter("aid", apiDetails.aid);
            request.AddParameter("pin", apiDetails.pin);
            request.AddParameter("signature", requestParameters.signature);
            request.AddParameter("mnumber", requestParameters.mnumber);
            request.AddParameter("message", requestParameters.message);
            return ProviderResponse.Parse(new RestClient(apiDetails.api).Execute(request));
        }
    }
}
