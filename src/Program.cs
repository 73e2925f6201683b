/*
 * Command-line entry point that picks an action from the first argument and hands it to
 * DriverManager, StartupManager, SystemCleaner or ZenbeToApiClient. It then turns the outcome into
 * an exit code: 0 for success, 1 for a reported failure, and 2 for an unknown command or too few
 * arguments, after which the Turkish usage text goes to standard error. Report turns a success
 * flag into one of two messages. Print writes the four fields of a licence API result and returns
 * 0.
 */
namespace ZenbeTo;

public static class Program
{
    private const string Usage = """
        Kullanım: ZenbeTo <komut>
          drivers                              sürücüleri tara
          backup-drivers <klasör>              sürücüleri klasöre yedekle
          restore-point                        sistem geri yükleme noktası oluştur
          startup                              başlangıç uygulamalarını listele
          startup-remove <ad>                  başlangıç uygulamasını kaldır
          run-at-startup on|off                ZenbeTo'yu başlangıçta çalıştır
          clean                                sistem çöplerini temizle
          verify                               cihazı kaydet, lisansı doğrula
          trial <ad soyad> <e-posta> <telefon> 15 günlük denemeyi başlat
          activate <anahtar>                   lisans anahtarını etkinleştir
        """;

    public static async Task<int> Main(string[] args)
    {
        var appVersion = typeof(Program).Assembly.GetName().Version?.ToString() ?? "1.0.0.0";
        // With no arguments FirstOrDefault gives null, which matches no case and falls through to
        // the usage text.
        switch (args.FirstOrDefault())
        {
            case "drivers":
                // Only InvalidOperationException from the scan becomes exit code 1; any other
                // exception propagates out of Main.
                try
                {
                    foreach (var driver in await DriverManager.ScanDriversAsync())
                        Console.WriteLine($"{driver.Id}. [{driver.DriverStatus}] {driver.DeviceCategory} | {driver.DeviceName} | {driver.Manufacturer} | " +
                                          $"{driver.CurrentVersion} -> {driver.LatestVersion} | {driver.OfficialUrl} | {driver.DownloadUrl}");
                    return 0;
                }
                catch (InvalidOperationException ex)
                {
                    Console.Error.WriteLine(ex.Message);
                    return 1;
                }

            // The when guards require the command's arguments; with too few, the case is skipped
            // and the default branch prints usage and returns 2.
            case "backup-drivers" when args.Length > 1:
                return Report(await DriverManager.BackupDriversAsync(args[1]), "Sürücüler yedeklendi: " + args[1], "Sürücüler yedeklenemedi.");

            case "restore-point":
                // The same message is printed on success and failure, so only the exit code tells
                // the two apart.
                var (success, message) = await DriverManager.CreateSystemRestorePointAsync();
                return Report(success, message, message);

            case "startup":
                foreach (var item in StartupManager.GetStartupItems())
                    Console.WriteLine($"{item.Id}. {item.AppName} | {item.ExePath} | Etki: {item.Impact} | {item.Status}");
                return 0;

            case "startup-remove" when args.Length > 1:
                return Report(StartupManager.RemoveStartupItem(args[1]), "Başlangıçtan kaldırıldı: " + args[1], "Başlangıç kaydı kaldırılamadı.");

            // Any second word other than on or off falls to usage; "on" enables running at startup
            // and "off" disables it.
            case "run-at-startup" when args.Length > 1 && args[1] is "on" or "off":
                return Report(StartupManager.SetRunAtStartup(args[1] == "on"), "Başlangıçta çalıştırma: " + args[1], "Başlangıç ayarı değiştirilemedi.");

            case "clean":
                var (totalBytes, totalFiles, errors) = await SystemCleaner.CleanSystemJunkAsync();
                Console.WriteLine($"{totalFiles} dosya silindi, {totalBytes} bayt boşaltıldı.");
                // Errors are listed one per line after the totals, yet the command still exits 0
                // when errors are present.
                errors.ForEach(Console.WriteLine);
                return 0;

            case "verify":
                // Each licence command builds a new client, and Print returns 0 whatever the API
                // answered, so a refused licence still exits 0.
                return Print(await new ZenbeToApiClient().RegisterAndVerifyAsync(appVersion));

            case "trial" when args.Length > 3:
                return Print(await new ZenbeToApiClient().StartTrialAsync(args[1], args[2], args[3], appVersion));

            case "activate" when args.Length > 1:
                return Print(await new ZenbeToApiClient().ActivateKeyAsync(args[1], appVersion));

            default:
                Console.Error.WriteLine(Usage);
                return 2;
        }
    }

    /// <summary>
    /// For example, Report(false, done, failed) prints failed and returns 1.
    /// </summary>
    private static int Report(bool success, string done, string failed)
    {
        Console.WriteLine(success ? done : failed);
        return success ? 0 : 1;
    }

    /// <summary>
    /// Nothing in the result is checked, so neither Connected nor LicenseActive affects the exit
    /// code.
    /// </summary>
    private static int Print(MelrerexApiPingResult result)
    {
        Console.WriteLine($"Connected: {result.Connected}");
        Console.WriteLine($"DeviceId: {result.DeviceId}");
        Console.WriteLine($"Status: {result.Status}");
        Console.WriteLine($"LicenseActive: {result.LicenseActive}");
        return 0;
    }
}
