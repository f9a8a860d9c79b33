#pragma warning disable CS8981
namespace Violet.Communication.Models.Emails.NetCore
{
    /// <summary>
    /// A Netcore email account: API base URL and key.
    /// </summary>
    public class APIDetails
    {
        public string api { get; set; }
        public string apiKey { get; set; }
    }

    /// <summary>
    /// One Netcore mail; attachments is a comma-separated list of URLs or paths.
    /// </summary>
    public class RequestParameters
    {
        public @from from { get; set; }
        public List<personalizations> personalizations { get; set; }
        public string subject { get; set; }
        public List<content> content { get; set; }
        public string to { get; set; }
        public string html_content { get; set; }
        public string from_email { get; set; }
        public string cc { get; set; }
        public string bcc { get; set; }
        public string attachments { get; set; }
    }

    /// <summary>
    /// The sender.
    /// </summary>
    public class @from
    {
        public string email { get; set; }
        public string name { get; set; }
    }

    /// <summary>
    /// The recipients of one copy.
    /// </summary>
    public class personalizations
    {
        public List<to> to { get; set; }
    }

    /// <summary>
    /// A recipient.
    /// </summary>
    public class to
    {
        public string email { get; set; }
        public string name { get; set; }
    }

    /// <summary>
    /// A body part: type (html) and value.
    /// </summary>
    public class content
    {
        public string type { get; set; }
        public string value { get; set; }
    }
}
