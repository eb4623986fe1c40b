/*
 * Takes a rights issuer URL and a content path or URL, asks the issuer and then the licence server
 * it names, prints the content's stored constraints as JSON after pruning ineffective rights, and
 * prints the content's first bytes, all while an AutoQuit holds a service reference.
 */
using System;
using GarteRia.Drm.Pub;
using GarteRia.Toolbox.Serialization.Json.DataContractExtensions;

// Runs the library's jobs: licence acquisition, the rights store and content transport.
if (args.Length < 2)
{
    Console.Error.WriteLine("usage: Example <rightsIssuerUrl> <contentPathOrUrl>");
    return 1;
}
var rightsIssuer = args[0];
var content = args[1];

using (new WsdResistantService.AutoQuit())
{
    var session = new WsdRightsAcquiringSession();
    var first = session.RequestFirst(rightsIssuer);
    Console.WriteLine($"rights issuer: {first.HttpStatusCode} {first.HttpLocation}");
    // RequestFirst sets LicenseUrl from the issuer's redirect, and RequestNext throws
    // ArgumentException for any URL that isn't a licence URL, so this order is needed.
    var next = session.RequestNext(session.LicenseUrl);
    Console.WriteLine($"licence server: {next.HttpStatusCode} ok={next.IsHttpStatusCodeOk}");

    var store = WsdTerminalStorage.GetRightsStore();
    store.RemoveIneffectiveRights(content);
    var constraints = store.GetConstraintsOrNull(content, false);
    Console.WriteLine(constraints == null ? "no rights" : JsonSerializerEx.ToJson(constraints));

    using (var transport = WsdTransportSession.Create(content))
    {
        var buffer = new byte[16];
        // ReadAt returns how many bytes it filled, so only that many are printed.
        var read = transport.ReadAt(0, buffer, 0, buffer.Length);
        Console.WriteLine("first bytes: " + BitConverter.ToString(buffer, 0, read));
        Console.WriteLine("record 0 length: " + transport.GetData(0, buffer, buffer.Length, buffer.Length));
    }
}
return 0;
