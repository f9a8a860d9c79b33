namespace Violet.Communication.Models.CMWorkplace
{
    /// <summary>
    /// Workplace app id and secret, and the Graph base URL.
    /// </summary>
    public class APIDetails
    {
        public string api { get; set; }
        public string appID { get; set; }
        public string SecrectKey { get; set; }
    }
}
