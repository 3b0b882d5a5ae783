/*
 * Maps the shared code's file calls directly onto System.IO, with app data kept in the app's
 * private files folder; errors for bad or missing paths reach the caller unchanged.
 */
using System.IO;
using Android.App;
using IXBENO.Mobile.Helpers;

namespace IXBENO.Mobile.Droid.Helpers
{
	/// <summary>
	/// File access for the shared code; the app's data lives in its private files folder.
	/// </summary>
	public class IOProvider : IIOProvider
	{
		public string AppDataFolder
		{
			// This is read again on each access rather than stored.
			get { return Application.Context.FilesDir.AbsolutePath; }
		}

		public bool DirectoryExists(string path)
		{
			return Directory.Exists(path);
		}

		public void CreateDirectory(string path)
		{
			Directory.CreateDirectory(path);
		}

		public string[] GetFiles(string path, string searchPattern)
		{
			return Directory.GetFiles(path, searchPattern);
		}

		public bool FileExists(string path)
		{
			return File.Exists(path);
		}

		public void DeleteFile(string path)
		{
			// File.Delete ignores a file that does not exist but throws when its directory is
			// missing.
			File.Delete(path);
		}

		public IXBENO.Mobile.Service.Models.FileInfo GetFileInfo(string path)
		{
			var info = new System.IO.FileInfo(path);
			// Reading Length throws FileNotFoundException when the file does not exist, so the
			// path must name an existing file.
			return new IXBENO.Mobile.Service.Models.FileInfo
			{
				Name = info.Name,
				DirectoryName = info.DirectoryName,
				FullName = info.FullName,
				Extension = info.Extension,
				Length = info.Length
			};
		}

		public void WriteAllText(string path, string content)
		{
			File.WriteAllText(path, content);
		}

		public string ReadAllText(string path)
		{
			return File.ReadAllText(path);
		}

		public byte[] ReadAllBytes(string path)
		{
			return File.ReadAllBytes(path);
		}
	}
}
