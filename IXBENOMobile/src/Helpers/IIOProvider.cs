/*
 * File and folder operations plus the app data folder path. The caches use it to find the app data
 * folder, test whether a folder exists and create it.
 */
using IXBENO.Mobile.Service.Models;

namespace IXBENO.Mobile.Helpers
{
	public interface IIOProvider
	{
		string AppDataFolder { get; }
		bool DirectoryExists(string path);
		void CreateDirectory(string path);
		string[] GetFiles(string path, string searchPattern);
		bool FileExists(string path);
		void DeleteFile(string path);
		FileInfo GetFileInfo(string path);
		void WriteAllText(string path, string content);
		string ReadAllText(string path);
		byte[] ReadAllBytes(string path);
	}
}
