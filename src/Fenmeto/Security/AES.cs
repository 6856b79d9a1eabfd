/*
 * Symmetric encryption helpers for byte arrays: a random 32-byte key, plus Encrypt and Decrypt
 * that each build a Rijndael instance with the given key, ECB mode and PKCS7 padding and transform
 * the whole buffer in one call.
 */
using UnityEngine;
using System.Security.Cryptography;

namespace Fenmeto.Security
{
	public static class AES
	{
		public static byte[] CreateRandomKey() {
			var key = new byte[32];
			new RNGCryptoServiceProvider().GetBytes(key);
			return key;
		}

		public static byte[] Encrypt(byte[] source_bytes, byte[] key_32bytes)
		{
			RijndaelManaged aes = new RijndaelManaged();
			aes.Key = key_32bytes;
			aes.Mode = CipherMode.ECB;
			aes.Padding = PaddingMode.PKCS7;
			var encryptor = aes.CreateEncryptor();
			var encrypted = encryptor.TransformFinalBlock(source_bytes, 0, source_bytes.Length);
			return encrypted;
		}

		public static byte[] Decrypt(byte[] encrypted_bytes, byte[] key_32bytes)
		{
			RijndaelManaged aes = new RijndaelManaged();
			aes.Key = key_32bytes;
			aes.Mode = CipherMode.ECB;
			aes.Padding = PaddingMode.PKCS7;
			var dec = aes.CreateDecryptor();
			// Needs the same key used by Encrypt; PKCS7 padding is removed, so the result has the
			// original length.
			var decrypted = dec.TransformFinalBlock(encrypted_bytes, 0, encrypted_bytes.Length);
			return decrypted;
		}
	}
}
