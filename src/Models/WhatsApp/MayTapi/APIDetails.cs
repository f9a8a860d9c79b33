/*
 * Holds the MayTapi endpoint, the product and phone identifiers and the token for one WhatsApp
 * phone.
 */
namespace Violet.Communication.Models.WhatsApp.MayTapi
{
    /// <summary>
    /// MayTapi account and phone.
    /// </summary>
    public class APIDetails
    {
        public string api { get; set; }
        public string product_id { get; set; }
        public string phone_id { get; set; }
        public string Token { get; set; }
    }
}
