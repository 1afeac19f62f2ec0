/*
 * Encrypts and decrypts strings with AES-128 via RijndaelManaged in CBC mode with PKCS7 padding,
 * and carries the ciphertext as URL-safe Base64 text. Both methods derive one 16-byte array from
 * the key string in the same way and assign it to the cipher, so text only decrypts with a key
 * string that yields the same bytes. Any exception raised inside either method is replaced by a
 * StringCipherException.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace Tobii.EyeX.Interaction.Tray.Vouchers
{
    public static class StringCipherProvider
    { 
        /// <summary>
        /// 128 bits is used for both key size and block size, which matches the 16-byte array built
        /// from the key.
        /// </summary>
        private const int Keysize = 128;
        private static readonly char[] padding = { '=' };
        
        public static string Encrypt(string textToEncrypt, string key)
        {
            try
            {
                using (RijndaelManaged aes = new RijndaelManaged())
                {
                    aes.Mode = CipherMode.CBC;
                    aes.Padding = PaddingMode.PKCS7;
                    aes.KeySize = Keysize;
                    aes.BlockSize = Keysize;
                    // The key's UTF-8 bytes are copied into a zero-filled 16-byte array. Longer
                    // keys are cut at 16 bytes, so two keys that differ only after their sixteenth
                    // byte behave identically.
                    byte[] rawKey = Encoding.UTF8.GetBytes(key);
                    byte[] iv = new byte[16];
                    int length = rawKey.Length;
                    if (length > iv.Length)
                    {
                        length = iv.Length;
                    }
                    Array.Copy(rawKey, iv, length);
                    // The same array is assigned to Key and IV, so Decrypt must build it the same
                    // way for a round trip to work.
                    aes.Key = iv;
                    aes.IV = iv;
                    ICryptoTransform encrypt = aes.CreateEncryptor();
                    byte[] buffer = Encoding.UTF8.GetBytes(textToEncrypt);
                    // UrlTokenEncode swaps the Base64 characters '+' and '/' for '-' and '_' and
                    // replaces the '=' padding with a trailing digit, so the result can be placed
                    // in a URL.
                    return HttpServerUtility.UrlTokenEncode(encrypt.TransformFinalBlock(buffer, 0, buffer.Length));
                }
            }
            catch (Exception)
            {
                throw new StringCipherException("Decryption failed");
            }
        }

        public static string Decrypt(string textToDecrypt, string key)
        {
            try
            {
                using (RijndaelManaged aes = new RijndaelManaged())
                {
                    aes.Mode = CipherMode.CBC;
                    aes.Padding = PaddingMode.PKCS7;
                    aes.KeySize = Keysize;
                    aes.BlockSize = Keysize;
                    // UrlTokenDecode reverses Encrypt's encoding and yields the raw ciphertext
                    // bytes.
                    byte[] input = HttpServerUtility.UrlTokenDecode(textToDecrypt);
                    byte[] rawKey = Encoding.UTF8.GetBytes(key);
                    byte[] iv = new byte[16];
                    int length = rawKey.Length;
                    if (length > iv.Length)
                    {
                        length = iv.Length;
                    }
                    // The key bytes are derived exactly as in Encrypt, so both methods arrive at
                    // the same 16-byte key.
                    Array.Copy(rawKey, iv, length);
                    aes.Key = iv;
                    aes.IV = iv;
                    ICryptoTransform decrypt = aes.CreateDecryptor();
                    // With a wrong key or altered ciphertext, the PKCS7 padding check usually
                    // fails here. The resulting exception is caught and rethrown as
                    // StringCipherException.
                    byte[] decrypted = decrypt.TransformFinalBlock(input, 0, input.Length);
                    // The decrypted bytes are read as UTF-8, matching the encoding Encrypt used
                    // for the plaintext.
                    return Encoding.UTF8.GetString(decrypted);
                }
            }
            catch (Exception)
            {
                throw new StringCipherException("Decryption failed");
            }
        }        
    }
}
