using IXBENO.Mobile.Service.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;

namespace IXBENO.Mobile {
	/// <summary>
	/// Cooperative named locks. A caller claims strings under a category, and any other caller
	/// naming an equal string (case-insensitive) in that category waits until it is released.
	/// </summary>
	public static class ResourceHelper {
		
		/// <summary>
		/// Only true when a debugger was attached as the class was first used. It never changes
		/// after that.
		/// </summary>
		private static readonly bool VerboseLogging = Debugger.IsAttached;
		
		private static readonly Dictionary<ResourceLockCategory, List<string>> ResourceLocks = new Dictionary<ResourceLockCategory, List<string>>
            // Below we are associating one or more "resources" with each category. The categories
            // should be (mostly) comprehensive, meaning that if any other code were to use the same resource (perhaps without doing "calling RunExclusively")
            // then there may be unintended consequences. Categories define that certain resources "live" together. Because of that, all resoruces for a particular
            // category will be stopped by RunExclusively, even if the caller only specified one. Yes, if you do have truly unique resource(s), you can
            // specify that... but it is goodpractice to do that in general, since we may change the uniqueness of a resource over time, and you may not
            // be fully aware. Just saying, "oh, I want a lock for Misc" might be unsafe.
		{
			{ ResourceLockCategory.Misc, new List<string>() },

			{ ResourceLockCategory.VehicleListCache, new List<string>() },      
            // The vehiclesummary.json, thumb{mobileGuid}.jpg
			{ ResourceLockCategory.DecodeVehicleData, new List<string>() },
			{ ResourceLockCategory.DecodeTransmissionData, new List<string>() },
			{ ResourceLockCategory.DecodeEquipmentData, new List<string>() },
			{ ResourceLockCategory.VehicleEditCache, new List<string>() },
		    // All disk cache that is unique per vehicle. {folder}/{mobileGuid}.json is the only resource for this lock.
			{ ResourceLockCategory.Image, new List<string>() },

			{ ResourceLockCategory.CachedAppraisalLookups, new List<string>() },
			{ ResourceLockCategory.VehiclePushQueue, new List<string>() },
			{ ResourceLockCategory.ErrorCache, new List<string>() },
			{ ResourceLockCategory.CachedValidTesters, new List<string>() },
			{ ResourceLockCategory.LoginResponse, new List<string>() },
			{ ResourceLockCategory.SavedSettings, new List<string>() },
			{ ResourceLockCategory.CompressedJpeg, new List<string>() },
		};

		/// <summary>
		/// Filled lazily with the app data folder path, so log ids show paths relative to that
		/// folder.
		/// </summary>
		private static string debugMsgDetailsReplace = null;
        public static void RunExclusively(string fromWhere, ResourceLockCategory category, Action action, params string[] resources)
		{
			var wasSlow = false;
            var waitStartedAt = DateTime.Now;

			if (debugMsgDetailsReplace == null) {
				debugMsgDetailsReplace = Injection.IO.AppDataFolder;
            }

			// At least one detail is required. With none, sDetails is empty and Substring(0, -2)
			// throws before any lock is taken.
			string sDetails = resources.Aggregate (string.Empty, (current, d) => current + d.Replace(debugMsgDetailsReplace, string.Empty) + ", ");
			sDetails = sDetails.Substring (0, sDetails.Length - 2);

			string id = String.Format ("{0} {1} ({2})", fromWhere, category, sDetails);
			
			var loop = true;
			while (loop)
			{
				lock (ResourceLocks)
				{
					// After 10 seconds of waiting the call is flagged as slow. It keeps waiting
					// with no upper limit.
					if (DateTime.Now.Subtract(waitStartedAt).TotalSeconds > 10.0) { 

						if (VerboseLogging) {
							var sb = new StringBuilder ();
							sb.AppendLine (string.Format ("{0}: I'm STILL WAITING! {1}s NOW!!! {2} ({3})", fromWhere, (int) DateTime.Now.Subtract (waitStartedAt).TotalSeconds, category, sDetails));
						}
						wasSlow = true;
					}

					// Blocks while any requested detail is already held in this category.
					// Otherwise every detail is claimed in the same locked step, so two callers
					// cannot both pass.
					loop = ResourceLocks[category].Any(r => resources.Any (d => d.ToLower() == r.ToLower()));

					if (!loop) {
						ResourceLocks [category].AddRange (resources);
					}
				}
				if (loop) {
					// The sleep runs outside the lock, so the holder can release while this caller
					// waits.
					System.Threading.Tasks.Task.Delay(1000).Wait();
				}
			}
			if (wasSlow) {
                DiskCache.LogError (string.Format("{0}: ({1}: I've stopped waiting on resources but I had to wait for {2} seconds... somethig might be wrong.", fromWhere, id, (int)DateTime.Now.Subtract(waitStartedAt).TotalSeconds));
            }

			try
			{
				// The work runs on the calling thread. An exception from it is logged and not
				// rethrown, so the caller cannot tell whether it succeeded.
				action ();
			}
			catch(Exception ex)
			{
   				DiskCache.LogError (ex, "RunExclusively task");
			}
			finally
			{
				lock (ResourceLocks)
				{
					// Removes every entry equal to a requested detail, including any duplicates
					// added under the same name.
					ResourceLocks[category].RemoveAll (d => resources.Any (d2 => d2.ToLower() == d.ToLower()));
				}
			}
		}
	}
}
