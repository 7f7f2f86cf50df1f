/*
 * Maps one company key manager record to and from JSON, with camelCase names such as
 * allowsSearchByObject bound onto the C# properties.
 */
using Newtonsoft.Json;
namespace PasswordSafe
{
    public class CompanyKeyManagerDTO
    {
        [JsonProperty("id")] public int Id { get; set; }

        [JsonProperty("code")] public string Code { get; set; }

        [JsonProperty("keyManager")] public string KeyManager { get; set; }
        [JsonProperty("description")] public string Description { get; set; }

        [JsonProperty("companyKeyManager")] public string CompanyKeyManager { get; set; }

        /// <summary>
        /// Stays false when the JSON omits this field.
        /// </summary>
        [JsonProperty("allowsSearchByObject")] public bool AllowsSearchByObject { get; set; }
    }
}
