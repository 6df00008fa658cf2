/*
 * Outcome of an activation attempt: a success flag and a message.
 */
namespace DCAndroidPort.Models
{
    class LicenseActivationResult
    {
        public bool Success { get; set; }

        public string Message { get; set; }
    }
}
