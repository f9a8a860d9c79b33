namespace Violet.Communication.Models.SMS.GupShup
{
    /// <summary>
    /// GupShup account.
    /// </summary>
    public class APIDetails
    {
        public string api { get; set; }
        public string userid { get; set; }
        public string password { get; set; }
    }

    /// <summary>
    /// One GupShup SMS.
    /// </summary>
    public class RequestParameters
    {
        public string send_to { get; set; }
        public string msg { get; set; }
    }
}
