/*
 * Holds one startup entry as the startup command lists it; every string starts empty rather than
 * null.
 */
namespace ZenbeTo;

public class StartupItem
{
    public int Id { get; set; }
    public string AppName { get; set; } = "";
    public string ExePath { get; set; } = "";
    public string RegistryKey { get; set; } = "";
    public string Impact { get; set; } = "";
    public string Status { get; set; } = "";
    public string CreatedAt { get; set; } = "";
}
