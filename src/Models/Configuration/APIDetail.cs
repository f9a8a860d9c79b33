using Newtonsoft.Json;

namespace Violet.Communication.Models.Configuration
{
    /// <summary>
    /// One provider account. Queue items name it through APIDetails_Code.
    /// </summary>
    public class APIDetail
    {
        public Guid APIDetails_Code { get; set; }
        public string ServiceProvider { get; set; }
        public string Mode { get; set; }
        public string API { get; set; }
        public string APIKey { get; set; }
        public string SecretKey { get; set; }
        public string TenantID { get; set; }
        public string Password { get; set; }
        public bool IsExtraColumnUsed { get; set; }
        public string Extras { get; set; }
        public string division { get; set; }
        public string subDivisionId { get; set; }

        /// <summary>
        /// The SMTP settings held as JSON in Extras.
        /// </summary>
        [JsonIgnore]
        public SMTPDetails SMTPDetails
        {
            get { return string.IsNullOrWhiteSpace(Extras) ? null : JsonConvert.DeserializeObject<SMTPDetails>(Extras); }
        }
    }
}
