/*
 * Tests DriverManager against a fake device list. WithDevices puts the test output folder first on
 * PATH and points PNP_DRIVERS at a JSON file of four devices. Each test scans, backs up or creates
 * a restore point, then repoints an environment variable at a missing file to force the failure
 * path.
 */
namespace ZenbeTo.Tests;

public class DriverManagerTests
{
    /// <summary>
    /// Four devices, one of them with a null name; the scan test expects only the three named ones
    /// back.
    /// </summary>
    private const string Devices = """
        [
          {"DeviceName": "Realtek High Definition Audio", "HardWareID": "HDAUDIO\\FUNC_01&VEN_10EC", "DriverVersion": "6.0.9.7", "Manufacturer": "Realtek", "Signer": "Microsoft Windows"},
          {"DeviceName": null, "HardWareID": "ROOT\\UNKNOWN", "DriverVersion": "1.0.0.0", "Manufacturer": "Unknown", "Signer": ""},
          {"DeviceName": "Intel(R) Wi-Fi 6E AX211", "HardWareID": "PCI\\VEN_8086&DEV_7AF0", "DriverVersion": "22.130.0.5", "Manufacturer": "Intel", "Signer": "Microsoft Windows"},
          {"DeviceName": "NVIDIA GeForce RTX 3060", "HardWareID": "PCI\\VEN_10DE&DEV_2504", "DriverVersion": "31.0.15.3", "Manufacturer": "NVIDIA", "Signer": "NVIDIA"}
        ]
        """;

    // The stand-in for PowerShell lies beside the tests, where they start it from.
    private static TempEnvironment WithDevices()
    {
        var env = new TempEnvironment();
        // Prepending the output folder makes it win over any program of the same name elsewhere on
        // PATH.
        env.Set("PATH", AppContext.BaseDirectory + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        // WriteFile returns the full path and Set passes it back, so PNP_DRIVERS holds the JSON
        // file's absolute path.
        env.Set("PNP_DRIVERS", env.WriteFile("devices.json", Devices));
        return env;
    }

    // No newer driver is known here, so none is reported outdated or missing and no update is made up.
    [Fact]
    public async Task ScanDriversAsync_lists_the_devices_as_they_are_and_reports_a_failed_scan()
    {
        using var env = WithDevices();

        var drivers = await DriverManager.ScanDriversAsync();

        // The expected order is not the file's order: NVIDIA, Realtek, Intel follows the category
        // names in ascending order.
        Assert.Equal(new[] { "NVIDIA GeForce RTX 3060", "Realtek High Definition Audio", "Intel(R) Wi-Fi 6E AX211" }, drivers.Select(d => d.DeviceName));
        Assert.Equal(new[] { "Normal", "Normal", "Normal" }, drivers.Select(d => d.DriverStatus));
        Assert.Equal(new[] { "Ekran Kartı", "Ses Kartı", "Wi-Fi" }, drivers.Select(d => d.DeviceCategory));
        // Each LatestVersion equals that device's installed DriverVersion from the JSON.
        Assert.Equal(new[] { "31.0.15.3", "6.0.9.7", "22.130.0.5" }, drivers.Select(d => d.LatestVersion));
        Assert.Equal("https://www.nvidia.com/Download/index.aspx", drivers[0].OfficialUrl);
        Assert.Equal("https://www.realtek.com/en/downloads", drivers[1].OfficialUrl);
        // The catalogue search query carries the hardware id percent-encoded: the backslash
        // becomes %5C and the ampersand %26.
        Assert.Equal("https://www.catalog.update.microsoft.com/Search.aspx?q=PCI%5CVEN_8086%26DEV_7AF0", drivers[2].DownloadUrl);

        // A device file that does not exist makes the scan throw InvalidOperationException, the
        // only exception the drivers command catches.
        env.Set("PNP_DRIVERS", Path.Combine(env.Folder, "missing.json"));
        await Assert.ThrowsAsync<InvalidOperationException>(DriverManager.ScanDriversAsync);
    }

    [Fact]
    public async Task BackupDriversAsync_exports_into_a_folder_with_a_quote_in_its_name()
    {
        using var env = WithDevices();
        // The apostrophe in the folder name checks that the destination path reaches the export
        // intact.
        var destination = Path.Combine(env.Folder, "Ada'nın yedeği");

        Assert.True(await DriverManager.BackupDriversAsync(destination));

        // Apart from trailing whitespace, the exported drivers.json text equals the device list.
        Assert.Equal(Devices, File.ReadAllText(Path.Combine(destination, "drivers.json")).TrimEnd());

        env.Set("PNP_DRIVERS", Path.Combine(env.Folder, "missing.json"));
        // With the device source missing, backup returns false instead of throwing.
        Assert.False(await DriverManager.BackupDriversAsync(destination));
    }

    [Fact]
    public async Task CreateSystemRestorePointAsync_leaves_its_description_in_the_log()
    {
        using var env = WithDevices();
        // RESTORE_POINTS names the log file for restore points; Set returns the path so the test
        // can read the file afterwards.
        var log = env.Set("RESTORE_POINTS", Path.Combine(env.Folder, "restore-points.log"));

        var (success, _) = await DriverManager.CreateSystemRestorePointAsync();

        Assert.True(success);
        Assert.Contains("MelrerexClean Güvenli Sürücü Öncesi Yedek", File.ReadAllText(log));

        // A log path inside a folder that does not exist cannot be written, so creating a restore
        // point must report failure.
        env.Set("RESTORE_POINTS", Path.Combine(env.Folder, "missing", "restore-points.log"));
        (success, _) = await DriverManager.CreateSystemRestorePointAsync();
        Assert.False(success);
    }
}
