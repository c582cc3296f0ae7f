using System;
using System.Security.Cryptography;
using System.Text;

namespace ELearning.Seguridad
{
    /// <summary>
    /// Cifrado AES (CBC, PKCS7) con la llave y el vector que entrega el Firewall; el texto cifrado viaja en Base64.
    /// </summary>
    public class AesManager
    {
        private readonly byte[] iv;
        private readonly byte[] key;

        public AesManager(string iv, string key)
        {
            this.iv = Encoding.UTF8.GetBytes(iv);
            this.key = Encoding.UTF8.GetBytes(key);
        }

        public string EncryptString(string texto)
        {
            using var aes = Aes.Create();
            aes.Key = key;
            return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(texto), iv, PaddingMode.PKCS7));
        }

        public string Decrypt(string texto)
        {
            using var aes = Aes.Create();
            aes.Key = key;
            return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(texto), iv, PaddingMode.PKCS7));
        }
    }
}
