// Stand-in for the Melrerex licence API, a licence server that can't be had here. It always refuses a
// licence: device registration is accepted, verification answers that no licence is active, and creating
// a licence is forbidden. It listens on http://localhost:5088/ unless given another address.
namespace Melrerex.LicenseServer;

public static class LicenseServer
{
    public const string Refusal = "Bu cihaz icin aktif lisans bulunamadi.";

    public static WebApplication Create(string url)
    {
        var app = WebApplication.CreateSlimBuilder().Build();
        app.Urls.Add(url);
        app.MapPost("/api/devices/register", () => Results.Ok());
        app.MapPost("/api/licenses/verify", () => Results.Ok(new { licenseActive = false, status = Refusal }));
        app.MapPost("/api/licenses", () => Results.StatusCode(StatusCodes.Status403Forbidden));
        return app;
    }

    public static void Main(string[] args) => Create(args.FirstOrDefault() ?? "http://localhost:5088/").Run();
}
