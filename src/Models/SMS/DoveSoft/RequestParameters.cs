namespace Violet.Communication.Models.SMS.DoveSoft
{
    /// <summary>
    /// Dove Soft account.
    /// </summary>
    public class APIDetails
    {
        public string api { get; set; }
        public string user { get; set; }
        public string key { get; set; }
    }

    /// <summary>
    /// One Dove Soft SMS.
    /// </summary>
    public class RequestParameters
    {
        public string mnumber { get; set; }
        public string message { get; set; }
        public string senderId { get; set; }
        public string unicode { get; set; }
        public string entityID { get; set; }
        public string dltTemplateID { get; set; }
        public Accusage accusage { get; set; }
    }

    /// <summary>
    /// The account usage (route) sent as accusage: its numeric value is the provider's code.
    /// </summary>
    public enum Accusage
    {
        Transactional = 1,
        Promotional = 2,
        International = 3,
        Whatsapp = 4
    }
}
