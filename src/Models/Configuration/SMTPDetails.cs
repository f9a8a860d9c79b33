namespace Violet.Communication.Models.Configuration
{
    /// <summary>
    /// SMTP server settings, read from the JSON in an API detail's Extras.
    /// </summary>
    public class SMTPDetails
    {
        public string Host { get; set; }
        public int Port { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool EnableSSL { get; set; }
    }
}
