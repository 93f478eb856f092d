using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CredentialForms
{
    class EncryptionUtils
    {

        /// <summary>
        /// Uses the cryptographic generator; size 0 gives an empty array.
        /// </summary>
        public static byte[] generateRandomBytes(int size)
        {
            byte[] rb = new byte[size];
            RandomNumberGenerator rng = RandomNumberGenerator.Create();
            rng.GetBytes(rb);
            return rb;
        }

        /// <summary>
        /// AES-CBC with PKCS7. Key must be 16, 24 or 32 bytes and IV 16. Output is rounded up to
        /// the next 16 bytes: 5 bytes give 16, 16 give 32.
        /// </summary>
        public static byte[] encrypt(byte[] key, byte[] iv, byte[] data)
        {
            Aes aesAlg = Aes.Create();
            aesAlg.Mode = CipherMode.CBC;
            aesAlg.Padding = PaddingMode.PKCS7;
            aesAlg.Key = key;
            aesAlg.IV = iv;

            ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

            MemoryStream msEncrypt = new MemoryStream();
            // Disposing the CryptoStream writes the final padded block, so ToArray must come after
            // this block.
            using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
            {
                csEncrypt.Write(data, 0, data.Length);
                csEncrypt.Flush();
            }
            msEncrypt.Close();
            return msEncrypt.ToArray();
        }

        public static byte[] decrypt(byte[] key, byte[] iv, byte[] data)
        {
            Aes aesAlg = Aes.Create();
            aesAlg.Mode = CipherMode.CBC;
            aesAlg.Padding = PaddingMode.PKCS7;
            aesAlg.Key = key;
            aesAlg.IV = iv;

            MemoryStream memoryStream = new MemoryStream(data);
            using (memoryStream)
            {
                // Decrypt the message
                using (CryptoStream cs = new CryptoStream(memoryStream, aesAlg.CreateDecryptor(), CryptoStreamMode.Read))
                {
                    // Ciphertext is never shorter than the plaintext, so this buffer fits. Bytes
                    // past the plaintext stay zero: 20 plaintext bytes in 32 ciphertext bytes
                    // return 32 bytes, 12 of them zero.
                    byte[] dataDecrypted = new byte[data.Length];
                    int read = 0, count;
                    // Read may return fewer bytes than asked, so loop until the stream ends.
                    while ((count = cs.Read(dataDecrypted, read, dataDecrypted.Length - read)) > 0)
                        read += count;
                    return dataDecrypted;
                }
            }
        }

        public static String encryptString(String plainText, byte[] key, byte[] iv)
        {
            byte[] strBytes = Encoding.UTF8.GetBytes(plainText);
            return Base64Encode(encrypt(key, iv, strBytes));
        }

        public static String decryptString(String cipherText, byte[] key, byte[] iv)
        {
            byte[] encryptedBytes = Base64Decode(cipherText);
            byte[] bytes = decrypt(key, iv, encryptedBytes);
            // Drops the zero tail left by decrypt; a plaintext that really ends in NUL characters
            // loses them too.
            int l = bytes.Length;
            while (l > 0 && bytes[l - 1] == 0) l--;
            return Encoding.UTF8.GetString(bytes, 0, l);
        }

        public static String Base64Encode(byte[] plainTextBytes)
        {
            return Convert.ToBase64String(plainTextBytes);
        }

        public static byte[] Base64Decode(string base64EncodedData)
        {
            return Convert.FromBase64String(base64EncodedData);
        }
    }
}
