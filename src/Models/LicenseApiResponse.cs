/*
 * Target for a license API reply, with JsonProperty mapping the camelCase JSON keys. ExpiresAtUtc
 * stays a raw string and is not parsed here.
 */
using Newtonsoft.Json;

namespace DCAndroidPort.Models
{
    class LicenseApiResponse
    {
        [JsonProperty("isLicensed")]
        public bool IsLicensed { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("token")]
        public string Token { get; set; }

        [JsonProperty("expiresAtUtc")]
        public string ExpiresAtUtc { get; set; }
    }
}
