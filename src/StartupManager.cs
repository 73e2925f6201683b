/*
 * Reads, removes and toggles per-user autostart entries, which are values under the current user's
 * Run registry key. GetStartupItems turns each value into a StartupItem and labels it with
 * IsCriticalSystemApp and CalculateBootImpact, which both match lowercase substrings of the value
 * name. RemoveStartupItem deletes any named value, while SetRunAtStartup writes or deletes only
 * this program's own value. Each method catches exceptions and reports failure as an empty list or
 * as false.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace ZenbeTo;

public static class StartupManager
{
    private const string RunKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Run";
    private const string AppRunName = "ZenbeTo";

    /// <summary>
    /// Gets the current applications that start with Windows.
    /// </summary>
    public static List<StartupItem> GetStartupItems()
    {
        var items = new List<StartupItem>();
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(RunKeyPath);
            if (key != null)
            {
                // Ids restart at 1 on every call and follow GetValueNames order, so they identify
                // an item only within one returned list.
                int idCounter = 1;
                foreach (string valueName in key.GetValueNames())
                {
                    string path = key.GetValue(valueName)?.ToString() ?? "";

                    // Calculate simulated Boot Impact based on app name and path characteristics
                    string impact = CalculateBootImpact(valueName, path);

                    // Status and Impact use the same name check, so an item marked Sistem also
                    // gets Yüksek (Sistem); CreatedAt is the listing time.
                    items.Add(new StartupItem
                    {
                        Id = idCounter++,
                        AppName = valueName,
                        ExePath = path,
                        RegistryKey = @"HKCU\" + RunKeyPath,
                        Impact = impact,
                        Status = IsCriticalSystemApp(valueName) ? "Sistem" : "Aktif",
                        CreatedAt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                    });
                }
            }
        }
        catch
        {
            // Silent operations for client non-admin stability
        }
        // If an error stops the loop partway, the entries already added are still returned.
        return items;
    }

    /// <summary>
    /// The test is a case-insensitive substring match, so broad words match widely: MyAudioTool or
    /// WindowsTerminal count as critical.
    /// </summary>
    public static bool IsCriticalSystemApp(string name)
    {
        name = name.ToLowerInvariant();
        return name.Contains("defender") || name.Contains("securityhealth") ||
               name.Contains("windows") || name.Contains("intel") ||
               name.Contains("realtek") || name.Contains("audio") || name.Contains("systray");
    }

    private static string CalculateBootImpact(string name, string path)
    {
        name = name.ToLowerInvariant();
        path = path.ToLowerInvariant();

        // This check runs first, so windowsupdater gets Yüksek (Sistem) rather than Orta.
        if (IsCriticalSystemApp(name))
            return "Yüksek (Sistem)";

        // High impact modern client apps try sync and preload instantly
        if (name.Contains("onedrive") || name.Contains("teams") ||
            name.Contains("discord") || name.Contains("spotify") ||
            name.Contains("steam"))
            return "Yüksek";

        if (name.Contains("chrome") || name.Contains("edge") || name.Contains("browser") || name.Contains("updater"))
            return "Orta";

        return "Düşük";
    }

    /// <summary>
    /// Disables (removes) a target startup registry entry silently
    /// </summary>
    public static bool RemoveStartupItem(string appName)
    {
        try
        {
            using (var key = Registry.CurrentUser.OpenSubKey(RunKeyPath, true))
            {
                if (key != null)
                {
                    // With throwOnMissingValue false, an absent name still returns true, so true
                    // means only that the key opened.
                    key.DeleteValue(appName, false);
                    return true;
                }
            }
        }
        catch { }
        return false;
    }

    public static bool SetRunAtStartup(bool enabled)
    {
        try
        {
            // Creates the Run key if it does not exist, so enabling works on a profile that lacks
            // it.
            using var key = Registry.CurrentUser.OpenSubKey(RunKeyPath, true) ??
                            Registry.CurrentUser.CreateSubKey(RunKeyPath, true);

            if (key == null)
                return false;

            if (enabled)
            {
                string? exePath = Environment.ProcessPath;
                if (string.IsNullOrWhiteSpace(exePath) || !File.Exists(exePath))
                    return false;

                // The quotes keep a path that contains spaces intact when Windows runs it.
                key.SetValue(AppRunName, "\"" + exePath + "\"", RegistryValueKind.String);
            }
            else
            {
                key.DeleteValue(AppRunName, false);
            }

            return true;
        }
        catch
        {
            return false;
        }
    }
}
