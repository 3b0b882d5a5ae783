using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace IXBENO.Mobile.Helpers
{
	/// <summary>
	/// GZip of the UTF-8 text, carried as Base64 so it can be stored and sent as a string.
	/// </summary>
	public static class CompressionHelper
	{
		public static string Compress(string text)
		{
			var bytes = Encoding.UTF8.GetBytes(text);
			using (var output = new MemoryStream())
			{
				using (var gzip = new GZipStream(output, CompressionMode.Compress))
				{
					gzip.Write(bytes, 0, bytes.Length);
				}
				return Convert.ToBase64String(output.ToArray());
			}
		}

		public static string Decompress(string compressed)
		{
			using (var input = new GZipStream(new MemoryStream(Convert.FromBase64String(compressed)), CompressionMode.Decompress))
			using (var reader = new StreamReader(input, Encoding.UTF8))
			{
				return reader.ReadToEnd();
			}
		}
	}
}
