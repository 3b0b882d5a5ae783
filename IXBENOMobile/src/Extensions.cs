/*
 * Thin extension shortcuts over Newtonsoft JSON, the Base64 gzip helper and the platform
 * encryption provider, which must be set in Injection before DefaultEncrypt or DefaultDecrypt is
 * called; ToDateString gives the year, month and day as four, two and two digits.
 */
using System;
using IXBENO.Mobile.Helpers;
using Newtonsoft.Json;

namespace IXBENO.Mobile
{
	public static class Extensions
	{
		public static string ToJson(this object o)
		{
			return JsonConvert.SerializeObject(o);
		}

		public static T FromJson<T>(this string json)
		{
			return JsonConvert.DeserializeObject<T>(json);
		}

		public static string Compress(this string s)
		{
			return CompressionHelper.Compress(s);
		}

		public static string Decompress(this string s)
		{
			return CompressionHelper.Decompress(s);
		}

		public static string DefaultEncrypt(this string s)
		{
			return Injection.Encryption.DefaultEncrypt(s);
		}

		public static string DefaultDecrypt(this string s)
		{
			return Injection.Encryption.DefaultDecrypt(s);
		}

		public static string ToDateString(this DateTime d)
		{
			return d.ToString("yyyy-MM-dd");
		}
	}
}
