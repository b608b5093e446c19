using System.Security.Cryptography;

namespace FendaVia.Em2s.Licensing.StandardLicensing;

/// <summary>
/// Options of <see cref="StandardLicensingLicenseProvider"/>.
/// </summary>
public class StandardLicensingProviderOptions
{
    /// <summary>
    /// The encoding of the signature in a licence key. Defaults to DER, what `openssl dgst -sign` writes.
    /// </summary>
    public DSASignatureFormat SignatureFormat { get; set; } = DSASignatureFormat.Rfc3279DerSequence;
}
