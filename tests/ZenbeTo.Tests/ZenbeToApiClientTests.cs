/*
 * Tests ZenbeToApiClient in three situations: against the licence server that refuses every
 * licence, against an address where nothing listens, and for key activation. ClientFor writes
 * melrerex-api.json beside the test binaries to set the client's base URL. WithLocalData moves the
 * local trial file into the temp folder.
 */
using System.Net;
using System.Net.Sockets;
using Melrerex.LicenseServer;
using MelrerexLicenseCore;

namespace ZenbeTo.Tests;

public class ZenbeToApiClientTests
{
    private const string Version = "1.0.0.0";

    // Points the client's setting, beside the tests, at this address.
    private static ZenbeToApiClient ClientFor(string baseUrl)
    {
        // With the $$ prefix, single braces are literal JSON and {{baseUrl}} is the interpolation.
        File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "melrerex-api.json"), $$"""{"BaseUrl": "{{baseUrl}}"}""");
        return new ZenbeToApiClient();
    }

    private static string AddressWhereNothingListens()
    {
        // Port 0 lets the OS pick a free port; stopping the listener at once leaves a port that
        // refuses connections.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return $"http://localhost:{port}";
    }

    private static TempEnvironment WithLocalData()
    {
        var env = new TempEnvironment();
        env.Set("XDG_DATA_HOME", env.Folder);
        return env;
    }

    [Fact]
    public async Task Against_the_licence_server_the_device_is_registered_and_every_licence_refused()
    {
        using var env = WithLocalData();
        // Port 0 lets the server take any free port, and the test reads the bound address back
        // from Urls.
        await using var server = LicenseServer.Create("http://127.0.0.1:0");
        await server.StartAsync();
        var client = ClientFor(server.Urls.Single());

        var verified = await client.RegisterAndVerifyAsync(Version);
        // The client is connected but the licence is inactive, and the server's refusal text comes
        // back prefixed with "API: ".
        Assert.Equal((true, false, "API: " + LicenseServer.Refusal), (verified.Connected, verified.LicenseActive, verified.Status));
        Assert.Equal(MelrerexLicense.GetDeviceId(), verified.DeviceId);

        var trial = await client.StartTrialAsync("Ada Yilmaz", "ada@example.com", "5551234567", Version);
        // The server forbids creating a licence, so the trial comes back unconnected and leaves no
        // usable local trial.
        Assert.Equal((false, false, "API deneme lisansi olusturulamadi."), (trial.Connected, trial.LicenseActive, trial.Status));
        Assert.False(MelrerexLicense.HasUsableLicense("ZenbeTo"));
    }

    [Fact]
    public async Task Offline_the_client_says_so_and_starts_only_a_valid_local_trial()
    {
        using var env = WithLocalData();
        var client = ClientFor(AddressWhereNothingListens());

        var verified = await client.RegisterAndVerifyAsync(Version);
        // An unreachable server yields offline local mode rather than an exception.
        Assert.Equal((false, "API: offline, lokal mod"), (verified.Connected, verified.Status));

        // A blank name is refused, and no usable trial results from it.
        var refused = await client.StartTrialAsync(" ", "ada@example.com", "5551234567", Version);
        Assert.Equal((false, "Kayit bilgileri gecersiz."), (refused.LicenseActive, refused.Status));
        Assert.False(MelrerexLicense.HasUsableLicense("ZenbeTo"));

        var trial = await client.StartTrialAsync("Ada Yilmaz", "ada@example.com", "5551234567", Version);
        // Offline, a valid name and email start the 15-day trial, stored under the redirected data
        // folder.
        Assert.Equal((true, "Lokal 15 gun deneme basladi."), (trial.LicenseActive, trial.Status));
        Assert.True(MelrerexLicense.HasUsableLicense("ZenbeTo"));
    }

    [Fact]
    public async Task ActivateKeyAsync_refuses_a_key()
    {
        // Any key is refused, and the result is reported as not connected with no active licence.
        var result = await new ZenbeToApiClient().ActivateKeyAsync("ZNB-1234-5678-9ABC", Version);

        Assert.Equal((false, false, "Lisans anahtari gecersiz."), (result.Connected, result.LicenseActive, result.Status));
    }
}
