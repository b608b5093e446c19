/*
 * Checks that the standard validator, built with the default validation key, rejects a key whose
 * document and signature are each well formed but do not belong together.
 */
using System.Text;
using FendaVia.Em2s.Licensing;
using FendaVia.Em2s.Licensing.StandardLicensing;
using FendaVia.Em2s.Runtime;
using Microsoft.Extensions.Options;
using Xunit;

namespace Em2s.Tests.License;

public class StandardLicensingLicenseProviderTests
{
    [Fact]
    public void WellFormedLicenceWithAWrongSignatureIsRejected()
    {
        var validator = new LicenseValidator(new StandardLicensingLicenseProvider(new LicenseCheckOptions().ValidationKey,
                                                                                  new FixedTimeService(DateTime.UtcNow),
                                                                                  Options.Create(new StandardLicensingProviderOptions())));
        // The document carries a far-off expiration, a site and a module, so only the signature is
        // in question.
        var document = """{"expiration":"2099-01-01T00:00:00Z","siteApplicationName":"Site","modules":["Hydraulics"]}""";
        // A well-formed DER signature (r = 1, s = 1) that no key produced for this document.
        byte[] signature = [0x30, 0x06, 0x02, 0x01, 0x01, 0x02, 0x01, 0x01];
        // The key is the Base64 of the JSON document, a dot, then the Base64 of the signature.
        var key = $"{Convert.ToBase64String(Encoding.UTF8.GetBytes(document))}.{Convert.ToBase64String(signature)}";

        // The rejection comes from Get, when the key is read, before any Validate call.
        Assert.Throws<InvalidLicenseKeyException>(() => validator.Get(new LicenseKey(key, "StandardLicensingLicenseProvider")));
    }
}
