/*
 * Holds a fixed RSA public key as a base64 modulus and exponent, and uses it to check signatures
 * and to encrypt data.
 */
namespace Esir.Core.Licencing
{
    using System.Security.Cryptography;

    internal class EsirLicencePublicKey
    {
        public static readonly string Modulus  = "vswal//LupzinNDkSFX7/Jh4fgD/DApM+2TqnYi1f0CjhI9scCDo7ffWCz7eUnrvSaAtnEpiTZBKfF5zGlrxrp2tOM6NxqcXc02AeMkLatOKG0A/tB2WY+Yqf1wSmBH2HVcbwGrZrIa56w4RAErlW4UHyXMw5SSBAHmDIVCVDhKox6p6Gs+bG6f+Rilm21LU9t+G8OTwo3HGujgYFjSB1lo7WJiL7+win1hoa2JS8HvxxQiCfwbK9h2QlWf5g2kP3nZHK5/fzATQ5lm+/xPpIPMwkd+uvMzsXY7VbyS9CJs8itOiL7MTgJTuiywy9vRiUdqVunNOrAQfbdlQaygH9Q==";
        public static readonly string Exponent = "AQAB";

        /// <summary>
        /// Decoded once when the type initialises and shared by both methods.
        /// </summary>
        public static readonly byte[] ModulusBytes = Convert.FromBase64String(Modulus);
        public static readonly byte[] ExponentBytes = Convert.FromBase64String(Exponent);

        /// <summary>
        /// Builds a fresh RSA instance per call. Returns true only if signature is a PKCS#1 v1.5
        /// signature over the SHA-256 hash of data under this key.
        /// </summary>
        public static bool Verify(byte[] data, byte[] signature)
        {
            var rsaParams = new RSAParameters
            {
                Modulus = ModulusBytes,
                Exponent = ExponentBytes,
            };

            using var rsa = RSA.Create(rsaParams);
            return rsa.VerifyData(data, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }

        /// <summary>
        /// With only the public key, data can be encrypted with PKCS#1 v1.5 padding, but only the
        /// matching private key can decrypt it. Input must fit in the key size minus the padding
        /// overhead.
        /// </summary>
        public static byte[] Encrypt(byte[] bytes)
        {
            var rsaParams = new RSAParameters
            {
                Modulus = ModulusBytes,
                Exponent = ExponentBytes,
            };

            using var rsa = RSA.Create(rsaParams);
            return rsa.Encrypt(bytes, RSAEncryptionPadding.Pkcs1);
        }
    }
}
