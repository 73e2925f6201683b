// Stand-in for the Windows registry, which throws on Linux under .NET; compiled into the program only where
// the OS is not Windows. A key is a folder under ~/.registry/HKCU/ (its path's backslashes become folders),
// a value a file of that name holding its string, so values last from one run to the next.
namespace Microsoft.Win32;

public enum RegistryValueKind
{
    String = 1
}

public static class Registry
{
    public static RegistryKey CurrentUser =>
        new(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".registry", "HKCU"), true);
}

public sealed class RegistryKey : IDisposable
{
    private readonly string _folder;
    private readonly bool _writable;

    internal RegistryKey(string folder, bool writable)
    {
        _folder = folder;
        _writable = writable;
    }

    public RegistryKey? OpenSubKey(string name, bool writable = false) =>
        Directory.Exists(SubKeyFolder(name)) ? new RegistryKey(SubKeyFolder(name), writable) : null;

    public RegistryKey CreateSubKey(string subkey, bool writable)
    {
        Directory.CreateDirectory(SubKeyFolder(subkey));
        return new RegistryKey(SubKeyFolder(subkey), writable);
    }

    public string[] GetValueNames() => Directory.GetFiles(_folder).Select(Path.GetFileName).OfType<string>().ToArray();

    public object? GetValue(string name) =>
        File.Exists(Path.Combine(_folder, name)) ? File.ReadAllText(Path.Combine(_folder, name)) : null;

    /// <summary>
    /// The kind is ignored and values come back as strings, unlike Windows, which keeps each
    /// value's kind.
    /// </summary>
    public void SetValue(string name, object value, RegistryValueKind valueKind)
    {
        EnsureWritable();
        File.WriteAllText(Path.Combine(_folder, name), value.ToString());
    }

    public void DeleteValue(string name, bool throwOnMissingValue)
    {
        EnsureWritable();
        var valueFile = Path.Combine(_folder, name);
        if (throwOnMissingValue && !File.Exists(valueFile))
            throw new ArgumentException("No value exists with that name.", nameof(name));
        File.Delete(valueFile);
    }

    public void Dispose()
    {
    }

    private string SubKeyFolder(string name) => Path.Combine(new[] { _folder }.Concat(name.Split('\\')).ToArray());

    private void EnsureWritable()
    {
        if (!_writable)
            throw new UnauthorizedAccessException("Cannot write to the registry key.");
    }
}
