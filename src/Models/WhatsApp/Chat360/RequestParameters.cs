using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Violet.Communication.Models.WhatsApp.Chat360
{
    /// <summary>
    /// Chat360 account.
    /// </summary>
    public class APIDetails
    {
        public string api { get; set; }
        public string apiKey { get; set; }
    }

    /// <summary>
    /// One Chat360 task.
    /// </summary>
    public class RequestParameters
    {
        public string task_name { get; set; }
        public string extra { get; set; }
        public List<TaskBody> task_body { get; set; }
    }

    /// <summary>
    /// One WhatsApp template message of a Chat360 task.
    /// </summary>
    public class TaskBody
    {
        public string client_number { get; set; }
        public string receiver_number { get; set; }
        public TemplateData template_data { get; set; }
    }

    /// <summary>
    /// The template and its parameters, read from the item's Body; other members are kept as they came.
    /// </summary>
    public class TemplateData
    {
        public string templateId { get; set; }
        public string lang { get; set; }
        public JToken @params { get; set; }

        [JsonExtensionData]
        public IDictionary<string, JToken> others { get; set; }
    }
}
