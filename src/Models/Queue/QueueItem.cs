/*
 * A plain data carrier for one queued communication, holding its addressing, content, provider
 * choice and tracking fields as settable properties with no logic of its own.
 */
namespace Violet.Communication.Models.Queue
{
    /// <summary>
    /// One queued communication, as read from the queue or campaign queue table.
    /// </summary>
    public class QueueItem
    {
        /// <summary>
        /// The numbers default to 0, the booleans to false and the strings to null when the source
        /// does not set them.
        /// </summary>
        public long QueueID { get; set; }
        /// <summary>
        /// A Guid, so an unset value is Guid.Empty rather than null.
        /// </summary>
        public Guid APIDetails_Code { get; set; }
        public string To { get; set; }
        public string CC { get; set; }
        public string BCC { get; set; }
        public string From { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public string EmailStrategy { get; set; }
        public string EncryptionKey { get; set; }
        public string Extras { get; set; }
        public string Response { get; set; }
        public string SupportEmailID { get; set; }
        public string SupportManager { get; set; }
        public string ResponsibleDeveloper { get; set; }
        public string Unicode { get; set; }
        public string EntityID { get; set; }
        public string DLT_Template_ID { get; set; }
        public bool IsInternationalSMSAllowed { get; set; }
        public string MessageType { get; set; }
        public string PN_DeepLink { get; set; }
        public string Attachment { get; set; }
        /// <summary>
        /// Same name as the flag on the Mailgun APIDetails.
        /// </summary>
        public bool IsCalendarInviteasEmailAttachment { get; set; }
        public string Tags { get; set; }
        public string DomainName { get; set; }
        public string EventIdentifier { get; set; }
        public string TemplateIdentifier { get; set; }
        public string InlineImages { get; set; }
        public long Ref_Domain_ID { get; set; }
        public long Ref_User_ID { get; set; }
    }
}
