namespace Violet.Communication.Models.Emails.SendGrid
{
    /// <summary>
    /// A SendGrid account.
    /// </summary>
    public class APIDetails
    {
        public string APIKey { get; set; }
    }
}
