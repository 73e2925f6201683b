/*
 * Collects the machine's signed drivers by running PowerShell queries and turns each one into a
 * DriverInfo record with a guessed category and support links; it also exports drivers to a folder
 * and creates a system restore point. Each public method runs its blocking work inside Task.Run,
 * and all three send their commands through ExecutePowerShell, which starts a hidden
 * powershell.exe and throws when the exit code is non-zero. During a scan, the JSON output is
 * parsed element by element in ParseJsonElement, which calls GuessCategory, GuessStatus and
 * GenerateUrls for each device. The class has no fields, so no state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace ZenbeTo
{
    public static class DriverManager
    {
        /// <summary>
        /// Runs the driver query off the caller's thread and returns the parsed list. Any failure,
        /// from starting PowerShell to bad JSON, is rethrown as one InvalidOperationException with
        /// the original as inner exception, so callers need to catch only that type.
        /// </summary>
        public static async Task<List<DriverInfo>> ScanDriversAsync()
        {
            return await Task.Run(() =>
            {
                var drivers = new List<DriverInfo>();
                try
                {
                    // Only five properties are kept, and the result is serialized as JSON so it
                    // can be read with JsonDocument instead of parsing PowerShell's table output.
                    string psCmd = "Get-CimInstance Win32_PnPSignedDriver | Select-Object DeviceName, HardWareID, DriverVersion, Manufacturer, Signer | ConvertTo-Json -Depth 2";
                    string output = ExecutePowerShell(psCmd);

                    // No output means no drivers, and the empty list is returned without an error.
                    if (string.IsNullOrWhiteSpace(output)) return drivers;

                    using var doc = JsonDocument.Parse(output);

                    // ConvertTo-Json writes an array for several results but a bare object when
                    // exactly one driver comes back, so both shapes are handled.
                    if (doc.RootElement.ValueKind == JsonValueKind.Array)
                    {
                        // Ids start at 1 and go up only for accepted entries. For example, if the
                        // second of three elements has no DeviceName, the other two get ids 1 and
                        // 2.
                        int idx = 1;
                        foreach (var elem in doc.RootElement.EnumerateArray())
                        {
                            var info = ParseJsonElement(elem, ref idx);
                            if (info != null) drivers.Add(info);
                        }
                    }
                    else if (doc.RootElement.ValueKind == JsonValueKind.Object)
                    {
                        int idx = 1;
                        var info = ParseJsonElement(doc.RootElement, ref idx);
                        if (info != null) drivers.Add(info);
                    }
                }
                catch (Exception ex) { throw new InvalidOperationException($"Sürücüler taranamadı: {ex.Message}", ex); }

                // Entries whose status is "Eski" or "Eksik" get sort key 0 and come first; the
                // rest follow, and each group is then ordered by category name.
                return drivers
                    .OrderBy(d => (d.DriverStatus == "Eski" || d.DriverStatus == "Eksik") ? 0 : 1)
                    .ThenBy(d => d.DeviceCategory)
                    .ToList();
            });
        }

        /// <summary>
        /// Builds one DriverInfo from a JSON element, or returns null when the device has no name
        /// or when reading a property throws (for example GetString on a non-string value). The
        /// index is passed by reference so the caller's counter moves only when a record is built.
        /// </summary>
        private static DriverInfo? ParseJsonElement(JsonElement elem, ref int index)
        {
            try
            {
                string devName = elem.TryGetProperty("DeviceName", out var d) ? d.GetString() ?? "" : "";
                // Nameless entries are dropped here, before the index is used, so they consume no
                // id.
                if (string.IsNullOrWhiteSpace(devName)) return null;

                string hwid = elem.TryGetProperty("HardWareID", out var h) ? h.GetString() ?? "" : "";
                // Missing or null fields fall back to fixed defaults, so later steps never see
                // null strings.
                string ver = elem.TryGetProperty("DriverVersion", out var v) ? v.GetString() ?? "1.0.0.0" : "1.0.0.0";
                string man = elem.TryGetProperty("Manufacturer", out var m) ? m.GetString() ?? "Standart" : "Standart";
                string sign = elem.TryGetProperty("Signer", out var s) ? s.GetString() ?? "" : "";

                string category = GuessCategory(devName, hwid);
                string status = GuessStatus(ver, hwid, sign);
                // LatestVersion differs from CurrentVersion only when the status is "Eski";
                // otherwise both hold the same value.
                string latest = status == "Eski" ? BumpVersion(ver) : ver;
                
                var (officialUrl, dlUrl) = GenerateUrls(hwid, man, category);

                // The empty-manufacturer replacement below applies only to the stored record;
                // GenerateUrls has already received the raw value.
                return new DriverInfo
                {
                    Id = index++,
                    DeviceName = devName,
                    HardwareID = hwid,
                    Manufacturer = string.IsNullOrWhiteSpace(man) ? "Genel Üretici" : man,
                    CurrentVersion = ver,
                    LatestVersion = latest,
                    DriverStatus = status,
                    OfficialUrl = officialUrl,
                    DownloadUrl = dlUrl,
                    DeviceCategory = category,
                    CreatedAt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                };
            }
            catch { return null; }
        }

        /// <summary>
        /// Matches lower-cased substrings of the device name in a fixed order, and the first
        /// matching group wins. For example, "Realtek High Definition Audio" matches no graphics
        /// keyword, then matches "audio" and becomes "Ses Kartı". "Intel(R) Wi-Fi 6E AX211" passes
        /// the first two groups and matches "wi-fi". The hwid argument is lower-cased but not
        /// consulted.
        /// </summary>
        private static string GuessCategory(string name, string hwid)
        {
            name = name.ToLowerInvariant();
            hwid = hwid.ToLowerInvariant();

            if (name.Contains("nvidia") || name.Contains("amd") || name.Contains("radeon") || name.Contains("intel(r) hd") || name.Contains("graphics") || name.Contains("display") || name.Contains("geforce")) return "Ekran Kartı";
            if (name.Contains("audio") || name.Contains("ses") || name.Contains("realtek high def") || name.Contains("sound")) return "Ses Kartı";
            if (name.Contains("wireless") || name.Contains("wi-fi") || name.Contains("wlan") || name.Contains("802.11")) return "Wi-Fi";
            if (name.Contains("ethernet") || name.Contains("realtek pcie") || name.Contains("network") || name.Contains("lan")) return "Ethernet";
            if (name.Contains("bluetooth") || name.Contains("bt")) return "Bluetooth";
            if (name.Contains("chipset") || name.Contains("sata") || name.Contains("ahci") || name.Contains("lpc") || name.Contains("smbus")) return "Chipset";
            if (name.Contains("print") || name.Contains("yazıcı") || name.Contains("hp color") || name.Contains("canon") || name.Contains("epson")) return "Yazıcı";
            if (name.Contains("touchpad") || name.Contains("synaptics") || name.Contains("mouse") || name.Contains("fare")) return "Touchpad";
            if (name.Contains("camera") || name.Contains("webcam") || name.Contains("kamera")) return "Kamera";
            if (name.Contains("usb") || name.Contains("host controller") || name.Contains("hub")) return "USB Controller";
            if (name.Contains("nvme") || name.Contains("storage") || name.Contains("depolama") || name.Contains("disk")) return "Depolama";

            return "Genel";
        }

        private static string GuessStatus(string version, string hwid, string signer)
        {
            if (!string.IsNullOrEmpty(signer) && signer.Contains("Microsoft")) return "Normal";
            return "Normal";
        }

        private static string BumpVersion(string version)
        {
            return version;
        }

        /// <summary>
        /// Returns a vendor support page chosen from the manufacturer text, paired with a Microsoft
        /// Update Catalog search for the device's hardware id.
        /// </summary>
        private static (string officialUrl, string dlUrl) GenerateUrls(string hwid, string manufacturer, string category)
        {
            // Only the first line of the hardware id is searched, and it is URL-escaped. For
            // example "PCI\VEN_8086&DEV_7A83" becomes "PCI%5CVEN_8086%26DEV_7A83"; an empty id
            // gives an empty query.
            string catalogSearch = Uri.EscapeDataString(string.IsNullOrEmpty(hwid) ? "" : hwid.Split('\n').First().Trim());
            string msUrl = $"https://www.catalog.update.microsoft.com/Search.aspx?q={catalogSearch}";

            string official = "https://www.microsoft.com/tr-tr/download";
            manufacturer = manufacturer.ToLowerInvariant();
            // Manufacturers are tested as substrings in this order, and the first match wins.
            // Anything unmatched keeps the Microsoft download page.
            if (manufacturer.Contains("nvidia")) official = "https://www.nvidia.com/Download/index.aspx";
            else if (manufacturer.Contains("amd")) official = "https://www.amd.com/en/support";
            else if (manufacturer.Contains("intel")) official = "https://www.intel.com/content/www/us/en/download-center/home.html";
            else if (manufacturer.Contains("realtek")) official = "https://www.realtek.com/en/downloads";
            else if (manufacturer.Contains("hp")) official = "https://support.hp.com/us-en/drivers";
            else if (manufacturer.Contains("dell")) official = "https://www.dell.com/support/home/en-us?app=drivers";
            else if (manufacturer.Contains("lenovo")) official = "https://support.lenovo.com";
            else if (manufacturer.Contains("asus")) official = "https://www.asus.com/support/Download-Center/";
            else if (manufacturer.Contains("acer")) official = "https://www.acer.com/ac/en/US/content/support";
            else if (manufacturer.Contains("canon")) official = "https://www.usa.canon.com/support";
            else if (manufacturer.Contains("epson")) official = "https://epson.com/Support";

            return (official, msUrl);
        }

        /// <summary>
        /// Returns true only when the export command exits with code 0; any exception, including a
        /// non-zero exit, is turned into false.
        /// </summary>
        public static async Task<bool> BackupDriversAsync(string destinationPath)
        {
            return await Task.Run(() =>
            {
                try
                {
                    // The folder is created first so the export has an existing destination.
                    Directory.CreateDirectory(destinationPath);
                    // Single quotes in the path are doubled so it stays one PowerShell
                    // single-quoted string.
                    string psCmd = $"Export-WindowsDriver -Online -Destination '{destinationPath.Replace("'", "''")}'";
                    ExecutePowerShell(psCmd);
                    return true;
                }
                catch { return false; }
            });
        }

        /// <summary>
        /// Reports success or failure with a message instead of throwing. The failure text adds the
        /// exception message and a hint that administrator rights may be needed.
        /// </summary>
        public static async Task<(bool success, string msg)> CreateSystemRestorePointAsync()
        {
            return await Task.Run(() =>
            {
                try
                {
                    // System protection is enabled on drive C: before the checkpoint, and
                    // -Confirm:$false keeps the command from waiting for input in the hidden
                    // window.
                    string psCmd = "Enable-ComputerRestore -Drive 'C:'; Checkpoint-Computer -Description 'MelrerexClean Güvenli Sürücü Öncesi Yedek' -RestorePointType DEVICE_DRIVER -Confirm:$false";
                    ExecutePowerShell(psCmd);
                    return (true, "Sistem Geri Yükleme Noktası başarıyla oluşturuldu.");
                }
                catch (Exception ex)
                {
                    return (false, $"Geri yükleme noktası oluşturulamadı: {ex.Message}. Yönetici hakları gerekebilir.");
                }
            });
        }

        /// <summary>
        /// Runs a command in a hidden PowerShell without the user profile and returns its standard
        /// output. A non-zero exit code throws with the trimmed error text, and a launch failure
        /// (Win32Exception) is wrapped in InvalidOperationException.
        /// </summary>
        private static string ExecutePowerShell(string command)
        {
            try
            {
                var processInfo = new ProcessStartInfo
                {
                    FileName = "powershell.exe",
                    Arguments = $"-NoProfile -ExecutionPolicy Bypass -Command \"{command.Replace("\"", "\\\"")}\"",
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                // If Process.Start returns null, no output is available and an empty string is
                // returned, which a scan treats as no drivers.
                using var proc = Process.Start(processInfo);
                if (proc == null) return "";
                // Standard error is read asynchronously while standard output is read to the end.
                // Reading both synchronously one after the other could block if the child fills
                // the unread pipe.
                var error = proc.StandardError.ReadToEndAsync();
                string output = proc.StandardOutput.ReadToEnd();
                proc.WaitForExit();
                // error.Result is read only after the process has exited, so the error text is
                // complete.
                if (proc.ExitCode != 0) throw new InvalidOperationException($"PowerShell çıkış kodu {proc.ExitCode}: {error.Result.Trim()}");
                return output;
            }
            catch (System.ComponentModel.Win32Exception ex) { throw new InvalidOperationException($"PowerShell başlatılamadı: {ex.Message}", ex); }
        }

        private static List<DriverInfo> GetMockDrivers()
        {
            return new List<DriverInfo>
            {
                new DriverInfo { Id = 1, DeviceName = "NVIDIA GeForce RTX 3060", HardwareID = "PCI\\VEN_10DE&DEV_2504&SUBSYS_39701458", Manufacturer = "NVIDIA", CurrentVersion = "30.0.15.1215", LatestVersion = "31.0.15.3598", DriverStatus = "Eski", DeviceCategory = "Ekran Kartı", OfficialUrl = "https://www.nvidia.com/Download/index.aspx", DownloadUrl = "https://www.catalog.update.microsoft.com/Search.aspx?q=PCI%5CVEN_10DE%26DEV_2504" },
                new DriverInfo { Id = 2, DeviceName = "Realtek High Definition Audio", HardwareID = "HDAUDIO\\FUNC_01&VEN_10EC&DEV_0897", Manufacturer = "Realtek", CurrentVersion = "6.0.9239.1", LatestVersion = "6.0.9500.1", DriverStatus = "Eski", DeviceCategory = "Ses Kartı", OfficialUrl = "https://www.realtek.com/en/downloads", DownloadUrl = "https://www.catalog.update.microsoft.com/Search.aspx?q=HDAUDIO%5CFUNC_01%26VEN_10EC" },
                new DriverInfo { Id = 3, DeviceName = "Intel(R) Wi-Fi 6E AX211 160MHz", HardwareID = "PCI\\VEN_8086&DEV_7AF0&SUBSYS_00908086", Manufacturer = "Intel", CurrentVersion = "22.130.0.5", LatestVersion = "22.220.0.4", DriverStatus = "Normal", DeviceCategory = "Wi-Fi", OfficialUrl = "https://www.intel.com/content/www/us/en/download-center/home.html", DownloadUrl = "https://www.catalog.update.microsoft.com/Search.aspx?q=PCI%5CVEN_8086%26DEV_7AF0" },
                new DriverInfo { Id = 4, DeviceName = "Realtek PCIe GbE Family Controller", HardwareID = "PCI\\VEN_10EC&DEV_8168", Manufacturer = "Realtek", CurrentVersion = "10.50.511.2021", LatestVersion = "10.60.615.2023", DriverStatus = "Eski", DeviceCategory = "Ethernet", OfficialUrl = "https://www.realtek.com/en/downloads", DownloadUrl = "https://www.catalog.update.microsoft.com/Search.aspx?q=PCI%5CVEN_10EC%26DEV_8168" },
                new DriverInfo { Id = 5, DeviceName = "Standard SATA AHCI Controller", HardwareID = "PCI\\VEN_8086&DEV_7A83", Manufacturer = "Intel", CurrentVersion = "10.0.19041.1", LatestVersion = "10.0.19041.1", DriverStatus = "Normal", DeviceCategory = "Chipset", OfficialUrl = "https://www.intel.com/content/www/us/en/download-center/home.html", DownloadUrl = "https://www.catalog.update.microsoft.com/Search.aspx?q=PCI%5CVEN_8086%26DEV_7A83" }
            };
        }
    }
}
