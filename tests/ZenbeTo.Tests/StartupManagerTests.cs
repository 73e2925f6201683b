/*
 * Tests StartupManager against the file-backed registry. WithHome moves the Run key under
 * .registry/HKCU in the temporary folder, and AddRunEntry writes a value file straight into it.
 * The tests cover adding and removing the program's own entry, impact and system ratings, and
 * removal by name.
 */
namespace ZenbeTo.Tests;

public class StartupManagerTests
{
    private static TempEnvironment WithHome()
    {
        var env = new TempEnvironment();
        // On Linux the UserProfile folder follows HOME, so the registry folder lands inside the
        // test's temp folder.
        env.Set("HOME", env.Folder);
        return env;
    }

    private static void AddRunEntry(TempEnvironment env, string name, string path) =>
        env.WriteFile(Path.Combine(".registry", "HKCU", "Software", "Microsoft", "Windows", "CurrentVersion", "Run", name), path);

    [Fact]
    public void SetRunAtStartup_adds_and_removes_the_quoted_program_path()
    {
        using var env = WithHome();

        Assert.True(StartupManager.SetRunAtStartup(true));
        var entry = Assert.Single(StartupManager.GetStartupItems());
        // The entry is named ZenbeTo, and its value is the process path wrapped in double quotes.
        Assert.Equal(("ZenbeTo", "\"" + Environment.ProcessPath + "\""), (entry.AppName, entry.ExePath));

        Assert.True(StartupManager.SetRunAtStartup(false));
        Assert.Empty(StartupManager.GetStartupItems());
    }

    [Fact]
    public void GetStartupItems_rates_impact_and_marks_system_apps()
    {
        using var env = WithHome();
        AddRunEntry(env, "OneDrive", @"C:\OneDrive.exe /background");
        AddRunEntry(env, "SecurityHealth", @"C:\Windows\System32\SecurityHealthSystray.exe");
        AddRunEntry(env, "MyTool", @"C:\Tools\mytool.exe");

        var items = StartupManager.GetStartupItems().ToDictionary(i => i.AppName, i => (i.Impact, i.Status));

        // OneDrive rates high and active; SecurityHealth, under Windows\System32, rates high and
        // is marked as a system entry; an unknown tool rates low.
        Assert.Equal(("Yüksek", "Aktif"), items["OneDrive"]);
        Assert.Equal(("Yüksek (Sistem)", "Sistem"), items["SecurityHealth"]);
        Assert.Equal(("Düşük", "Aktif"), items["MyTool"]);
    }

    [Fact]
    public void RemoveStartupItem_takes_the_entry_out()
    {
        using var env = WithHome();
        // Removing a name that is not present returns false.
        Assert.False(StartupManager.RemoveStartupItem("OneDrive"));
        AddRunEntry(env, "OneDrive", @"C:\OneDrive.exe");
        AddRunEntry(env, "Steam", @"C:\Steam\steam.exe");

        Assert.True(StartupManager.RemoveStartupItem("OneDrive"));

        Assert.Equal("Steam", Assert.Single(StartupManager.GetStartupItems()).AppName);
    }
}
