using Newtonsoft.Json.Linq;
using RestSharp;

namespace Violet.Communication
{
    /// <summary>
    /// Reads a provider's answer for the clients: a request that got no answer or a non-success
    /// status throws with the answer in the message, otherwise the answer is returned parsed.
    /// </summary>
    public static class ProviderResponse
    {
        public static IRestResponse Check(IRestResponse response)
        {
            if (response.ResponseStatus != ResponseStatus.Completed || !response.IsSuccessful)
            {
                throw new Exception("Provider answered " + (int)response.StatusCode + " " + response.StatusDescription + ": " + (string.IsNullOrEmpty(response.Content) ? response.ErrorMessage : response.Content), response.ErrorException);
            }
            return response;
        }

        public static JToken Parse(IRestResponse response)
        {
            string content = Check(response).Content;
            try
            {
                return JToken.Parse(content);
            }
            catch (Exception)
            {
                return new JValue(content);
            }
        }
    }
}
