/*
 * Encrypts and decrypts strings with AES under one fixed key text, sized to 32 bytes by Format;
 * each call makes a new random IV and puts it before the cipher text, and DefaultDecrypt splits
 * the first 16 bytes back off as that IV.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using IXBENO.Mobile.Helpers;

namespace IXBENO.Mobile.Droid.Helpers
{
	/// <summary>
	/// AES with the app's own key; the random IV leads the cipher text, and the whole is Base64.
	/// </summary>
	public class EncryptionProvider : IEncryptionProvider
	{
		private const string DefaultKey = "IXBENO.Mobile default key v1 #2016";

		public byte[] Format(string text)
		{
			return Format(Encoding.UTF8.GetBytes(text), 32);
		}

		/// <summary>
		/// Returns exactly length bytes, filled from the front of buffer: longer input is cut off
		/// and shorter input is padded with zeros.
		/// </summary>
		public byte[] Format(byte[] buffer, int length)
		{
			var output = new byte[length];
			Array.Copy(buffer, output, Math.Min(length, buffer.Length));
			return output;
		}

		public string DefaultEncrypt(string text)
		{
			using (var aes = Aes.Create())
			{
				aes.Key = Format(DefaultKey);
				aes.GenerateIV();
				using (var encryptor = aes.CreateEncryptor())
				{
					var plain = Encoding.UTF8.GetBytes(text);
					// Aes.Create uses CBC with PKCS7 padding by default, so 5 bytes of text become
					// one 16-byte block, which makes 32 bytes with the IV and 44 Base64
					// characters.
					var cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
					return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
				}
			}
		}

		public string DefaultDecrypt(string encrypted)
		{
			var all = Convert.FromBase64String(encrypted);
			using (var aes = Aes.Create())
			{
				aes.Key = Format(DefaultKey);
				aes.IV = Format(all, 16);
				using (var decryptor = aes.CreateDecryptor())
				{
					// Input of fewer than 16 bytes gives a negative count here, and the call
					// throws.
					var plain = decryptor.TransformFinalBlock(all, 16, all.Length - 16);
					return Encoding.UTF8.GetString(plain);
				}
			}
		}
	}
}
