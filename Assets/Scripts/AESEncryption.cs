using System.Security.Cryptography;
using System.Text;

/// <summary>
/// One request's session cipher: a fresh random AES-256 key and IV per instance (CBC, PKCS7, UTF-8
/// text). The key goes to the server wrapped with RSA, and the reply is decrypted with the same
/// instance.
/// </summary>
public class AESEncryption
{
    private readonly Aes aes;

    public AESEncryption()
    {
        aes = Aes.Create();
        aes.KeySize = 256;
        aes.Mode = CipherMode.CBC;
        aes.Padding = PaddingMode.PKCS7;
        aes.GenerateKey();
        aes.GenerateIV();
    }

    public byte[] GetSessionKey()
    {
        return aes.Key;
    }

    public byte[] GetIV()
    {
        return aes.IV;
    }

    public byte[] Encrypt(string json)
    {
        byte[] plain = Encoding.UTF8.GetBytes(json);
        using (ICryptoTransform encryptor = aes.CreateEncryptor())
        {
            return encryptor.TransformFinalBlock(plain, 0, plain.Length);
        }
    }

    public string Decrypt(byte[] cipher)
    {
        using (ICryptoTransform decryptor = aes.CreateDecryptor())
        {
            return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
        }
    }
}
