/*
 * Encrypts and decrypts strings with Rijndael in CBC mode, using Base64 text for the ciphertext.
 * The 32-byte key is derived once, in a static field, from a fixed passphrase and salt with
 * Rfc2898DeriveBytes. A fixed ASCII string supplies the initialization vector, so the same
 * plaintext always yields the same ciphertext. Desencriptar reverses Encriptar because both use
 * the same key, vector and mode.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace CysaRia
{
    public static class Encriptacion
    {
        public static int Test()
        {
            return 1;
        }

        private static readonly string ClavePrivada = "CLAVE_PRIVADA_PLACEHOLDER";
        private static readonly string Salt = "SALT_PLACEHOLDER";
        private static readonly string VectorInicializacion = "@1B2c3D4e5F6g7H8";

        /// <summary>
        /// Static field initializers run in declaration order, so the passphrase and salt strings
        /// above are set before this derivation uses them.
        /// </summary>
        static byte[] bytesClavePrivada = new Rfc2898DeriveBytes(ClavePrivada, UTF8Encoding.ASCII.GetBytes(Salt)).GetBytes(32);
        /// <summary>
        /// Rijndael's default 128-bit block needs a 16-byte vector, so this string must stay
        /// exactly 16 ASCII characters.
        /// </summary>
        static byte[] bytesVectorInicializacion = ASCIIEncoding.ASCII.GetBytes(VectorInicializacion);


        /// <summary>
        /// Metodo de encriptacion
        /// </summary>
        /// <param name="plainText">Recibe string que se quiere encriptar en formato string</param>
        /// <returns>Devuelve string encriptado</returns>
        public static string Encriptar(string plainText)
        {
            byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            // Zero padding fills the last block up to 16 bytes, so a 5-byte plaintext becomes 16
            // cipher bytes, or 24 Base64 characters.
            RijndaelManaged objAlgoritmoRijndael = new RijndaelManaged() { Mode = CipherMode.CBC, Padding = PaddingMode.Zeros };
            ICryptoTransform objTransformacion = objAlgoritmoRijndael.CreateEncryptor(bytesClavePrivada, bytesVectorInicializacion);
            using (MemoryStream objMemoria = new MemoryStream())
            {
                using (CryptoStream objFlujoCriptografico = new CryptoStream(objMemoria, objTransformacion, CryptoStreamMode.Write))
                {
                    //Escribir datos en el flujo de cifrado.
                    objFlujoCriptografico.Write(plainTextBytes, 0, plainTextBytes.Length);
                    objFlujoCriptografico.FlushFinalBlock();
                    byte[] cipherTextBytes = objMemoria.ToArray();
                    objFlujoCriptografico.Close();
                    objMemoria.Close();
                    return Convert.ToBase64String(cipherTextBytes);
                }
            }
        }

        /// <summary>
        /// Metodo de desencriptacion
        /// </summary>
        /// <param name="encryptedText">Recibe string encriptado</param>
        /// <returns>Devuelve string desencriptado</returns>
        public static string Desencriptar(string encryptedText)
        {
            byte[] cipherTextBytes = Convert.FromBase64String(encryptedText);
            // No padding is removed here. The zero bytes added by Encriptar come back and are
            // trimmed after decoding, so a plaintext that itself ended in NUL characters loses
            // them.
            RijndaelManaged objAlgoritmoRijndael = new RijndaelManaged() { Mode = CipherMode.CBC, Padding = PaddingMode.None };
            ICryptoTransform objTransformacion = objAlgoritmoRijndael.CreateDecryptor(bytesClavePrivada, bytesVectorInicializacion);
            using (MemoryStream objMemoria = new MemoryStream(cipherTextBytes))
            {
                using (CryptoStream objFlujoCriptografico = new CryptoStream(objMemoria, objTransformacion, CryptoStreamMode.Read))
                {
                    byte[] plainTextBytes = new byte[cipherTextBytes.Length];
                    int decryptedByteCount = objFlujoCriptografico.Read(plainTextBytes, 0, plainTextBytes.Length);
                    objMemoria.Close();
                    objFlujoCriptografico.Close();
                    return Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount).TrimEnd("\0".ToCharArray());
                }
            }
        }
    }
}
