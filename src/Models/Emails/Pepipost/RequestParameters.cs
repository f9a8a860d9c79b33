namespace Violet.Communication.Models.Emails.Pepipost
{
    /// <summary>
    /// A Pepipost account: API base URL and key.
    /// </summary>
    public class APIDetails
    {
        public string api { get; set; }
        public string apiKey { get; set; }
    }

    /// <summary>
    /// One Pepipost mail, as its send API takes it.
    /// </summary>
    public class RequestParameters
    {
        public From from { get; set; }
        public string content { get; set; }
        public string subject { get; set; }
        public Personalization[] personalizations { get; set; }
    }

    /// <summary>
    /// The sender.
    /// </summary>
    public class From
    {
        public From(string fromEmail)
        {
            this.fromEmail = fromEmail;
        }

        public string fromEmail { get; set; }
    }

    /// <summary>
    /// One recipient with its copies and template attributes.
    /// </summary>
    public class Personalization
    {
        public string recipient { get; set; }
        public string[] recipient_cc { get; set; }
        public string[] recipient_bcc { get; set; }
        public Dictionary<string, string> attributes { get; set; }
    }

    /// <summary>
    /// An attachment, Base64 encoded.
    /// </summary>
    public class Request
    {
        public string fileContent { get; set; }
        public string fileName { get; set; }
    }
}
