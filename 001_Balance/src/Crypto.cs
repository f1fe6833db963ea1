/*
 * Signs data with a DSA private key and checks those signatures with the matching public key, both
 * given as CSP blobs. The string from GenerateDsaSignature is what VerifyDsaSignature expects as
 * its signature argument.
 */
using System.Security.Cryptography;

public static class Crypto
{
    public static string GenerateDsaSignature(byte[] privateDsaCspBlob, byte[] inputData)
    {
        using (var provider = new DSACryptoServiceProvider())
        {
            provider.ImportCspBlob(privateDsaCspBlob);
            return provider.SignData(inputData).ToBase64String();
        }
    }

    public static bool VerifyDsaSignature(byte[] publicDsaCspBlob, byte[] inputData, string signature)
    {
        using (var provider = new DSACryptoServiceProvider())
        {
            provider.ImportCspBlob(publicDsaCspBlob);
            return provider.VerifyData(inputData, signature.ToBytesFromBase64());
        }
    }
}
