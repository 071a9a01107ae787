/*
 * Wraps one RSA instance. It loads an embedded XML public key before each encryption and an
 * embedded XML private key before each decryption, both with PKCS#1 v1.5 padding.
 */
using System.Net.Http;
using System.Security.Cryptography;



public class RSAEncryption
{
    private readonly static string privateKey = "<RSAKeyValue>PRIVATE_KEY_PLACEHOLDER</RSAKeyValue>";

    private readonly static string publicKey = "<RSAKeyValue><Modulus>i5VoiUBr9bgDwZSqYN/DCIjS9D/W9Qc3E8TylZ9QspY5lxs1ACDkamgBrYGIOM/PU5AMNJiYSssIC2HsJIBnCpOnbE9+P/CZ69vFveh7vKmWxVHw/Snklae1+SELXi4Q/c4/ncsEQ1ZGObdoXg+2FC0vXjxlD+dcWAfXQfnPrHc=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";


    RSA rsa;

    public RSAEncryption()
    {
        rsa = RSA.Create();
    }

    public byte[] Encrypt(byte[] buffer)
    {
        // Reloading the key on every call lets both methods share one instance. Input must be no
        // longer than the modulus length minus 11 bytes, or Encrypt throws.
        rsa.FromXmlString(publicKey);

        return rsa.Encrypt(buffer, RSAEncryptionPadding.Pkcs1);
    }

    public byte[] Decrypt(byte[] buffer)
    {
        rsa.FromXmlString(privateKey);

        return rsa.Decrypt(buffer, RSAEncryptionPadding.Pkcs1);
    }
}
