using System;
using System.Security.Cryptography;
using System.Text;

namespace Servicios.Dominio
{
    public static class Helper
    {
        /// <summary>
        /// MD5 del texto en UTF-8, en 32 dígitos hexadecimales en mayúsculas.
        /// </summary>
        public static string CalculateMD5Hash(string texto)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(texto)));
        }
    }
}
