namespace Violet.Communication.Models.SMS.ElvonexSMS
{
    /// <summary>
    /// Elvonex account, sent as the x-account-id, x-template-id and x-client-name headers.
    /// </summary>
    public class APIDetails
    {
        public string API { get; set; }
        public string x_account_id { get; set; }
        public string x_template_id { get; set; }
        public string x_client_name { get; set; }
    }

    /// <summary>
    /// One Elvonex SMS.
    /// </summary>
    public class RequestParameters
    {
        public string mobile_no { get; set; }
        public string sms_content { get; set; }
    }

    /// <summary>
    /// One Elvonex MF OTP message.
    /// </summary>
    public class RequestParameters_MF
    {
        public string frmcmp { get; set; }
        public string otpfor { get; set; }
        public string otptyp { get; set; }
        public Data_MF data { get; set; }
    }

    /// <summary>
    /// The recipient and template of an Elvonex MF OTP message.
    /// </summary>
    public class Data_MF
    {
        public string creqid { get; set; }
        public string mobile { get; set; }
        public string email { get; set; }
        public string templateid { get; set; }
        public string content { get; set; }
    }

    /// <summary>
    /// The JSON an ElvonexMFSMS item carries in its Body.
    /// </summary>
    public class RequestParameters_InputBody
    {
        public string otpfor { get; set; }
        public string otptyp { get; set; }
        public InputBodyData data { get; set; }
    }

    /// <summary>
    /// The template part of an ElvonexMFSMS item's Body.
    /// </summary>
    public class InputBodyData
    {
        public string templateid { get; set; }
        public string content { get; set; }
    }
}
