using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using IXBENO.Mobile.Caching;
using IXBENO.Mobile.Service.Models;
using IXBENO.Mobile.Service.Models.DecodeCache;
using IXBENO.Mobile.TaskQueueing;

namespace IXBENO.Mobile
{
	/// <summary>
	/// The app's files on the device: the login, the settings, the store's lookups, the caches of
	/// the logged in user and store (made by Init), the decode data per year and the error log.
	/// </summary>
	public static class DiskCache
	{
		private static DiskCacheFile<LoginResponse> _loginResponseCache;
		private static DiskCacheFile<SavedSettings> _savedSettings;
		private static DiskCacheFile<LoadCachedAppraisalLookupsResponse> _appraisalLookups;
		private static DiskCacheFile<List<ErrorReportRequest>> _errorCache;
		[ThreadStatic] private static bool _isLogging;

		public static VehicleEditCache VehicleEditCache { get; private set; }
		public static VehicleListCache VehicleListCache { get; private set; }
		public static VehiclePushQueueCache VehiclePushQueue { get; private set; }

		public static DiskCacheFile<LoginResponse> LoginResponseCache
		{
			get
			{
				if (_loginResponseCache == null)
				{
					_loginResponseCache = new DiskCacheFile<LoginResponse>(ResourceLockCategory.LoginResponse, Injection.IO.AppDataFolder, "LoginResponse.pbecache");
					_loginResponseCache.Load();
				}
				return _loginResponseCache;
			}
		}

		public static DiskCacheFile<SavedSettings> SavedSettings
		{
			get
			{
				if (_savedSettings == null)
				{
					_savedSettings = new DiskCacheFile<SavedSettings>(ResourceLockCategory.SavedSettings, Injection.IO.AppDataFolder, "SavedSettings.pbecache");
					_savedSettings.Load();
				}
				if (_savedSettings.Content == null)
				{
					_savedSettings.Content = new SavedSettings();
				}
				return _savedSettings;
			}
		}

		/// <summary>
		/// Made by Init for the logged in store. Content set to null is loaded again from the disk,
		/// or from the service when the disk has none; one caller loads while the others wait, so the
		/// file is written once, before any page has the Content.
		/// </summary>
		public static DiskCacheFile<LoadCachedAppraisalLookupsResponse> AppraisalLookups
		{
			get
			{
				lock (_appraisalLookups)
				{
					if (_appraisalLookups.Content == null && _appraisalLookups.Load() == null)
					{
						_appraisalLookups.Content = MobileService.LoadCachedAppraisalLookups();
						_appraisalLookups.Save();
					}
				}
				return _appraisalLookups;
			}
		}

		public static void Init(IXBENOEnvironment env, int userId, int storeId)
		{
			var folder = Path.Combine(Injection.IO.AppDataFolder, env.ToString(), storeId.ToString());
			_appraisalLookups = new DiskCacheFile<LoadCachedAppraisalLookupsResponse>(ResourceLockCategory.CachedAppraisalLookups, folder, "AppraisalLookups.pbecache");
			VehicleEditCache = new VehicleEditCache(Path.Combine(folder, "Vehicles"));
			VehicleListCache = new VehicleListCache(Path.Combine(folder, "VehicleLists"), userId);
			VehiclePushQueue = new VehiclePushQueueCache(env, storeId);
			// the errors kept while the service could not be reached go up once the user is logged in
			BackgroundTaskQueue.Push(new QueueItem(QueueItemTypeEnum.Upload_AllErrorReports, "Error reports", TaskQueuePriority.Normal).DoWork(UploadErrorReports));
		}

		public static string UrlToLocalFileName(string url)
		{
			return Path.Combine(Injection.IO.AppDataFolder, "url_" + Regex.Replace(url, "[^A-Za-z0-9.-]", "_"));
		}

		public static string GetDecodeCacheFileName<T>(int key)
		{
			return $"{key}_{typeof(T).Name}.pbecache";
		}

		public static bool IsDecodeCacheRefreshMandatory(int year)
		{
			return !Injection.IO.FileExists(Path.Combine(Injection.IO.AppDataFolder, GetDecodeCacheFileName<DecodeVehicleData>(year)))
				|| !Injection.IO.FileExists(Path.Combine(Injection.IO.AppDataFolder, GetDecodeCacheFileName<DecodeTransmissionData>(year)))
				|| !Injection.IO.FileExists(Path.Combine(Injection.IO.AppDataFolder, GetDecodeCacheFileName<DecodeEquipmentData>(year)));
		}

