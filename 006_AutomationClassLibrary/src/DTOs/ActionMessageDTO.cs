/*
 * JSON shape of a request to act on an element found by an XPath, with property names set through
 * System.Text.Json attributes.
 */
using System.Text.Json.Serialization;

namespace AutomationClassLibrary.DTOs
{
    public class ActionMessageDTO
    {
        [JsonPropertyName("xPath")]
        public string XPath { get; set; }

        [JsonPropertyName("action")]
        public string Action { get; set; }

        [JsonPropertyName("value")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string Value { get; set; }

        /// <summary>
        /// Keeps 30 when the incoming JSON has no timeout field.
        /// </summary>
        [JsonPropertyName("timeout")]
        public int Timeout { get; set; } = 30;
    }
}
