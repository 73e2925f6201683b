/*
 * Checks that the cleaner deletes and counts junk files under the current folder and the data
 * folder, and which paths the critical-path guard refuses.
 */
namespace ZenbeTo.Tests;

public class SystemCleanerTests
{
    [Fact]
    public async Task CleanSystemJunkAsync_deletes_the_junk_files_and_counts_them()
    {
        using var env = new TempEnvironment();
        // On Linux, LocalApplicationData follows XDG_DATA_HOME, so the D3DSCache file sits where
        // the cleaner looks.
        var dataHome = env.Set("XDG_DATA_HOME", Path.Combine(env.Folder, "data"));
        var junk = new[]
        {
            env.WriteFile("Logs/setup.log", "12345"),
            env.WriteFile("Logs/old/cbs.log", "123"),
            env.WriteFile("Prefetch/APP.pf", "1234567"),
            env.WriteFile(Path.Combine(dataHome, "D3DSCache", "shader.bin"), "12")
        };

        var (totalBytes, totalFiles, errors) = await SystemCleaner.CleanSystemJunkAsync();

        Assert.Equal(4, totalFiles);
        // 17 bytes is the sum of the four file contents: 5 + 3 + 7 + 2.
        Assert.Equal(17, totalBytes);
        Assert.Empty(errors);
        Assert.All(junk, file => Assert.False(File.Exists(file)));
    }

    [Fact]
    public void IsCriticalPath_refuses_roots_and_protected_folders_but_not_caches()
    {
        var profile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

        Assert.True(CleanerEngine.IsCriticalPath(""));
        Assert.True(CleanerEngine.IsCriticalPath(Path.GetPathRoot(profile)!));
        // The trailing separator is trimmed before comparing, so this path still matches the
        // profile folder.
        Assert.True(CleanerEngine.IsCriticalPath(profile + Path.DirectorySeparatorChar));
        // A folder inside LocalApplicationData is not critical, because only exact matches of the
        // listed folders count.
        Assert.False(CleanerEngine.IsCriticalPath(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "D3DSCache")));
    }
}
