/*
 * Builds a OneSignal notification body from the request, the account's app id and a
 * comma-separated player id list, then posts it and returns the parsed answer.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using Violet.Communication.Models.PushNotifications.OneSignal;

namespace Violet.Communication.PushNotifications
{
    /// <summary>
    /// OneSignal client: posts the notification for the given player ids to the api with Basic apiKey.
    /// </summary>
    public class OneSignal
    {
        private readonly APIDetails apiDetails;

        public OneSignal(APIDetails apiDetails)
        {
            this.apiDetails = apiDetails;
        }

        public JToken SendToSubscribers(RequestParameters requestParameters, string playerIds)
        {
            // Serializing with nulls ignored keeps unset fields out, so the steps below only add
            // or overwrite keys.
            JObject body = JObject.FromObject(requestParameters, JsonSerializer.Create(new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));
            if (string.IsNullOrEmpty(requestParameters.app_id))
            {
                body["app_id"] = apiDetails.appID;
            }
            // Uses OneSignal's object form: "img1" becomes {"id":"img1"}, replacing the plain
            // string written above.
            if (requestParameters.ios_attachments != null)
            {
                body["ios_attachments"] = new JObject { ["id"] = requestParameters.ios_attachments };
            }
            // Blank entries are dropped and the rest are trimmed, so "a, ,b " gives ["a","b"];
            // playerIds must not be null.
            body["include_player_ids"] = new JArray(playerIds.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
            RestRequest request = new RestRequest(Method.POST);
            // The key is sent exactly as stored after "Basic ", with no encoding.
            request.AddHeader("Authorization", "Basic " + apiDetails.apiKey);
            request.AddParameter("application/json", body.ToString(Formatting.None), ParameterType.RequestBody);
            return ProviderResponse.Parse(new RestClient(apiDetails.api).Execute(request));
        }
    }
}
