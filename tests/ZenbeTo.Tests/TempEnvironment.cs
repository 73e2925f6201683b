/*
 * Every test here changes process-wide state (the current folder and environment variables), so
 * parallel test runs are turned off. Each TempEnvironment records a variable's first value before
 * changing it. Dispose restores the folder and variables, then deletes the temp folder.
 */
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenbeTo.Tests;

// A temporary folder, made the current one, with environment variables set for one test and put back after it.
public sealed class TempEnvironment : IDisposable
{
    private readonly string _oldDirectory = Directory.GetCurrentDirectory();
    private readonly Dictionary<string, string?> _oldVariables = new();

    public TempEnvironment()
    {
        Directory.CreateDirectory(Folder);
        Directory.SetCurrentDirectory(Folder);
    }

    /// <summary>
    /// This initialiser runs before the constructor body, so the folder name is already set when
    /// the folder is created and entered.
    /// </summary>
    public string Folder { get; } = Path.Combine(Path.GetTempPath(), "zenbeto-" + Guid.NewGuid().ToString("N"));

    public string Set(string variable, string value)
    {
        // TryAdd keeps only the first old value, so setting a variable twice still restores its
        // value from before the test; a null value is restored as unset.
        _oldVariables.TryAdd(variable, Environment.GetEnvironmentVariable(variable));
        Environment.SetEnvironmentVariable(variable, value);
        return value;
    }

    public string WriteFile(string relativePath, string content)
    {
        var path = Path.Combine(Folder, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, content);
        return path;
    }

    public void Dispose()
    {
        // The old folder is entered again first, because the temp folder is still the current one
        // when it is deleted.
        Directory.SetCurrentDirectory(_oldDirectory);
        foreach (var (variable, value) in _oldVariables)
            Environment.SetEnvironmentVariable(variable, value);
        Directory.Delete(Folder, true);
    }
}
