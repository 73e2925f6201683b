/*
 * Registers this device with an HTTP licensing API, starts trials and activates keys, falling back
 * to a local license store when the API cannot be reached. Each public call builds a request
 * around the device id, posts JSON to the base URL read once at construction, and returns a
 * MelrerexApiPingResult. The trial and key flows finish by calling RegisterAndVerifyAsync and
 * merging its answer with local state, so a locally valid license still reads as active. All calls
 * share one static HttpClient.
 */
using System.IO;
using System.Net.Http.Json;
using System.Runtime.InteropServices;
using Melrerex.Shared;
using MelrerexLicenseCore;
using System.Text.Json;

namespace ZenbeTo;

public sealed class ZenbeToApiClient
{
    /// <summary>
    /// The short timeout makes an unreachable server fail fast into the catch blocks, which report
    /// offline instead of stalling the caller.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(4) };
    private readonly string _baseUrl;

    public ZenbeToApiClient()
    {
        // The URL is fixed per instance, so later edits to the config file are only seen by a new
        // client.
        _baseUrl = LoadBaseUrl();
    }

    public async Task<MelrerexApiPingResult> RegisterAndVerifyAsync(string appVersion)
    {
        var deviceId = MelrerexLicense.GetDeviceId();
        var request = new DeviceRegistrationRequest(
            deviceId,
            "ZenbeTo",
            appVersion,
            Environment.MachineName,
            RuntimeInformation.OSDescription,
            "MELREREX_DEVICE_ID_V1");

        try
        {
            // Verification runs only after registration succeeds, and both calls send the same
            // request body.
            using var registerResponse = await Http.PostAsJsonAsync($"{_baseUrl}/api/devices/register", request);
            if (!registerResponse.IsSuccessStatusCode)
                return new MelrerexApiPingResult(false, deviceId, "API cihaz kaydi basarisiz.");

            using var verifyResponse = await Http.PostAsJsonAsync($"{_baseUrl}/api/licenses/verify", request);
            if (!verifyResponse.IsSuccessStatusCode)
                return new MelrerexApiPingResult(false, deviceId, "API lisans kontrolu basarisiz.");

            var response = await verifyResponse.Content.ReadFromJsonAsync<LicenseVerificationResponse>();
            // A null body or a missing or false flag counts as inactive, while Connected stays
            // true because the server did answer.
            var active = response?.LicenseActive == true;
            var status = response is null ? "API cevap bos." : active ? "API: lisans aktif" : $"API: {response.Status}";
            return new MelrerexApiPingResult(true, deviceId, status, active);
        }
        catch
        {
            // Any exception, including a timeout or unreadable JSON, becomes a disconnected result
            // rather than propagating to the caller.
            return new MelrerexApiPingResult(false, deviceId, "API: offline, lokal mod");
        }
    }

    public async Task<MelrerexApiPingResult> StartTrialAsync(string fullName, string email, string phone, string appVersion)
    {
        var deviceId = MelrerexLicense.GetDeviceId();
        // When email is blank, the first field falls back to the device id.
        var request = new CreateLicenseRequest(
            string.IsNullOrWhiteSpace(email) ? deviceId : email.Trim().ToLowerInvariant(),
            fullName.Trim(),
            email.Trim().ToLowerInvariant(),
            phone.Trim(),
            deviceId,
            1,
            15,
            "TRIAL_15_DAYS");

        try
        {
            using var response = await Http.PostAsJsonAsync($"{_baseUrl}/api/licenses", request);
            if (!response.IsSuccessStatusCode)
                return new MelrerexApiPingResult(false, deviceId, "API deneme lisansi olusturulamadi.");

            // The local trial starts only after the API accepted the request; if verification then
            // reports inactive but localOk is true, the result is still active, with a
            // pending-match status.
            var localOk = MelrerexLicense.StartTrialLocal(fullName, email, phone, "ZenbeTo");
            var verified = await RegisterAndVerifyAsync(appVersion);
            return verified with
            {
                LicenseActive = verified.LicenseActive || localOk,
                Status = localOk && !verified.LicenseActive
                    ? "15 gun deneme basladi, API eslesmesi bekliyor."
                    : verified.Status
            };
        }
        catch
        {
            // Offline or failing calls let the local trial alone decide the result, and Connected
            // mirrors localOk.
            var localOk = MelrerexLicense.StartTrialLocal(fullName, email, phone, "ZenbeTo");
            return new MelrerexApiPingResult(localOk, deviceId, localOk ? "Lokal 15 gun deneme basladi." : "Kayit bilgileri gecersiz.", localOk);
        }
    }

    public async Task<MelrerexApiPingResult> ActivateKeyAsync(string licenseKey, string appVersion)
    {
        var deviceId = MelrerexLicense.GetDeviceId();
        // A key rejected locally returns at once without contacting the API.
        if (!MelrerexLicense.ActivateLocal(licenseKey, "ZenbeTo"))
            return new MelrerexApiPingResult(false, deviceId, "Lisans anahtari gecersiz.");

        var verified = await RegisterAndVerifyAsync(appVersion);
        var localActive = MelrerexLicense.HasUsableLicense("ZenbeTo");
        // When verification could not connect, the key already accepted locally is reported as
        // active.
        return verified.Connected
            ? verified with
            {
                LicenseActive = verified.LicenseActive || localActive,
                Status = localActive && !verified.LicenseActive
                    ? "Lokal lisans aktif, API eslesmesi bekliyor."
                    : verified.Status
            }
            : new MelrerexApiPingResult(true, deviceId, "Lokal lisans aktif, API offline.", true);
    }

    private static string LoadBaseUrl()
    {
        var configPath = Path.Combine(AppContext.BaseDirectory, "melrerex-api.json");
        if (File.Exists(configPath))
        {
            try
            {
                var config = JsonSerializer.Deserialize<ApiConfig>(File.ReadAllText(configPath));
                if (!string.IsNullOrWhiteSpace(config?.BaseUrl))
                    return config.BaseUrl.TrimEnd('/');
            }
            catch
            {
            }
        }

        // Used when the file is missing, unreadable or has a blank BaseUrl.
        return "http://127.0.0.1:5088";
    }

    private sealed class ApiConfig
    {
        public string BaseUrl { get; set; } = "";
    }
}

/// <summary>
/// LicenseActive defaults to false, which every error path leaves in place.
/// </summary>
public sealed record MelrerexApiPingResult(bool Connected, string DeviceId, string Status, bool LicenseActive = false);
