/*
 * Wraps the response to a vault-name uniqueness check; the payload is read dynamically.
 */
using Newtonsoft.Json;

namespace PasswordSafe.Model
{
    public class UniqueVaultNameValidationDTO
    {
        [JsonProperty("data")] public dynamic data { get; set; }
        [JsonProperty("message")] public string message { get; set; }
        [JsonProperty("statusCode")] public int statusCode { get; set; }
        [JsonProperty("error")] public bool error { get; set; }

        public bool IsVaultNameDuplicated()
        {
            // data must hold a vaultNameDuplicated value convertible to bool, or the cast throws
            // at run time.
            return (bool)data.vaultNameDuplicated;
        }
    }



}
