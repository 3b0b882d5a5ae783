/*
 * Checks the app's disk caches inside a fresh Harness, launching the app in each test before any
 * path is built from Injection.IO.AppDataFolder. A DiskCacheFile saved under a folder and name is
 * read back by a second instance with the same folder and name. A name never saved gives a null
 * Load and DateTime.MinValue as its write time. VehicleEditCache hands back each vehicle by its
 * own id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IXBENO.Mobile;
using IXBENO.Mobile.Caching;
using IXBENO.Mobile.Service.Models.Vehicle;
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

				// Same folder as the saved file, but nothing was ever saved under this name.
				var missing = new DiskCacheFile<List<string>>(ResourceLockCategory.Misc, folder, "none.pbecache");
				Assert.Null(missing.Load());
				Assert.Equal(System.DateTime.MinValue, missing.GetLastWriteTime());
			}
		}

		[Fact]
		public void AVehicleIsKeptAndReadBackByItsOwnIdNotByAnotherThatStartsWithIt()
		{
			using (var h = new Harness())
			{
				h.Launch();
				var cache = new VehicleEditCache(Path.Combine(Injection.IO.AppDataFolder, "vehicles"));
				// 123 and 12 are chosen so that one id begins with the other; each Get below must
				// return the VIN saved under exactly that id.
				var v123 = new Vehicle { MobileGuid = Guid.NewGuid().ToString(), LiveInventoryId = 123, Details = new VehicleDetails { Vin = "2HGFE2F52TH100123" } };
				var v12 = new Vehicle { MobileGuid = Guid.NewGuid().ToString(), LiveInventoryId = 12, Details = new VehicleDetails { Vin = "2HGFE2F52TH100012" } };
				cache.SaveLocallyOnly(v123);
				cache.SaveLocallyOnly(v12);
				Assert.Equal(v123.Details.Vin, cache.Get(v123.MobileGuid, 123)?.Details.Vin);
				Assert.Equal(v12.Details.Vin, cache.Get(v12.MobileGuid, 12)?.Details.Vin);
			}
		}
	}
}
