using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using Violet.Communication.Models.SMS.ElvonexSMS;

namespace Violet.Communication.SMS
{
    /// <summary>
    /// Elvonex SMS client: POSTs the message as JSON with the account in the x-account-id, x-template-id and x-client-name headers.
    /// </summary>
    public class ElvonexSMS
    {
        private readonly APIDetails apiDetails;

        public ElvonexSMS(APIDetails apiDetails)
        {
            this.apiDetails = apiDetails;
        }

        public JToken Send(RequestParameters requestParameters)
        {
            return Post(requestParameters, null);
        }

        /// <summary>
        /// Sends an MF OTP message to the number to, which also goes in the query as mobile_no.
        /// </summary>
        public JToken SendMF(RequestParameters_MF requestParameters, string to)
        {
            return Post(requestParameters, to);
        }

        private JToken Post(object body, string to)
        {
            RestRequest request = new RestRequest(Method.POST);
            request.AddHeader("x-account-id", apiDetails.x_account_id);
            request.AddHeader("x-template-id", apiDetails.x_template_id);
            request.AddHeader("x-client-name", apiDetails.x_client_name);
            if (to != null)
            {
                request.AddQueryParameter("mobile_no", to);
            }
            request.AddParameter("application/json", JsonConvert.SerializeObject(body), ParameterType.RequestBody);
            return ProviderResponse.Parse(new RestClient(apiDetails.API).Execute(request));
        }
    }
}
