/*
 * Request body for license activation. The JsonProperty attributes make Newtonsoft.Json use the
 * camelCase names email, activationCode, appInstanceId and packageName.
 */
using Newtonsoft.Json;

namespace DCAndroidPort.Models
{
    class LicenseActivateRequest
    {
        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("activationCode")]
        public string ActivationCode { get; set; }

        [JsonProperty("appInstanceId")]
        public string AppInstanceId { get; set; }

        [JsonProperty("packageName")]
        public string PackageName { get; set; }
    }
}
