/*
 * Encrypts or decrypts a file in place with AES, using a key derived from a password by PBKDF2.
 * Both directions stream into a .tmp file beside the original, which is moved over the original
 * only when the whole transform has finished.
 */
using System.IO;
using System.Security.Cryptography;

namespace music_player.Common
{
    /// <summary>
    /// 文件AES加密解密(原地替换), 文件头为盐和IV
    /// </summary>
    public static class FileEncrypt
    {
        private const int SaltSize = 16;
        private const int Iterations = 10000;

        public static bool EncryptFile(string path, string password, Action<int, int>? progress)
        {
            return Transform(path, password, true, progress);
        }

        public static bool DecryptFile(string path, string password, Action<int, int>? progress)
        {
            return Transform(path, password, false, progress);
        }

        private static bool Transform(string path, string password, bool encrypt, Action<int, int>? progress)
        {
            var tempPath = path + ".tmp";
            try
            {
                using (var input = File.OpenRead(path))
                using (var output = File.Create(tempPath))
                using (var aes = Aes.Create())
                {
                    var salt = new byte[SaltSize];
                    var iv = new byte[aes.BlockSize / 8];
                    // Encrypted layout: a 16-byte random salt, then the IV (16 bytes for AES's
                    // 128-bit block), then the ciphertext. Decryption reads both fields back first
                    // and throws EndOfStreamException on a shorter file.
                    if (encrypt)
                    {
                        RandomNumberGenerator.Fill(salt);
                        RandomNumberGenerator.Fill(iv);
                        output.Write(salt);
                        output.Write(iv);
                    }
                    else
                    {
                        input.ReadExactly(salt);
                        input.ReadExactly(iv);
                    }

                    // PBKDF2 with SHA-256 and 10000 iterations yields a 32-byte key, so AES-256.
                    aes.Key = Rfc2898DeriveBytes.Pbkdf2(password, salt, Iterations, HashAlgorithmName.SHA256, 32);
                    aes.IV = iv;
                    var transform = encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor();
                    // Declared last, so disposed first: disposing it writes the final padded
                    // block, and on decryption a wrong password usually fails there with
                    // CryptographicException.
                    using var cryptoStream = new CryptoStream(output, transform, CryptoStreamMode.Write);

                    var total = (int)input.Length;
                    var buffer = new byte[81920];
                    int read;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        cryptoStream.Write(buffer, 0, read);
                        // Reports the total bytes and the bytes read so far after each 80 KB
                        // chunk.
                        progress?.Invoke(total, (int)input.Position);
                    }
                }

                // Overwrites the original only after all streams are closed.
                File.Move(tempPath, path, true);
                return true;
            }
            catch (Exception ex) when (ex is CryptographicException || ex is EndOfStreamException)
            {
                // Only these two failures yield false; the temp file is removed and the original
                // is left as it was.
                File.Delete(tempPath);
                return false;
            }
        }
    }
}