		/// <summary>
		/// Reads back what the login's decode download stored for the year: vehicles, transmissions
		/// and equipment.
		/// </summary>
		public static Tuple<List<KeyValuePair<string, List<DecodeVehicleData>>>, List<KeyValuePair<string, List<DecodeTransmissionData>>>, List<KeyValuePair<string, DecodeEquipmentData>>> GetDecodeCache(int year)
		{
			var folder = Injection.IO.AppDataFolder;
			return Tuple.Create(
				new DiskCacheFile<List<KeyValuePair<string, List<DecodeVehicleData>>>>(ResourceLockCategory.DecodeVehicleData, folder, GetDecodeCacheFileName<DecodeVehicleData>(year)).Load(),
				new DiskCacheFile<List<KeyValuePair<string, List<DecodeTransmissionData>>>>(ResourceLockCategory.DecodeTransmissionData, folder, GetDecodeCacheFileName<DecodeTransmissionData>(year)).Load(),
				new DiskCacheFile<List<KeyValuePair<string, DecodeEquipmentData>>>(ResourceLockCategory.DecodeEquipmentData, folder, GetDecodeCacheFileName<DecodeEquipmentData>(year)).Load());
		}

		public static void LogError(Exception ex)
		{
			LogError(null, ex);
		}

		public static void LogError(Exception ex, string where)
		{
			LogError(where, ex);
		}

		public static void LogError(Exception ex, string format, params object[] args)
		{
			LogError(string.Format(format, args), ex);
		}

		public static void LogError(string message)
		{
			LogError(message, null);
		}

		/// <summary>
		/// Writes the error to the error cache and queues the upload of every stored error. An
		/// error while logging is dropped, so logging never logs itself.
		/// </summary>
		public static void LogError(string message, Exception ex)
		{
			if (_isLogging)
				return;
			try
			{
				_isLogging = true;
				System.Diagnostics.Debug.WriteLine("ERROR " + message + " " + ex);
				var report = new ErrorReportRequest
				{
					ErrorTime = DateTime.Now,
					Message = string.Join(": ", new[] { message, ex?.Message }.Where(m => m != null)),
					StackTrace = ex?.StackTrace,
					InnerExceptionMessage = ex?.InnerException?.ToString()
				};
				lock (typeof(DiskCache))
				{
					var errors = ErrorCache.Load() ?? new List<ErrorReportRequest>();
					errors.Add(report);
					ErrorCache.Content = errors;
					ErrorCache.Save();
				}
				if (!BackgroundTaskQueue.Any(q => q.QueueItemType == QueueItemTypeEnum.Upload_AllErrorReports))
				{
					BackgroundTaskQueue.Push(new QueueItem(QueueItemTypeEnum.Upload_AllErrorReports, "Error reports", TaskQueuePriority.Normal).DoWork(UploadErrorReports));
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				_isLogging = false;
			}
		}

		private static DiskCacheFile<List<ErrorReportRequest>> ErrorCache
		{
			get
			{
				return _errorCache ?? (_errorCache = new DiskCacheFile<List<ErrorReportRequest>>(ResourceLockCategory.ErrorCache, Injection.IO.AppDataFolder, "ErrorCache.pbecache"));
			}
		}

		private static void UploadErrorReports()
		{
			List<ErrorReportRequest> errors;
			lock (typeof(DiskCache))
			{
				errors = ErrorCache.Load() ?? new List<ErrorReportRequest>();
			}
			var received = new List<ErrorReportRequest>();
			foreach (var error in errors)
			{
				error.Token = LoginResponseCache.Content?.AuthToken;
				if (MobileService.ErrorReport(error)?.ErrorReceived == true)
					received.Add(error);
			}
			lock (typeof(DiskCache))
			{
				var left = (ErrorCache.Load() ?? new List<ErrorReportRequest>())
					.Where(e => !received.Any(r => r.ErrorTime == e.ErrorTime && r.Message == e.Message)).ToList();
				ErrorCache.Content = left;
				ErrorCache.Save();
			}
		}
	}
}
