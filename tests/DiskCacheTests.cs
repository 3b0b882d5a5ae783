using System.Collections.Generic;
using System.IO;
using IXBENO.Mobile;
using IXBENO.Mobile.Caching;
using Xunit;

namespace IXBENO.Tests
{
	public class DiskCacheTests
	{
		[Fact]
		public void AFileSavedIsReadBackAndAMissingOneIsEmpty()
		{
			using (var h = new Harness())
			{
				h.Launch();
				var folder = Path.Combine(Injection.IO.AppDataFolder, "roundtrip");
				var saved = new DiskCacheFile<List<string>>(ResourceLockCategory.Misc, folder, "list.pbecache") { Content = new List<string> { "a", "b" } };
				saved.Save();

				var reloaded = new DiskCacheFile<List<string>>(ResourceLockCategory.Misc, folder, "list.pbecache");
				Assert.Equal(new[] { "a", "b" }, reloaded.Load());
				Assert.True(reloaded.GetLastWriteTime() > System.DateTime.MinValue);

				var missing = new DiskCacheFile<List<string>>(ResourceLockCategory.Misc, folder, "none.pbecache");
				Assert.Null(missing.Load());
				Assert.Equal(System.DateTime.MinValue, missing.GetLastWriteTime());
			}
		}
	}
}
