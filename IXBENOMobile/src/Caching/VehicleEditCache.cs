/*
 * Stores each edited vehicle as compressed JSON in one folder, one file per vehicle, named from
 * its MobileGuid and, once known, its LiveInventoryId. Lookups scan the folder for names that
 * match either key, so a file saved before the id was assigned is still found. Every save except
 * SaveLocallyOnly writes the file on a background task and then puts an item on
 * DiskCache.VehiclePushQueue. SavePhoto only enqueues. Get returns a vehicle only when exactly one
 * file matches.
 */
using IXBENO.Mobile.Helpers;
using IXBENO.Mobile.Service.Models.Vehicle;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace IXBENO.Mobile.Caching
{
    public class VehicleEditCache
    {
        public VehicleEditCache(string folder)
        {
            this._folder = folder;

            if (!Injection.IO.DirectoryExists(this._folder))
            {
                Injection.IO.CreateDirectory(this._folder);
            }
        }

        /// <summary>
        /// Lists the folder afresh on each access; no file list is kept in memory.
        /// </summary>
        private string[] AllFiles
        {
            get
            {
                return Injection.IO.GetFiles(this._folder, "*.vehicle.pbecache");
            }
        }

        private readonly string _folder;

        public List<String> GetFilesMatchingFilter(string guid, long liveInventoryId)
        {
            try
            {
                // A file matches on the guid followed by "_", or on "_" followed by the live id
                // when the id is positive. A guid-only file can therefore still be found after the
                // id is assigned. The id is matched up to the file's ending, so id 12 does not match "_123".
                return AllFiles.Where(f =>
                    f.ToLower().Contains(guid.ToLower() + "_") ||
                    (liveInventoryId > 0 && f.ToLower().EndsWith("_" + liveInventoryId + ".vehicle.pbecache"))
                ).ToList();
            }
            catch (Exception ex)
            {
                // A null guid fails at ToLower and ends here. The message marks that case before
                // the exception is rethrown.
                DiskCache.LogError(ex, "GetFilesMatchingFilter: " + (guid ?? "NULL GUID"));
                throw ex;
            }
        }

        private string GetFullFileNameForVehicle(Vehicle v)
        {
            if (string.IsNullOrEmpty(v.MobileGuid))
            {
                throw new ArgumentException("MobileGuid cannot be null or empty");
            }

            // Example: guid "abc" with id 0 gives "abc_.vehicle.pbecache", and with id 42 gives
            // "abc_42.vehicle.pbecache". Both contain "abc_", so the filter finds either form.
            if (v.LiveInventoryId <= 0)
            {
                return Path.Combine(_folder, v.MobileGuid + "_.vehicle.pbecache");
            }

            return Path.Combine(_folder, v.MobileGuid + "_" + v.LiveInventoryId + ".vehicle.pbecache");
        }

        /// <summary>
        /// The four public saves differ only in the request type, whose full name becomes the queue
        /// item's SaveType, and in the display name.
        /// </summary>
        public void SaveCustomer(Vehicle v)
        {
            SaveVehicle(v, "SaveCustomer", typeof(SaveVehicleCustomerRequest), false, null, "Customer");
        }
        public void SaveVehicleDetails(Vehicle v)
        {
            SaveVehicle(v, "SaveVehicleDetails", typeof(SaveVehicleDetailsRequest), false, null, "Vehicle Details");
        }
        public void SaveDisclosures(Vehicle v)
        {
            SaveVehicle(v, "SaveDisclosures", typeof(SaveVehicleDisclosuresRequest), false, null, "Disclosures");
        }
        public void SaveInspection(Vehicle v)
        {
            SaveVehicle(v, "SaveInspection", typeof(SaveVehicleInspectionRequest), false, null, "Inspection");
        }

        /// <summary>
        /// Writes the file at once on the calling thread and queues nothing.
        /// </summary>
        public void SaveLocallyOnly(Vehicle v)
        {
            SaveVehicle(v, "SaveLocallyOnly", typeof(Vehicle), locallyOnly: true);
        }

        /// <summary>
        /// Queues a photo upload without touching the vehicle file. AdditionalDetail joins id,
        /// photo name and photo URL with "|": id 42 and name "Front" give "42|Front|" followed by
        /// the URL. A null name becomes "Other" only in DisplayName.
        /// </summary>
        public void SavePhoto(Vehicle v, VehiclePhoto vehiclePhoto)
        {
            DiskCache.VehiclePushQueue.EnqueueAndReplaceIfDuplicate(new VehiclePushQueueItem
            {
                DateScheduledFor = DateTime.Now,
                OriginalScheduledDate = DateTime.Now,
                MobileGuid = v.MobileGuid,
                LiveInventoryId = v.LiveInventoryId,
                SaveType = typeof(SaveVehiclePhotoRequest).FullName,
                DisplayName = "Photo: " + (vehiclePhoto.Name ?? "Other"),
                AdditionalDetail = string.Format(
                    "{0}|{1}|{2}",
                    v.LiveInventoryId,
                    vehiclePhoto.Name,
                    vehiclePhoto.PhotoUrl
                )
            });
        }

        private void SaveVehicle(Vehicle v, string methodName, Type saveType, bool locallyOnly = false,
            string additionalDetail = null, string displayName = null)
        {
            // A vehicle with no VIN is not saved, and nothing is logged.
            if (string.IsNullOrEmpty(v?.Details?.Vin))
            {
                return;
            }
            // A vehicle that passes this check without a guid still throws before any write,
            // either in the lookup or when the filename is built, and the catch below logs it.
            if (string.IsNullOrEmpty(v.MobileGuid) && v.LiveInventoryId <= 0)
            {
                return;
            }

            try
            {
                var files = this.GetFilesMatchingFilter(v.MobileGuid, v.LiveInventoryId);

                // Two matches, such as "abc_.vehicle.pbecache" and "abc_42.vehicle.pbecache", stop
                // the save. The exception is logged by the catch below.
                if (files.Count > 1)
                {
                    throw new Exception($"Somethign is fishy. I matched {files.Count} files for guid {v.MobileGuid} - but expected at most 1");
                }

                var newFileName = GetFullFileNameForVehicle(v);
                var file = files.Count == 0 ? string.Empty : files[0];

                if (locallyOnly)
                {
                    ResourceHelper.RunExclusively("VehicleEditCache.SaveNewVehicle", ResourceLockCategory.VehicleEditCache,
                        action: () =>
                        {
                            // When the id has just been assigned, the old guid-only file is
                            // removed. The vehicle keeps a single file, and later lookups find one
                            // match.
                            if (!string.IsNullOrEmpty(file) && file != newFileName)
                            {
                                Injection.IO.DeleteFile(file);
                            }
                            Injection.IO.WriteAllText(newFileName, CompressionHelper.Compress(v.ToJson()));
                        },
                        resources: new[] { file, newFileName }
                    );
                }
                else
                {
                    // Runs in the background, so the caller returns before the file is written.
                    // Exceptions inside are not caught by the surrounding catch. The file is picked
                    // again under the vehicle's lock, so a save that ran meanwhile is renamed, not doubled.
                    Task.Run(() =>
                    {
                        // v is captured, not copied, so any changes the caller makes to it before
                        // this runs are what gets written.
                        ResourceHelper.RunExclusively("VehicleEditCache.SaveVehicle", ResourceLockCategory.VehicleEditCache,
                            action: () =>
                            {
                                file = this.GetFilesMatchingFilter(v.MobileGuid, v.LiveInventoryId).FirstOrDefault() ?? string.Empty;
                                newFileName = GetFullFileNameForVehicle(v);
                                if (!string.IsNullOrEmpty(file) && file != newFileName)
                                {
                                    Injection.IO.DeleteFile(file);
                                }

                                Injection.IO.WriteAllText(newFileName, CompressionHelper.Compress(v.ToJson()));
                            },
                            resources: new[] { file, newFileName, v.MobileGuid }
                        );

                        // Added after the write step returns. additionalDetail falls back to an
                        // empty string and displayName to "Vehicle Data".
                        DiskCache.VehiclePushQueue.EnqueueAndReplaceIfDuplicate(new VehiclePushQueueItem
                        {
                            DateScheduledFor = DateTime.Now,
                            OriginalScheduledDate = DateTime.Now,
                            MobileGuid = v.MobileGuid,
                            LiveInventoryId = v.LiveInventoryId,
                            SaveType = saveType.FullName,
                            AdditionalDetail = additionalDetail ?? string.Empty,
                            DisplayName = displayName ?? "Vehicle Data"
                        });
                    });
                }
            }
            catch (Exception ex)
            {
                // Only errors raised before the background task starts are logged here.
                DiskCache.LogError(ex, "VehicleEditCache." + methodName + "()");
            }
        }

        public Vehicle Get(string guid, long liveInventoryId, bool dontLogErrors = false)
        {
            // An empty guid throws instead of returning null, while a missing file gives null.
            if (string.IsNullOrEmpty(guid))
            {
                throw new ArgumentException("guid cannot be null or empty");
            }

            var files = this.GetFilesMatchingFilter(guid, liveInventoryId);

            return GetVehicleFromFile(files, dontLogErrors);
        }

        private Vehicle GetVehicleFromFile(List<String> files, bool dontLogErrors = false)
        {
            // With dontLogErrors false, zero or several matches are logged and give null. With it
            // true, the check below gives null without logging.
            if (files.Count != 1 && !dontLogErrors)
            {
                DiskCache.LogError(new Exception(string.Format("{1} file matched the filter in {0}", _folder, files.Count == 0 ? "no" : "more than one")), string.Format("GetVehicleFromFile(s): ({0})", files.Aggregate(string.Empty, (current, f) => current + f + ",")));
                return null;
            }

            Vehicle retVal = null;
            if (files.Count != 1)
            {
                return null;
            }
            ResourceHelper.RunExclusively("VehicleEditCache.GetVehicleFromFile", ResourceLockCategory.VehicleEditCache,
                action: () =>
                {
                    // Errors from reading, decompressing or parsing are not caught here and reach
                    // the caller.
                    retVal = CompressionHelper.Decompress(Injection.IO.ReadAllText(files[0])).FromJson<Vehicle>();
                },
                resources: new[] { files[0] }
            );

            return retVal;
        }
    }
}
