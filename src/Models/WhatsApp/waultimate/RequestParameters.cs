namespace Violet.Communication.Models.WhatsApp.waultimate
{
    /// <summary>
    /// waultimate account and instance.
    /// </summary>
    public class APIDetails
    {
        public string api { get; set; }
        public string accessToken { get; set; }
        public string instanceId { get; set; }
    }

    /// <summary>
    /// One waultimate message, read from the item's Body.
    /// </summary>
    public class RequestParameters
    {
        public string number { get; set; }
        public string type { get; set; }
        public string message { get; set; }
        public string media_url { get; set; }
        public string filename { get; set; }
    }
}
