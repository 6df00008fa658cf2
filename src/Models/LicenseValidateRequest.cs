/*
 * Request body holding a token, appInstanceId and packageName, mapped to JSON names through
 * JsonProperty.
 */
using Newtonsoft.Json;

namespace DCAndroidPort.Models
{
    class LicenseValidateRequest
    {
        [JsonProperty("token")]
        public string Token { get; set; }

        [JsonProperty("appInstanceId")]
        public string AppInstanceId { get; set; }

        [JsonProperty("packageName")]
        public string PackageName { get; set; }
    }
}
