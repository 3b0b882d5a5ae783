/*
 * Keeps a per-store queue of vehicle save jobs in a disk cache file and drains it on one
 * background loop. An enqueue replaces any queued job for the same vehicle, save type and detail,
 * saves the list and starts the loop if none is running. The loop claims the earliest due job,
 * loads the vehicle from the edit cache and calls the service save that matches the job's
 * SaveType. It reschedules or drops jobs that fail. One static lock guards the list and the field
 * holding the running loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using IXBENO.Mobile.Service.Models;
using IXBENO.Mobile.Service.Models.Vehicle;

using Task = System.Threading.Tasks.Task;

namespace IXBENO.Mobile.Caching
{
	/// <summary>
	/// One queued save job. SaveType holds the full name of a service request type, which picks the
	/// upload call; duplicates are matched on MobileGuid, SaveType and AdditionalDetail.
	/// </summary>
	public class VehiclePushQueueItem
	{
		public DateTime OriginalScheduledDate { get; set; }
		public DateTime DateScheduledFor { get; set; }
		public string MobileGuid { get; set; }
		public long LiveInventoryId { get; set; }
		public string SaveType { get; set; }
		public string AdditionalDetail { get; set; }
		public int TimesFailed { get; set; }
		public int TimesRescheduled { get; set; }
		public string DisplayName { get; set; }
		/// <summary>
		/// Newtonsoft.Json leaves this flag out of the item's JSON. It marks a job the loop has
		/// claimed, and every selection below skips marked jobs.
		/// </summary>
		[Newtonsoft.Json.JsonIgnore] public bool IsUploading { get; set; }

		/// <summary>
		/// A new job is due 15 seconds after creation. OriginalScheduledDate keeps that first time
		/// while retries move DateScheduledFor.
		/// </summary>
		public VehiclePushQueueItem()
		{
			DateScheduledFor = DateTime.Now.AddSeconds(15);
			OriginalScheduledDate = DateScheduledFor;
		}
	}

	public class VehiclePushQueueCache
	{
		private readonly DiskCacheFile<List<VehiclePushQueueItem>> _vehiclePushQueue;
		/// <summary>
		/// Static, so one lock and one running loop are shared by every instance, while each
		/// instance has its own queue file.
		/// </summary>
		private static readonly object VehicleUploadCheckLock = new object();
		private static Task _vehicleUploadCheckTask;

		public VehiclePushQueueCache(IXBENOEnvironment environment, int storeId)
		{
			// One file per store id, for example 42_VehiclePushQueue.pbecache, in a folder named
			// after the environment under the app data folder.
			_vehiclePushQueue = new DiskCacheFile<List<VehiclePushQueueItem>>(ResourceLockCategory.VehiclePushQueue, Path.Combine(Injection.IO.AppDataFolder, environment.ToString()), $"{storeId}_VehiclePushQueue.pbecache");
			_vehiclePushQueue.Load();
			// When loading leaves Content null, an empty list is created and saved so the other
			// methods can use Content without null checks.
			if (_vehiclePushQueue.Content == null)
			{
				_vehiclePushQueue.Content = new List<VehiclePushQueueItem>();
				_vehiclePushQueue.Save();
			}
			StartProcessing();
		}

		public void RemoveItem(VehiclePushQueueItem item)
		{
			lock (VehicleUploadCheckLock)
			{
				_vehiclePushQueue.Content.Remove(item);
				_vehiclePushQueue.Save();
			}
		}

		public void EnqueueAndReplaceIfDuplicate(VehiclePushQueueItem vehiclePushQueueItem)
		{
			lock (VehicleUploadCheckLock)
			{
				// The newest job replaces an older match, so its data and schedule win. Passing a
				// job already in the list removes it and adds it again at the end, which is how
				// the reschedule path below requeues.
				_vehiclePushQueue.Content.RemoveAll(existing =>
					 existing.MobileGuid == vehiclePushQueueItem.MobileGuid
					 && existing.SaveType == vehiclePushQueueItem.SaveType
					 && existing.AdditionalDetail == vehiclePushQueueItem.AdditionalDetail
				);
				_vehiclePushQueue.Content.Add(vehiclePushQueueItem);
				_vehiclePushQueue.Save();
			}
			StartProcessing();
		}

		private void StartProcessing()
		{
			lock (VehicleUploadCheckLock)
			{
				// A completed task or a null task both allow a restart. The loop clears the field
				// when it finds no work left, in the same lock step, and when it exits.
				if (_vehicleUploadCheckTask == null || _vehicleUploadCheckTask.IsCompleted)
				{
					_vehicleUploadCheckTask = Task.Run(() => VehiclePushQueueProcess());
				}
			}
		}

		public bool Contains(Func<VehiclePushQueueItem, bool> func)
		{
			lock (VehicleUploadCheckLock)
			{
				return _vehiclePushQueue.Content.Any(func);
			}
		}

		public bool Any()
		{
			lock (VehicleUploadCheckLock)
			{
				return _vehiclePushQueue.Content.Any();
			}
		}

		public List<Tuple<string, string>> GetPendingList(string mobileGuid)
		{
			lock (VehicleUploadCheckLock)
			{
				return _vehiclePushQueue.Content
					.Where(c => c.MobileGuid == mobileGuid)
					.Select(v => new Tuple<string, string>(v.DisplayName ?? v.SaveType, v.AdditionalDetail)).ToList();
			}
		}

		private void findOutIfWorkIsDue(out bool hasItems, out bool hasItemsDueNow)
		{
			lock (VehicleUploadCheckLock)
			{
				hasItems = _vehiclePushQueue.Content.Any(x => !x.IsUploading);
				hasItemsDueNow = _vehiclePushQueue.Content.Any(c => c.DateScheduledFor <= DateTime.Now && !c.IsUploading);
				// Task.CurrentId is the id of the running loop's task, so a call from any other
				// thread leaves the field alone.
				if (!hasItems && _vehicleUploadCheckTask?.Id == Task.CurrentId)
				{
					_vehicleUploadCheckTask = null;
				}
			}
		}

		/// <summary>
		/// With forceProcessing every unclaimed job is eligible whatever its schedule, and the
		/// one-second wait is skipped. The only call here uses the default, false.
		/// </summary>
		private void VehiclePushQueueProcess(bool forceProcessing = false)
		{
			try
			{
				if (_vehiclePushQueue?.Content == null)
				{
					return;
				}
				bool hasItems, hasItemsDueNow;
				findOutIfWorkIsDue(out hasItems, out hasItemsDueNow);
				// Polls once a second while jobs exist but none is due. A freshly enqueued job is
				// due 15 seconds later, so the loop waits about 15 rounds before uploading it.
				while (hasItems)
				{
					if (hasItemsDueNow || forceProcessing)
					{
						VehiclePushQueueItem item = null;
						lock (VehicleUploadCheckLock)
						{
							item =
								_vehiclePushQueue.Content
									.Where(c => (forceProcessing || c.DateScheduledFor <= DateTime.Now) && !c.IsUploading)
									.OrderBy(i => i.DateScheduledFor)
									.FirstOrDefault();
							if (item != null)
							{
								item.IsUploading = true;
								//mark this item as busy so that it won't be pulled by any further threads
							}
						}
						if (item != null)
						{
							IXBENO.Mobile.Service.Models.Vehicle.Vehicle vehicle = null;
							try
							{
								vehicle = DiskCache.VehicleEditCache.Get(item.MobileGuid, item.LiveInventoryId, false);
								// A new vehicle is created first, and its server id is saved into
								// the edit cache, where later jobs for the same vehicle read it.
								if (item.SaveType == typeof(SaveNewVehicleRequest).FullName)
								{
									var result = MobileService.SaveNewVehicle(vehicle);
									vehicle.LiveInventoryId = result.Vehicle.LiveInventoryId;
									DiskCache.VehicleEditCache.SaveLocallyOnly(vehicle);
								}
								else if (vehicle.LiveInventoryId <= 0)
								{
									// Other job types need a server id. Without one, the job waits
									// a minute and is requeued unclaimed: TimesRescheduled values
									// 1 through 5 are requeued, and at 6 the job is dropped.
									item.DateScheduledFor = DateTime.Now.AddMinutes(1);
									item.TimesRescheduled++;
									item.IsUploading = false;
									if (item.TimesRescheduled <= 5)
									{
										EnqueueAndReplaceIfDuplicate(item);
									}
									else
									{
										DiskCache.LogError($"Abandoning item, it's been rescheduled too many times: vehicle ({item.SaveType}) to server. vehicle: {vehicle}");
										RemoveItem(item);
									}
								}
								else if (item.SaveType == typeof(SaveVehicleCustomerRequest).FullName)
								{
									// A null service result becomes an exception so it takes the
									// failure path below.
									if (MobileService.SaveVehicleCustomer(vehicle, item) == null) throw new Exception("The service did not save it");
								}
								else if (item.SaveType == typeof(SaveVehicleDetailsRequest).FullName)
								{
									if (MobileService.SaveVehicleDetails(vehicle, item) == null) throw new Exception("The service did not save it");
								}
								else if (item.SaveType == typeof(SaveVehicleDisclosuresRequest).FullName)
								{
									if (MobileService.SaveVehicleDisclosures(vehicle, item) == null) throw new Exception("The service did not save it");
								}
								else if (item.SaveType == typeof(SaveVehicleInspectionRequest).FullName)
								{
									if (MobileService.SaveVehicleInspection(vehicle, item) == null) throw new Exception("The service did not save it");
								}
								else if (item.SaveType == typeof(SaveVehiclePhotoRequest).FullName)
								{
									MobileService.SaveVehiclePhoto(item);
								}
							}
							catch (Exception e)
							{
								// An item is dropped after its 4th failure. Until then it stays in
								// the queue and is tried again a minute later.
								item.TimesFailed++;
								if (item.TimesFailed > 3)
								{
									DiskCache.LogError($"Abandoning item: vehicle ({item.SaveType}) to server. vehicle: {(vehicle == null ? item.MobileGuid : vehicle.ToString())}", e);
									lock (VehicleUploadCheckLock)
									{
										_vehiclePushQueue.Content.Remove(item);
										_vehiclePushQueue.Save();
									}
								}
								else
								{
									DiskCache.LogError($"Error while flushing vehicle ({item.SaveType}) to server. vehicle: {(vehicle == null ? item.MobileGuid : vehicle.ToString())}", e);
									item.DateScheduledFor = DateTime.Now.AddMinutes(1);
									item.IsUploading = false;
								}
							}
						}
					}
					findOutIfWorkIsDue(out hasItems, out hasItemsDueNow);
					if (hasItems && !hasItemsDueNow && !forceProcessing)
					{
						Task.Delay(1000).Wait();
						findOutIfWorkIsDue(out hasItems, out hasItemsDueNow);
					}
				}
			}
			catch (Exception e)
			{
				DiskCache.LogError(e, "StartupBackgroundWork:VehicleUploadCheck.Timer");
			}
			finally
			{
				lock (VehicleUploadCheckLock)
				{
					// Clearing the task in finally lets a later enqueue start a fresh loop even if
					// this one ended on an exception. A fresh loop that started already is kept.
					if (_vehicleUploadCheckTask?.Id == Task.CurrentId)
					{
						_vehicleUploadCheckTask = null;
					}
				}
			}
		}
	}
}
