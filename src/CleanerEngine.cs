namespace ZenbeTo;

public static class CleanerEngine
{
    // Folders that must never be emptied; those the OS reports empty are left out.
    private static readonly Environment.SpecialFolder[] CriticalFolders =
    {
        Environment.SpecialFolder.Windows,
        Environment.SpecialFolder.System,
        Environment.SpecialFolder.SystemX86,
        Environment.SpecialFolder.ProgramFiles,
        Environment.SpecialFolder.ProgramFilesX86,
        Environment.SpecialFolder.UserProfile,
        Environment.SpecialFolder.ApplicationData,
        Environment.SpecialFolder.LocalApplicationData,
        Environment.SpecialFolder.CommonApplicationData
    };

    /// <summary>
    /// True when the path is empty, a drive or file-system root, or one of the critical folders themselves.
    /// </summary>
    public static bool IsCriticalPath(string path)
    {
        // A null or blank path counts as critical instead of being resolved against the current
        // directory.
        if (string.IsNullOrWhiteSpace(path))
            return true;

        // Trimming makes "/home/u/" and "/home/u" compare equal, while a root keeps its separator,
        // so "/" stays "/".
        var fullPath = Path.TrimEndingDirectorySeparator(Path.GetFullPath(path));
        if (fullPath == Path.GetPathRoot(fullPath))
            return true;

        // Only the folders themselves match, ignoring case; anything beneath them, such as a cache
        // under LocalApplicationData, is not critical.
        return CriticalFolders
            .Select(Environment.GetFolderPath)
            .Where(folder => !string.IsNullOrEmpty(folder))
            .Any(folder => string.Equals(Path.TrimEndingDirectorySeparator(Path.GetFullPath(folder)), fullPath, StringComparison.OrdinalIgnoreCase));
    }
}
