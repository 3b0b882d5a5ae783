// Stand-in for Java.IO.File as Mono.Android binds it (a path on the phone's storage).
namespace Java.IO
{
	public class File
	{
		private readonly string _path;

		public File(string pathname)
		{
			_path = pathname;
		}

		public File(File parent, string child)
		{
			_path = System.IO.Path.Combine(parent._path, child);
		}

		public virtual string Path
		{
			get { return _path; }
		}

		public virtual string AbsolutePath
		{
			get { return System.IO.Path.GetFullPath(_path); }
		}

		public virtual bool Delete()
		{
			if (System.IO.File.Exists(_path))
			{
				System.IO.File.Delete(_path);
				return true;
			}
			return false;
		}

		public override string ToString()
		{
			return _path;
		}
	}
}
