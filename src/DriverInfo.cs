/*
 * Holds one device's driver details as strings, each starting empty rather than null; the drivers
 * command prints these fields on one line per device.
 */
namespace ZenbeTo;

public class DriverInfo
{
    public int Id { get; set; }
    public string DeviceName { get; set; } = "";
    public string HardwareID { get; set; } = "";
    public string Manufacturer { get; set; } = "";
    public string CurrentVersion { get; set; } = "";
    public string LatestVersion { get; set; } = "";
    public string DriverStatus { get; set; } = "";
    public string OfficialUrl { get; set; } = "";
    public string DownloadUrl { get; set; } = "";
    public string DeviceCategory { get; set; } = "";
    public string CreatedAt { get; set; } = "";
}
