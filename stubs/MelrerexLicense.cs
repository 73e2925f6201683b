// Stand-in for the maker's library MelrerexLicenseCore, which can't be had here. It derives the device id
// and keeps a local 15-day trial in a file under LocalApplicationData. No licence key scheme exists here:
// ActivateLocal refuses every key, and none may be made.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace MelrerexLicenseCore;

public static class MelrerexLicense
{
    private const int TrialDays = 15;

    public static string GetDeviceId()
    {
        var machineId = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : "";
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "|" + machineId));
        return Convert.ToHexString(hash)[..32];
    }

    public static bool StartTrialLocal(string fullName, string email, string phone, string product)
    {
        if (string.IsNullOrWhiteSpace(fullName) || !email.Contains('@'))
            return false;

        var trialFile = TrialFile(product);
        if (!File.Exists(trialFile))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(trialFile)!);
            File.WriteAllLines(trialFile, new[] { DateTime.UtcNow.ToString("o"), fullName.Trim(), email.Trim(), phone.Trim() });
        }
        return HasUsableLicense(product);
    }

    public static bool HasUsableLicense(string product)
    {
        var trialFile = TrialFile(product);
        if (!File.Exists(trialFile))
            return false;

        var now = DateTime.UtcNow;
        return DateTime.TryParse(File.ReadLines(trialFile).FirstOrDefault(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var started)
            && started <= now && now < started.AddDays(TrialDays);
    }

    public static bool ActivateLocal(string licenseKey, string product) => false;

    private static string TrialFile(string product) =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Melrerex", product + ".trial");
}
