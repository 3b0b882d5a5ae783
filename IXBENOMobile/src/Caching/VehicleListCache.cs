/*
 * Caches one user's vehicle list in three disk files: the full list and two subsets cut by server
 * creation date. The full-list getter fetches from the service when no file has been written,
 * otherwise reads from disk. Once the file is over five minutes old, it queues one background
 * download and still returns the cached copy. Every load or download rebuilds both subsets. The
 * week and month getters rebuild them again when their content is missing or the full file was
 * written after theirs. Each getter logs any exception and returns null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using IXBENO.Mobile.Service.Models.Vehicle;
using IXBENO.Mobile.TaskQueueing;

namespace IXBENO.Mobile.Caching
{
	/// <summary>
	/// Holds one user's full vehicle list on disk plus two filtered copies, the last week and
	/// the last month, which are rebuilt from the full list whenever it is newer.
	/// </summary>
	public class VehicleListCache
	{
		/// <summary>
		/// Static, so these three files are shared by every instance of the class.
		/// </summary>
		private static DiskCacheFile<List<Vehicle>> _vehicleListCacheAll;
		private static DiskCacheFile<List<Vehicle>> _vehicleListCacheOneWeek;
		private static DiskCacheFile<List<Vehicle>> _vehicleListCacheOneMonth;
		private readonly string _folder;

		public VehicleListCache(string folder, int userId)
		{
			_folder = folder;
			if (!Injection.IO.DirectoryExists(_folder))
			{
				Injection.IO.CreateDirectory(_folder);
			}
			// File names start with the user id, so several users' caches can share one folder.
			_vehicleListCacheAll = new DiskCacheFile<List<Vehicle>>(ResourceLockCategory.VehicleListCache, _folder, $"{userId}_VehicleListCacheAll.pbecache");
			_vehicleListCacheOneWeek = new DiskCacheFile<List<Vehicle>>(ResourceLockCategory.VehicleListCache, _folder, $"{userId}_VehicleListCacheOneWeek.pbecache");
			_vehicleListCacheOneMonth = new DiskCacheFile<List<Vehicle>>(ResourceLockCategory.VehicleListCache, _folder, $"{userId}_VehicleListCacheOneMonth.pbecache");
		}

		public DiskCacheFile<List<Vehicle>> VehicleListCacheOneWeek
		{
			get
			{
				try
				{
					if (_vehicleListCacheOneWeek.Content == null || _vehicleListCacheAll.GetLastWriteTime() > _vehicleListCacheOneWeek.GetLastWriteTime())
					{
						RefreshSubLists();
					}
					return _vehicleListCacheOneWeek;
				}
				catch (Exception e)
				{
					DiskCache.LogError(e);
				}
				return null;
			}
		}

		public DiskCacheFile<List<Vehicle>> VehicleListCacheOneMonth
		{
			get
			{
				try
				{
					if (_vehicleListCacheOneMonth.Content == null || _vehicleListCacheAll.GetLastWriteTime() > _vehicleListCacheOneMonth.GetLastWriteTime())
					{
						RefreshSubLists();
					}
					return _vehicleListCacheOneMonth;
				}
				catch (Exception e)
				{
					DiskCache.LogError(e);
				}
				return null;
			}
		}

		public DiskCacheFile<List<Vehicle>> VehicleListCacheAll
		{
			get
			{
				try
				{
					if (_vehicleListCacheAll.Content == null)
					{
						// A last write time of DateTime.MinValue sends the getter to the service
						// instead of disk; when the service returns null nothing is saved or
						// rebuilt.
						if (_vehicleListCacheAll.GetLastWriteTime() == DateTime.MinValue)
						{
							_vehicleListCacheAll.Content = MobileService.LoadVehicleList();
							if (_vehicleListCacheAll.Content != null)
							{
								_vehicleListCacheAll.Save();
								RefreshSubLists();
							}
						}
						else
						{
							// A file that fails to load leaves Content null, which RefreshSubLists would load again without end.
							if (_vehicleListCacheAll.Load() != null)
							{
								RefreshSubLists();
							}
						}
					}
					else if (DateTime.Now.Subtract(_vehicleListCacheAll.GetLastWriteTime()).TotalMinutes > 5)
					{
						// Example: a file written six minutes ago gives 6 > 5, so a download is
						// queued unless one of that type is already waiting, and the old content
						// is returned at once.
						if (!BackgroundTaskQueue.Any(p => p.QueueItemType == QueueItemTypeEnum.Download_VehicleList))
						{
							BackgroundTaskQueue.Push(
								new QueueItem(QueueItemTypeEnum.Download_VehicleList, "Getting updated vehicle list in the background...", TaskQueuePriority.Normal)
									.DoWork(() =>
											{
												_vehicleListCacheAll.Content = MobileService.LoadVehicleList();
												if (_vehicleListCacheAll.Content != null)
												{
													_vehicleListCacheAll.Save();
													RefreshSubLists();
												}
											}
										)
							);
						}
					}
					return _vehicleListCacheAll;
				}
				catch (Exception e)
				{
					DiskCache.LogError(e);
				}
				return null;
			}
		}

		private void RefreshSubLists()
		{
			// The full list comes through its getter, which loads it when needed. The filters use
			// DateTime.Now at call time, so a vehicle created 10 days ago lands in the month list
			// but not the week list.
			var tempAll = VehicleListCacheAll;
			// Vehicles without Details are kept in both filtered lists.
			_vehicleListCacheOneWeek.Content = tempAll.Content
				.Where(v => v.Details == null || v.Details.ServerCreatedDate >= DateTime.Now.AddDays(-7)).ToList();

			_vehicleListCacheOneMonth.Content = tempAll.Content
				.Where(v => v.Details == null || v.Details.ServerCreatedDate >= DateTime.Now.AddMonths(-1)).ToList();

			// The two saves run on a background task, so the filtered lists can be used before
			// they reach disk.
			Task.Run(() =>
					 {
						 _vehicleListCacheOneWeek.Save();
						 _vehicleListCacheOneMonth.Save();
					 }
				);
		}
	}
}
