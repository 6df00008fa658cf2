using System.Net.Http;
using System.Text;
using Android.App;
using DCAndroidPort.DataLayer;
using DCAndroidPort.Models;
using Newtonsoft.Json;
using Serilog;
using Xamarin.Essentials;

namespace DCAndroidPort.Utilities
{
    /// <summary>
    /// Activates and validates a licence bought outside the store, against the licence server
    /// named by the string resource license_server_url.
    /// </summary>
    internal static class SideloadLicenseService
    {
        const string Key_AppInstanceId = "LicenseAppInstanceId";
        const string Key_LicenseToken = "LicenseToken";
        const string Key_LicenseExpiresAtUtc = "LicenseExpiresAtUtc";

        /// <summary>
        /// One client serves every request; after 15 seconds a request fails with
        /// TaskCanceledException. Unless the base URL ends in "/", relative paths replace its last
        /// segment.
        /// </summary>
        static readonly HttpClient client = new HttpClient
        {
            BaseAddress = new Uri(Application.Context.Resources.GetText(Resource.String.license_server_url)),
            Timeout = TimeSpan.FromSeconds(15)
        };

        public static async Task<LicenseActivationResult> ActivateAsync(string email, string code)
        {
            var request = new LicenseActivateRequest
            {
                Email = email,
                ActivationCode = code,
                AppInstanceId = GetAppInstanceId(),
                PackageName = Application.Context.PackageName
            };

            LicenseApiResponse response;
            try
            {
                response = await PostAsync("api/license/activate", request);
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException)
            {
                Log.Error(ex, "Licence activation failed");
                return new LicenseActivationResult { Success = false, Message = "The licence server could not be reached. Please check your connection and try again." };
            }

            if (response.IsLicensed && !string.IsNullOrEmpty(response.Token))
            {
                Preferences.Set(Key_LicenseToken, response.Token);
                Preferences.Set(Key_LicenseExpiresAtUtc, response.ExpiresAtUtc);
                CommonPageData.IsAnyLicensePurchased = true;
            }

            // Success follows IsLicensed alone; when the token is empty, nothing is stored and
            // IsAnyLicensePurchased stays unset.
            return new LicenseActivationResult { Success = response.IsLicensed, Message = response.Message };
        }

        public static async Task<bool> TryApplyLicenseAsync()
        {
            // With no stored token there is no network call.
            string token = Preferences.Get(Key_LicenseToken, null);
            if (string.IsNullOrEmpty(token))
            {
                return false;
            }

            try
            {
                var request = new LicenseValidateRequest
                {
                    Token = token,
                    AppInstanceId = GetAppInstanceId(),
                    PackageName = Application.Context.PackageName
                };
                var response = await PostAsync("api/license/validate", request);
                if (response.IsLicensed)
                {
                    CommonPageData.IsAnyLicensePurchased = true;
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Licence validation failed");
                return false;
            }
        }

        static async Task<LicenseApiResponse> PostAsync(string path, object request)
        {
            var content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
            using var answer = await client.PostAsync(path, content);
            answer.EnsureSuccessStatusCode();
            return JsonConvert.DeserializeObject<LicenseApiResponse>(await answer.Content.ReadAsStringAsync());
        }

        static string GetAppInstanceId()
        {
            // Kept in Preferences, so clearing app data or reinstalling makes a new id that the
            // server has not seen.
            string id = Preferences.Get(Key_AppInstanceId, null);
            if (string.IsNullOrEmpty(id))
            {
                id = Guid.NewGuid().ToString();
                Preferences.Set(Key_AppInstanceId, id);
            }
            return id;
        }
    }
}
