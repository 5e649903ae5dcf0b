using System;
using System.Security.Cryptography;
using System.Text;

namespace GALVOTIX.Authenticator.Components
{
    /// <summary>
    /// AES-256 (GCM) for the card file. The key is made from the password, or from the built-in
    /// passphrase when it is null, with a random salt; salt, nonce and tag are kept with the data
    /// as Base64. The tag makes a wrong key or damaged text throw instead of giving text back.
    /// </summary>
    public class Crypto
    {
        private const string DefaultPassphrase = "GALVOTIX.Authenticator.CardStore";
        private const int SaltSize = 16;
        private const int NonceSize = 12;
        private const int TagSize = 16;
        private const int Iterations = 10000;

        private readonly string password;

        public Crypto(string password)
        {
            this.password = password ?? DefaultPassphrase;
        }

        private byte[] MakeKey(ReadOnlySpan<byte> salt)
        {
            return Rfc2898DeriveBytes.Pbkdf2(password, salt, Iterations, HashAlgorithmName.SHA256, 32);
        }

        public string AESEncrypt256(string plainText)
        {
            byte[] plain = Encoding.UTF8.GetBytes(plainText);
            byte[] data = new byte[SaltSize + NonceSize + TagSize + plain.Length];
            var salt = data.AsSpan(0, SaltSize);
            var nonce = data.AsSpan(SaltSize, NonceSize);
            RandomNumberGenerator.Fill(salt);
            RandomNumberGenerator.Fill(nonce);
            using (var aes = new AesGcm(MakeKey(salt), TagSize))
            {
                aes.Encrypt(nonce, plain, data.AsSpan(SaltSize + NonceSize + TagSize), data.AsSpan(SaltSize + NonceSize, TagSize));
            }
            return Convert.ToBase64String(data);
        }

        /// <summary>
        /// Throws FormatException or CryptographicException on text it did not write with this key.
        /// </summary>
        public string AESDecrypt256(string cipherText)
        {
            byte[] data = Convert.FromBase64String(cipherText);
            if (data.Length < SaltSize + NonceSize + TagSize)
            {
                throw new CryptographicException("The data is too short.");
            }
            byte[] plain = new byte[data.Length - SaltSize - NonceSize - TagSize];
            using (var aes = new AesGcm(MakeKey(data.AsSpan(0, SaltSize)), TagSize))
            {
                aes.Decrypt(data.AsSpan(SaltSize, NonceSize), data.AsSpan(SaltSize + NonceSize + TagSize), data.AsSpan(SaltSize + NonceSize, TagSize), plain);
            }
            return Encoding.UTF8.GetString(plain);
        }
    }
}
