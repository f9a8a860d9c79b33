namespace Violet.Communication.Models.Emails.Mailgun
{
    /// <summary>
    /// A Mailgun account: API base URL, key and sending domain.
    /// </summary>
    public class APIDetails
    {
        public string api { get; set; }
        public string apiKey { get; set; }
        public string domain { get; set; }
        public bool IsCalendarInviteasEmailAttachment { get; set; }
    }

    /// <summary>
    /// The fields of one Mailgun message.
    /// </summary>
    public class RequestParameters
    {
        public string from { get; set; }
        public string[] to { get; set; }
        public string[] cc { get; set; }
        public string[] bcc { get; set; }
        public string subject { get; set; }
        public string html { get; set; }
        public string[] o_tag { get; set; }
        public string[] attachment { get; set; }
        public List<InlineImage> inline { get; set; }
    }

    /// <summary>
    /// An image shown in the body as cid:fileName, read from url (a URL or a local path).
    /// </summary>
    public class InlineImage
    {
        public string fileName { get; set; }
        public string url { get; set; }
    }

    /// <summary>
    /// One part of a Mailgun request: a form field (name, value) or a file (name, fileName, content).
    /// </summary>
    public class Request
    {
        public string name { get; set; }
        public string value { get; set; }
        public string fileName { get; set; }
        public byte[] content { get; set; }
        public string contentType { get; set; }
    }
}
