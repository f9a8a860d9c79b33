/*
 * Sends a WhatsApp message through Twilio's Messages endpoint for the stored account. It uses a
 * form POST with To, From and Body and basic authentication of account SID and auth token, and
 * returns the parsed answer. Both numbers pass through WhatsAppAddress, so the channel prefix
 * appears exactly once.
 */
using Newtonsoft.Json.Linq;
using RestSharp;
using RestSharp.Authenticators;
using Violet.Communication.Models.WhatsApp.Twilio;

namespace Violet.Communication.WhatsApp
{
    /// <summary>
    /// Twilio WhatsApp client: form post to the public Messages endpoint with basic auth accountSid:authToken.
    /// </summary>
    public class Twilio
    {
        private readonly APIDetails apiDetails;

        public Twilio(APIDetails apiDetails)
        {
            this.apiDetails = apiDetails;
        }

        public JToken Send(RequestParameters requestParameters)
        {
            RestClient client = new RestClient("https://api.twilio.com/2010-04-01/Accounts/" + apiDetails.accountSid + "/Messages.json");
            client.Authenticator = new HttpBasicAuthenticator(apiDetails.accountSid, apiDetails.authToken);
            RestRequest request = new RestRequest(Method.POST);
            request.AddParameter("To", WhatsAppAddress(requestParameters.to));
            request.AddParameter("From", WhatsAppAddress(requestParameters.from));
            request.AddParameter("Body", requestParameters.body);
            return ProviderResponse.Parse(client.Execute(request));
        }

        private static string WhatsAppAddress(string number)
        {
            // The prefix is added only when missing: +15550001 becomes whatsapp:+15550001,
            // whatsapp:+15550001 is kept, and null becomes just whatsapp:.
            return number != null && number.StartsWith("whatsapp:") ? number : "whatsapp:" + number;
        }
    }
}
