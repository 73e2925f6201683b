// Stand-in for the maker's library Melrerex.Shared, which can't be had here: the request and response
// records that ZenbeToApiClient sends to the Melrerex licence API as JSON and reads back.
namespace Melrerex.Shared;

public sealed record DeviceRegistrationRequest(
    string DeviceId,
    string ProductName,
    string AppVersion,
    string MachineName,
    string OperatingSystem,
    string DeviceIdScheme);

public sealed record CreateLicenseRequest(
    string CustomerKey,
    string FullName,
    string Email,
    string Phone,
    string DeviceId,
    int MaxDevices,
    int DurationDays,
    string Plan);

public sealed record LicenseVerificationResponse(bool LicenseActive, string Status);
