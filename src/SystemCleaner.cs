/*
 * Deletes the files, but not the folders, inside a fixed set of Windows and per-user cache, log,
 * prefetch and recent-items folders, and reports the space freed. CleanSystemJunkAsync builds the
 * paths from special folders and runs CleanDirectory on each existing one on a thread-pool thread.
 * It adds up the bytes, file counts and error messages from each folder. Failures never stop the
 * run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace ZenbeTo;

public static class SystemCleaner
{
    /// <summary>
    /// Performs secure structural directory removal of common system caches, prefetch, and leftover logs using Path.Combine dynamically.
    /// </summary>
    public static async Task<(long TotalBytes, int TotalFiles, List<string> Errors)> CleanSystemJunkAsync()
    {
        long totalBytes = 0;
        int totalFiles = 0;
        List<string> errors = new List<string>();

        // Use Path.Combine and env variables strictly to adapt to any dynamic drive (C:, D:, or custom environments)
        string winFolder = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
        string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

        var paths = new List<string>
        {
            Path.Combine(winFolder, "SoftwareDistribution", "Download"),
            Path.Combine(winFolder, "Minidump"),
            Path.Combine(winFolder, "Logs"),
            Path.Combine(winFolder, "Prefetch"),
            Path.Combine(localAppData, "D3DSCache"),
            Path.Combine(localAppData, @"Microsoft\DirectX\ShaderCache"),
            Environment.GetFolderPath(Environment.SpecialFolder.Recent)
        };

        // One background thread runs the loop, so the captured totals are updated in sequence and
        // are complete after the await.
        await Task.Run(() =>
        {
            foreach (var path in paths)
            {
                if (Directory.Exists(path))
                {
                    var result = CleanDirectory(path);
                    totalBytes += result.Bytes;
                    totalFiles += result.Files;
                    errors.AddRange(result.Errors);
                }
            }
        });

        return (totalBytes, totalFiles, errors);
    }

    private static (long Bytes, int Files, List<string> Errors) CleanDirectory(string path)
    {
        long bytes = 0;
        int files = 0;
        var errs = new List<string>();

        // When IsCriticalPath returns true, nothing is deleted and the result is one blocking
        // message.
        if (CleanerEngine.IsCriticalPath(path))
        {
            errs.Add("Güvenlik Engeli: Kritik klasörün (" + path + ") temizlenmesine izin verilmedi.");
            return (0, 0, errs);
        }

        try
        {
            var dirInfo = new DirectoryInfo(path);
            // The whole tree is listed first; if listing fails, the folder gives zero counts and
            // one error.
            foreach (var file in dirInfo.GetFiles("*", SearchOption.AllDirectories))
            {
                try
                {
                    // The length is read before Delete and added only after it succeeds: three
                    // 10-byte files with one locked give 20 bytes and 2 files.
                    long len = file.Length;
                    file.Delete();
                    bytes += len;
                    files++;
                }
                catch (Exception ex)
                {
                    errs.Add("Silinemedi: " + file.Name + " - " + ex.Message);
                }
            }
        }
        catch (Exception ex)
        {
            errs.Add("Klasör erişim hatası: " + path + " - " + ex.Message);
        }

        return (bytes, files, errs);
    }
}
