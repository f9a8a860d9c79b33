namespace Violet.Communication.Models.Emails.Azure
{
    /// <summary>
    /// A Microsoft Graph app: Graph base URL, client id, client secret and tenant.
    /// </summary>
    public class APIDetails
    {
        public string api { get; set; }
        public string apiKey { get; set; }
        public string secretKey { get; set; }
        public string tenantID { get; set; }
    }

    /// <summary>
    /// One mail sent through Graph; the recipient lists are comma separated.
    /// </summary>
    public class RequestParameters
    {
        public string From { get; set; }
        public string ToRecipient { get; set; }
        public string CcRecipients { get; set; }
        public string BccRecipients { get; set; }
        public string Body { get; set; }
        public string Subject { get; set; }
    }

    /// <summary>
    /// An attachment file.
    /// </summary>
    public class Request
    {
        public string name { get; set; }
        public byte[] content { get; set; }
    }
}
