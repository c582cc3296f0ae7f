/*
 * Converts payloads to and from strings under a scheme chosen by an enum: plain JSON, AES through
 * AesManager, RSA-OAEP JWE with A256CBC-HS512 content encryption, and, on the decode side only,
 * HS256-signed tokens. Encode and Decode dispatch on the enum. While the static Servidor is Azure,
 * the JWE paths use the certificate bytes loaded once in the constructor instead of reopening the
 * file. All key material is fixed at construction, so each instance uses the same IV, keys,
 * password and HMAC secret.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using ELearning.Seguridad;
using Jose;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Dynamic;
using System.IdentityModel.Tokens.Jwt;
using Servicios.Entidad;

namespace Security
{
	public class Firewall
	{
		private readonly byte[] Secret;
		private readonly string PWD;
		private readonly JwsAlgorithm Algorithm;
		private readonly string CERT;
		public readonly string Key;
        public readonly string KeyManager;
		private readonly string IV;
        private static ServidorEnum Servidor = ServidorEnum.Azure;
        public byte[] Bytes;
	

		/// <summary>
		/// Key material is set here and never changes afterwards.
		/// </summary>
		public Firewall()
		{
			const string ivSeed = "<AES_IV_16CHARS>";
			const string aes = "<AES_KEY_16CHAR>";
			const string aesm = "<AES_KEYMGR_16C>";

            PWD = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(""));
            var secret = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(""));
            this.Secret = System.Text.Encoding.ASCII.GetBytes(secret);
            this.Algorithm = JwsAlgorithm.HS256;
            this.CERT = "RCA.p12";
            this.IV = ivSeed;
            this.Key = aes;
            this.KeyManager = aesm;
            // The path is relative to the process's current directory, so a missing file makes
            // construction throw.
            this.Bytes = File.ReadAllBytes(CERT);
        }

		/// <summary>
		/// The enum has a JWA value that this switch doesn't handle, so JWA and any unlisted value
		/// fall through to plain JSON serialization.
		/// </summary>
		public string Encode(dynamic payload, EncriptacionMetodoEnum encriptacion)
		{
            switch (encriptacion)
            {
                case EncriptacionMetodoEnum.JWT:
                    return EncodeJWT(payload);
                case EncriptacionMetodoEnum.JWE:
                    if(Servidor == ServidorEnum.Azure)
                        return EncodeJWEAzure(payload);
                    return EncodeJWE(payload);
                case EncriptacionMetodoEnum.TextoPlano:
                    return EncodeJSON(payload);
            }

            return EncodeJSON(payload);            
        }

        /// <summary>
        /// A string produced by Encode reads back only with the same enum value, because each
        /// branch reverses one specific encoding.
        /// </summary>
        public T Decode<T>(string token, EncriptacionMetodoEnum encriptacion)
        {
            switch (encriptacion)
            {
                case EncriptacionMetodoEnum.JWT:
                    return DecodeJWT<T>(token);
                case EncriptacionMetodoEnum.JWE:
                    if (Servidor == ServidorEnum.Azure)
                        return DecodeJWEAzure<T>(token);
                    return DecodeJWE<T>(token);
                case EncriptacionMetodoEnum.JWA:
                    return DecodeJWA<T>(token);
                default:
                    // Covers TextoPlano and any unlisted value, treating the token as raw JSON.
                    return JsonConvert.DeserializeObject<T>(token);
            }
        }

		/// <summary>
		/// Serializes to JSON, then encrypts the text with the instance IV and Key; DecodeJWT
		/// reverses this with the same pair.
		/// </summary>
		public string EncodeJWT(dynamic payload)
		{
			var aes = new AesManager(this.IV, this.Key);
			return aes.EncryptString(JsonConvert.SerializeObject(payload));
		}

		/// <summary>
		/// The payload is encrypted to the certificate's public key, so only a holder of the
		/// matching private key, as in DecodeJWE, can read it.
		/// </summary>
		public string EncodeJWE(dynamic payload)
		{			
		    using var certificado = new X509Certificate2(CERT, PWD);
		    var key = certificado.PublicKey.Key;			
            return JWT.Encode(payload, key, JweAlgorithm.RSA_OAEP, JweEncryption.A256CBC_HS512);
		}

        public string EncodeJWEAzure(dynamic payload)
        {
           
            using var certificado = new X509Certificate2(Bytes, PWD, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.MachineKeySet);
            var key = certificado.PublicKey.Key;
            return JWT.Encode(payload, key, JweAlgorithm.RSA_OAEP, JweEncryption.A256CBC_HS512);
        }

        public string EncodeJSON(dynamic payload)
        {
            return JsonConvert.SerializeObject(payload);
        }

        public T DecodeJWT<T>(string token)
        {
            var aes = new AesManager(this.IV, this.Key);
            return JsonConvert.DeserializeObject<T>(aes.Decrypt(token));
        }

        public T DecodeJWE<T>(string token)
        {
            using var certificado = new X509Certificate2(CERT, this.PWD, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.MachineKeySet);
            // The private key is needed here, so a wrong PWD or a certificate without one makes
            // this fail.
            var key = certificado.PrivateKey;
            return JsonConvert.DeserializeObject<T>(JWT.Decode(token, key, JweAlgorithm.RSA_OAEP, JweEncryption.A256CBC_HS512, null));
        }

        public T DecodeJWEAzure<T>(string token)
        {            
            using var certificado = new X509Certificate2(Bytes, this.PWD, X509KeyStorageFlags.MachineKeySet);
            // The key is disposed with the certificate at the end of the method, after JWT.Decode
            // has finished using it.
            using var key = certificado.GetRSAPrivateKey();
            return JsonConvert.DeserializeObject<T>(JWT.Decode(token, key, JweAlgorithm.RSA_OAEP, JweEncryption.A256CBC_HS512, null));
        }

        public T DecodeJWA<T>(string token)
        {
            // Verifies the HS256 signature with Secret and throws on mismatch, returning the
            // payload JSON only for valid tokens.
            var tokenValid = JWT.Decode(token, this.Secret, this.Algorithm);
            return JsonConvert.DeserializeObject<T>(tokenValid);
        }
    }
}
