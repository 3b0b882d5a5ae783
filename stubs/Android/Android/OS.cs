// Stand-in for Mono.Android's Android.OS (Bundle, IParcelable), Android.Net.Uri and Android.Provider.MediaStore.
using System.Collections.Generic;

namespace Android.OS
{
	public interface IParcelable
	{
	}

	public sealed class Bundle
	{
		private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

		public string GetString(string key)
		{
			object value;
			return _values.TryGetValue(key, out value) ? value as string : null;
		}

		public void PutString(string key, string value)
		{
			_values[key] = value;
		}

		public IParcelable GetParcelable(string key)
		{
			object value;
			return _values.TryGetValue(key, out value) ? value as IParcelable : null;
		}

		public void PutParcelable(string key, IParcelable value)
		{
			_values[key] = value;
		}
	}
}

namespace Android.Net
{
	public abstract class Uri : Android.OS.IParcelable
	{
		public abstract string Path { get; }

		/// <summary>
		/// Only file URIs can be made here, unlike Android's Uri, which also parses strings and
		/// builds other schemes.
		/// </summary>
		public static Uri FromFile(Java.IO.File file)
		{
			return new FileUri(file.AbsolutePath);
		}

		private sealed class FileUri : Uri
		{
			private readonly string _path;

			public FileUri(string path)
			{
				_path = path;
			}

			public override string Path
			{
				get { return _path; }
			}

			public override string ToString()
			{
				return "file://" + _path;
			}
		}
	}
}

namespace Android.Provider
{
	public static class MediaStore
	{
		public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
		public const string ExtraOutput = "output";
	}
}
