/*
 * Sends each request to the web service and turns the reply into a response model, or queues a
 * vehicle save for later when it cannot go yet. Every public method builds a request model and
 * hands it to Call, which picks the service method and its timeouts from the request's type. Call
 * formats the payload, wraps it with the token read from DiskCache.LoginResponseCache, posts it
 * and blocks until the reply arrives, then unwraps the reply. The public methods catch exceptions,
 * log them through DiskCache.LogError and return null or a fallback value. The vehicle save
 * methods work with DiskCache.VehiclePushQueue: they reschedule an item while the vehicle has no
 * LiveInventoryId, and they remove the item once the service has answered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Diagnostics;
using IXBENO.Mobile.Caching;
using Xamarin.Forms;
using IXBENO.Mobile.Service.Models.Vehicle;
using IXBENO.Mobile.Service.Models;
using IXBENO.Mobile.Service.Models.DecodeCache;
using IXBENO.Mobile.Service.Models.AuctionBidInfo;
using IXBENO.Mobile.Service.Models.Auction;

namespace IXBENO.Mobile
{
	public static class MobileService
	{
		/// <summary>
		/// Picks the base address in MobileServiceUrl. Unknown maps to a null url, so new Uri in
		/// Call throws inside its try and the call comes back as a failed tuple.
		/// </summary>
		public static IXBENOEnvironment Environment { get; set; } = IXBENOEnvironment.QA;
		const string SERVICE_LOCAL = "http://192.168.1.36:81/Services/Mobile.svc/";
		const string SERVICE_PROD = "http://ws.vehicle-service.example/Services/Mobile.svc/";
		const string SERVICE_QA = "http://qa.ws.vehicle-service.example/Services/Mobile.svc/";
		/// <summary>
		/// Bytes per photo chunk. A 120,000 byte photo gives ceiling(120000 / 49999) = 3 chunks:
		/// 49,999, 49,999 and 20,002 bytes.
		/// </summary>
		const int PHOTO_CHUNK_SIZE = 49999;

		static string MobileServiceUrl
		{
			get
			{
				switch (Environment)
				{
					case IXBENOEnvironment.LocalDev:
						return SERVICE_LOCAL;
					case IXBENOEnvironment.QA:
						return SERVICE_QA;
					case IXBENOEnvironment.Production:
						return SERVICE_PROD;
					default:
						return null;
				}
			}
		}

		/// <summary>
		/// Null when no login response is stored, and an empty string when a response is stored
		/// without a token, so the two cases reach the service differently.
		/// </summary>
		static string LoginToken
		{
			get
			{
				var content = DiskCache.LoginResponseCache.Content;
				return content != null ? (content.AuthToken ?? string.Empty) : null;
			}
		}


		public static BookAuctionResponse BookAuction(Vehicle v)
		{
			try
			{
				// A null vehicle throws here and is caught below, and the log message guards each
				// null. A failed Call gives a default Item1, so null is returned then too.
				return Call<BookAuctionRequest, BookAuctionResponse>(new BookAuctionRequest()
				{
					LiveInventoryId = v.LiveInventoryId
				}).Item1;
			}
			catch (Exception ex)
			{
				DiskCache.LogError("MobileService.BookAuction for vin: " + 
								   (v?.Details?.Vin ?? "null vin") + 
									 " and liveinventoryid: " + 
								   (v == null ? "null vehicle" : v.LiveInventoryId.ToString()), ex);
				return null;
			}
		}
		/// <summary>Logs the in user using this username and this password with webservice</summary>
		/// <param name="userName">The name of user to login, must be exact case</param>
		/// <param name="password">The user's password</param>
		/// <returns>The LoginResponse from the webservice.</returns>
		public static LoginResponse DoLogin(string userName, string password)
		{
			try
			{
				// The stored token goes along with the credentials. A null password stays null
				// instead of being encrypted.
				var loginCall = Call<LoginRequest, LoginResponse>(new LoginRequest()
				{
					Username = userName,
					Password = password?.DefaultEncrypt(),
					Token = LoginToken
				});
				// A failed login is logged, but Item1 is still returned. After a failed Call that
				// Item1 is null rather than a LoginResponse, because the catch below only sees
				// exceptions raised outside Call's own try.
				if (!loginCall.Item2)
				{
					DiskCache.LogError("Login attempt for username: " + (userName ?? "null") + " failed: " + (loginCall.Item3 ?? "no details :("));
				}

				return loginCall.Item1;
			}
			catch (Exception ex)
			{
				DiskCache.LogError("MobileService.Login", ex);
				return new LoginResponse() { AuthenticationResponse = ex.Message, IsAuthenticated = false };
			}
		}

		public static ErrorReportResponse ErrorReport(ErrorReportRequest request)
		{
			try
			{
				// Nothing is logged here, and Error skips ErrorReportRequest as well, so a failed
				// upload of an error report never adds another error report.
				return Call<ErrorReportRequest, ErrorReportResponse>(request).Item1;
			}
			catch (Exception)
			{
				return null;
			}
		}

		public static AuctionBidInfoResponse GetAuctionBidSummary(Vehicle vehicle)
		{
			try
			{
				var bidInfoRequest = new AuctionBidInfoRequest()
				{
					LiveInventoryId = vehicle.LiveInventoryId
				};
				var bidInfoResponse = Call<AuctionBidInfoRequest, AuctionBidInfoResponse>(bidInfoRequest);
				// A response with IsSuccess false is logged, but its payload is still returned to
				// the caller.
				if (!bidInfoResponse.Item2)
				{
					DiskCache.LogError($"Bad response from GetAuctionBidSummary for vehicle: {vehicle}: {bidInfoResponse.Item3}");
				}
				return bidInfoResponse.Item1;
			}
			catch (Exception ex)
			{
				DiskCache.LogError("MobileService.GetAuctionBidSummary (" + (vehicle?.ToString() ?? "null") + ")", ex);
			}
			return null;
		}

		/// <summary>Gets the cached decode data</summary>
		/// <returns>the decode data response, or null if it failed</returns>
		public static DecodeDataCacheResponse GetDecodeData(params int[] years)
		{
			try
			{
				// Reading DiskCache.AppraisalLookups can first load the lookups from disk or from
				// the service. If their Content is null, the exception is caught and null is
				// returned. The country code falls back to "CA".
				return MobileService.Call<DecodeDataCacheRequest, DecodeDataCacheResponse>(new DecodeDataCacheRequest()
				{
					Years = years.ToList(),
					CountryCode = DiskCache.AppraisalLookups.Content.CountryCode ?? "CA"
				}).Item1;
			}
			catch (Exception e)
			{
				DiskCache.LogError("MobileService.GetDecodeData", e);
				return null;
			}
		}

		public static MobileLaunchAuctionResponse LaunchAuction(MobileLaunchAuctionRequest req)
		{
			try
			{
				return Call<MobileLaunchAuctionRequest, MobileLaunchAuctionResponse>(req).Item1;
			}
			catch (Exception ex)
			{
				// Uses the format overload of LogError, so the request's JSON is placed into the
				// message.
				DiskCache.LogError(ex, "MobileService.LaunchAuction ({0})", req.ToJson());
				return null;
			}
		}

		/// <summary>Loads the cached appraisal lookups.</summary>
		public static LoadCachedAppraisalLookupsResponse LoadCachedAppraisalLookups()
		{
			try
			{
				var request = new LoadCachedAppraisalLookupsRequest();
				// Needs a stored login response. Without one, the NullReferenceException is caught
				// and null is returned. A failed Call instead yields an empty response object.
				request.StoreID = DiskCache.LoginResponseCache.Content.StoreId;

				return Call<LoadCachedAppraisalLookupsRequest, LoadCachedAppraisalLookupsResponse>(request).Item1
					?? new LoadCachedAppraisalLookupsResponse();
			}
			catch (Exception ex)
			{
				DiskCache.LogError("MobileService.LoadCachedAppraisalLookups", ex);
				return null;
			}
		}

		public static List<ValidTester> LoadValidTesters()
		{
			try
			{
				var response = Call<LoadValidTestersRequest, LoadValidTestersResponse>(new LoadValidTestersRequest());
				// When the Call fails, Item1 is null, so reading ValidUserNames throws. The catch
				// then turns that into an empty list.
				return response.Item1.ValidUserNames;
			}
			catch (Exception ex)
			{
				DiskCache.LogError("MobileService.LoadValidTesters", ex);
				return new List<ValidTester>();
			}
		}

		/// <summary>Loads the vehicle using this live inventory identifier.</summary>
		/// <param name="liveInventoryId">The live inventory identifier.</param>
		/// <param name="vin">The vin.</param>
		public static Vehicle LoadVehicle(long liveInventoryId, string vin = null)
		{
			Stopwatch sw = new Stopwatch();
			sw.Start();

			Vehicle output = null;
			try
			{
				var response = MobileService.Call<LoadVehicleRequest, LoadVehicleResponse>(new LoadVehicleRequest()
				{
					LiveInventoryId = liveInventoryId,
					VIN = vin
				});
				// When the call failed, output stays null, the same result as the exception path.
				if (response.Item1 != null)
				{
					output = response.Item1.Vehicle;
				}
			}
			catch (Exception e)
			{
				DiskCache.LogError("MobileService.LoadVehicleByLiveInventoryId", e);
				return null;
			}

			sw.Stop();
			return output;
		}

		public static List<Vehicle> LoadVehicleList()
		{
			try
			{
				// A failed Call makes Item1 null, so the dereference throws and the catch returns
				// null.
				return Call<LoadVehiclesRequest, LoadVehiclesResponse>(new LoadVehiclesRequest()).Item1.Vehicles;
			}
			catch (Exception ex)
			{
				DiskCache.LogError("MobileService.LoadVehicleList", ex);
				return null;
			}
		}

		public static SaveVehicleResponse SaveNewVehicle(Vehicle vehicle)
		{
			try
			{
				return Call<SaveNewVehicleRequest, SaveVehicleResponse>(new SaveNewVehicleRequest
				{
					Vehicle = vehicle
				}).Item1;
			}
			catch (Exception ex)
			{
				DiskCache.LogError("MobileService.SaveNewVehicle", ex);
				return null;
			}
		}

		public static SaveVehicleResponse SaveVehicleCustomer(Vehicle v, VehiclePushQueueItem item)
		{
			try
			{
				// A LiveInventoryId of zero or less means the service has no id for this vehicle
				// yet. The same save type is queued again for one minute from now, keeping the
				// first scheduled date when there is one, and the given item is removed.
				if (v.LiveInventoryId <= 0)
				{
					DiskCache.VehiclePushQueue.EnqueueAndReplaceIfDuplicate(new VehiclePushQueueItem()
					{
						DateScheduledFor = DateTime.Now.AddMinutes(1),
						OriginalScheduledDate = item?.OriginalScheduledDate ?? DateTime.Now.AddMinutes(1),
						MobileGuid = v.MobileGuid,
						LiveInventoryId = v.LiveInventoryId,
						SaveType = typeof(SaveVehicleCustomerRequest).FullName,
						DisplayName = "Customer"
					});
					DiskCache.VehiclePushQueue.RemoveItem(item);

					return null;
				}
				else
				{
					var ret = Call<SaveVehicleCustomerRequest, SaveVehicleResponse>(new SaveVehicleCustomerRequest()
					{
						LiveInventoryId = v.LiveInventoryId,
						Customer = v.Customer
					}).Item1;
					// The item leaves the queue only when a response came back. A null response
					// leaves it queued so it can be tried again.
					if (ret != null) DiskCache.VehiclePushQueue.RemoveItem(item);
					return ret;
				}
			}
			catch (Exception ex)
			{
				DiskCache.LogError("MobileService.SaveVehicleCustomer", ex);
				return null;
			}
		}

		public static SaveVehicleResponse SaveVehicleDetails(Vehicle v, VehiclePushQueueItem item = null)
		{
			try
			{
				// Same flow as SaveVehicleCustomer. Here item may be omitted, and then the
				// rescheduled entry takes a fresh original date.
				if (v.LiveInventoryId <= 0)
				{
					DiskCache.VehiclePushQueue.EnqueueAndReplaceIfDuplicate(new VehiclePushQueueItem()
					{
						DateScheduledFor = DateTime.Now.AddMinutes(1),
						OriginalScheduledDate = item?.OriginalScheduledDate ?? DateTime.Now.AddMinutes(1),
						MobileGuid = v.MobileGuid,
						LiveInventoryId = v.LiveInventoryId,
						SaveType = typeof(SaveVehicleDetailsRequest).FullName,
						DisplayName = "Vehicle Details"
					});
					DiskCache.VehiclePushQueue.RemoveItem(item);

					return null;
				}
				else
				{
					var ret = Call<SaveVehicleDetailsRequest, SaveVehicleResponse>(new SaveVehicleDetailsRequest()
					{
						LiveInventoryId = v.LiveInventoryId,
						Details = v.Details
					}).Item1;
					if (ret != null) DiskCache.VehiclePushQueue.RemoveItem(item);
					return ret;
				}
			}
			catch (Exception ex)
			{
				DiskCache.LogError("MobileService.SaveVehicleDetails", ex);
				return null;
			}
		}

		public static SaveVehicleResponse SaveVehicleDisclosures(Vehicle v, VehiclePushQueueItem item)
		{
			try
			{
				// Same rescheduling as the other vehicle saves, but for the disclosures part.
				if (v.LiveInventoryId <= 0)
				{
					DiskCache.VehiclePushQueue.EnqueueAndReplaceIfDuplicate(new VehiclePushQueueItem()
					{
						DateScheduledFor = DateTime.Now.AddMinutes(1),
						OriginalScheduledDate = item?.OriginalScheduledDate ?? DateTime.Now.AddMinutes(1),
						MobileGuid = v.MobileGuid,
						LiveInventoryId = v.LiveInventoryId,
						SaveType = typeof(SaveVehicleDisclosuresRequest).FullName,
						DisplayName = "Disclosures"
					});
					DiskCache.VehiclePushQueue.RemoveItem(item);

					return null;
				}
				else
				{
					var ret = Call<SaveVehicleDisclosuresRequest, SaveVehicleResponse>(new SaveVehicleDisclosuresRequest()
					{
						LiveInventoryId = v.LiveInventoryId,
						Disclosures = v.Disclosures
					}).Item1;
					if (ret != null) DiskCache.VehiclePushQueue.RemoveItem(item);
					return ret;
				}
			}
			catch (Exception ex)
			{
				DiskCache.LogError("MobileService.SaveVehicleDisclosuresRequest", ex);
				return null;
			}
		}

		public static SaveVehicleResponse SaveVehicleInspection(Vehicle v, VehiclePushQueueItem item)
		{
			try
			{
				if (v.LiveInventoryId <= 0)
				{
					DiskCache.VehiclePushQueue.EnqueueAndReplaceIfDuplicate(new VehiclePushQueueItem()
					{
						DateScheduledFor = DateTime.Now.AddMinutes(1),
						OriginalScheduledDate = item?.OriginalScheduledDate ?? DateTime.Now.AddMinutes(1),
						MobileGuid = v.MobileGuid,
						LiveInventoryId = v.LiveInventoryId,
						SaveType = typeof(SaveVehicleInspectionRequest).FullName,
						DisplayName = "Inspection"
					});
					DiskCache.VehiclePushQueue.RemoveItem(item);

					return null;
				}
				else
				{
					// All three inspections travel together in one request.
					var ret = Call<SaveVehicleInspectionRequest, SaveVehicleResponse>(new SaveVehicleInspectionRequest()
					{
						LiveInventoryId = v.LiveInventoryId,
						ExteriorInspection = v.ExteriorInspection,
						InteriorInspection = v.InteriorInspection,
						MechanicalInspection = v.MechanicalInspection
					}).Item1;
					if (ret != null) DiskCache.VehiclePushQueue.RemoveItem(item);
					return ret;
				}
			}
			catch (Exception ex)
			{
				DiskCache.LogError("MobileService.SaveVehicleInspection", ex);
				return null;
			}
		}

		public static void SaveVehiclePhoto(VehiclePushQueueItem item)
		{
			try
			{
				long liveInventoryId = 0;
				string tagName = string.Empty;
				string filePath = string.Empty;
				// AdditionalDetail is read as "id|tag|path". For example, "42|Front|photo.jpg"
				// gives id 42, tag "Front" and path "photo.jpg". Any other shape, or an id that
				// does not parse, leaves the id at 0 and the tag and path empty.
				if (!string.IsNullOrEmpty(item.AdditionalDetail))
				{
					if (item.AdditionalDetail.Contains("|"))
					{
						var items = item.AdditionalDetail.Split('|');
						if (items.Length == 3)
						{
							if (long.TryParse(items[0], out liveInventoryId))
							{
								tagName = items[1];
								filePath = items[2];
							}
						}
					}
				}

				// if we don't have a liveInventoryId we can't upload this
				if (liveInventoryId <= 0)
				{
					// try again
					var vehicle = DiskCache.VehicleEditCache.Get(item.MobileGuid, item.LiveInventoryId, true);
					// Falls back to the id of the cached edit copy of the vehicle, which may have
					// been assigned since the item was queued.
					if (vehicle != null && vehicle.LiveInventoryId > 0)
					{
						liveInventoryId = vehicle.LiveInventoryId;
					}
				}

				// if we still don't have a liveInventoryId we can't upload this
				if (liveInventoryId <= 0)
				{
					// Still no id: a copy of the item is queued with TimesFailed reset to 0, and
					// the RemoveItem after the branches drops the old item. If there is an id but
					// the tag or path is empty, nothing is uploaded and the item is simply
					// removed.
					DiskCache.VehiclePushQueue.EnqueueAndReplaceIfDuplicate(new VehiclePushQueueItem()
					{
						DateScheduledFor = DateTime.Now.AddMinutes(1),
						OriginalScheduledDate = item.OriginalScheduledDate,
						MobileGuid = item.MobileGuid,
						LiveInventoryId = item.LiveInventoryId,
						SaveType = typeof(SaveVehiclePhotoRequest).FullName,
						AdditionalDetail = item.AdditionalDetail ?? string.Empty,
						DisplayName = item.DisplayName,
						TimesFailed = 0
					});
				}
				else if (!string.IsNullOrEmpty(tagName) && !string.IsNullOrEmpty(filePath))
				{
					if (!Injection.IO.FileExists(filePath))
					{
						// The missing file is rebuilt from the path before "_shrank_". For
						// example, "IMG_shrank_1024_1024.jpg" gives "IMG" resized to 1024, and any
						// other name gives 500. A path without "_shrank_" makes Substring throw,
						// and that sends the item to the outer catch.
						string fullPath = filePath.Substring(0, filePath.IndexOf("_shrank_", StringComparison.OrdinalIgnoreCase));
						int size = filePath.Contains("_1024_1024") ? 1024 : 500;
						filePath = Injection.ImageProvider.ResizeAndRotateJpeg(fullPath, size, size);

						// Workaround to fix issue with this event firing before resized photo is saved to disk in some situations
						if (Injection.IO.FileExists(filePath.Replace("1024", "500")))
						{
							filePath = filePath.Replace("1024", "500");
						}
					}

					var info = Injection.IO.GetFileInfo(filePath);
					var uploadIdentifier = Guid.NewGuid().ToString();
					var bytes = Injection.IO.ReadAllBytes(info.FullName);
					var byteCount = bytes.Length;
					// Integer division is avoided so a partial last chunk is counted: 100,000
					// bytes gives 2.0001, which rounds up to 3.
					int numberOfChunks = (int)Math.Ceiling(byteCount / (double)PHOTO_CHUNK_SIZE);
					var retryCount = 10;
					bool success = false;
					var chunkIndexesToRetry = new List<int>();
					// The loop makes up to 10 passes. The first pass sends every chunk, and later
					// passes send only the indexes the service reported missing. The same
					// uploadIdentifier is reused across all passes.
					while (retryCount > 0 && !success)
					{
						int startAt = 0;
						int endAt = PHOTO_CHUNK_SIZE;
						int chunkIndex = 0;
						try
						{
							while (startAt < byteCount)
							{
								// Chunks that are not in the retry list are skipped, but their
								// offsets still advance, so each index keeps its byte range.
								if (chunkIndexesToRetry.Any() && !chunkIndexesToRetry.Contains(chunkIndex))
								{
									chunkIndex++;
									startAt = endAt;
									endAt = startAt + PHOTO_CHUNK_SIZE;
									continue;
								}
								var chunkRequest = new IXBENO.Mobile.Service.Models.Vehicle.SaveVehiclePhotoChunkRequest
								{
									LiveInventoryId = liveInventoryId,
									FileExtension = info.Extension,
									TagName = tagName,
									UniqueIdentifier = uploadIdentifier,
									ChunkIndex = chunkIndex,
									NumberOfChunks = numberOfChunks,
									Bytes = bytes.Skip(startAt).Take(PHOTO_CHUNK_SIZE).ToList()
								};
								// The chunk response is not checked. Missing chunks are found only
								// through the complete request that follows the loop.
								var chunkResponse = MobileService.
									Call<IXBENO.Mobile.Service.Models.Vehicle.SaveVehiclePhotoChunkRequest, IXBENO.Mobile.Service.Models.Vehicle.SaveVehiclePhotoChunkResponse>(chunkRequest);
								startAt = endAt;
								endAt = startAt + PHOTO_CHUNK_SIZE;
								chunkIndex++;
							}

							var completeRequest = new IXBENO.Mobile.Service.Models.Vehicle.CompleteChunkedUploadRequest()
							{
								LiveInventoryId = liveInventoryId,
								FileExtension = info.Extension,
								TagName = tagName,
								UniqueIdentifier = uploadIdentifier,
								TotalNumberOfChunks = numberOfChunks
							};
							var completeResponse = MobileService.Call<IXBENO.Mobile.Service.Models.Vehicle.CompleteChunkedUploadRequest, IXBENO.Mobile.Service.Models.Vehicle.CompleteChunkedUploadResponse>(completeRequest);

							// Success needs a successful complete call and no missing indexes. A
							// null list counts the same as an empty one.
							success = completeResponse.Item2 &&
												(completeResponse.Item1.ChunkIndexesMissing == null ||  !completeResponse.Item1.ChunkIndexesMissing.Any());
							if (!success)
							{
								retryCount--;
								// If the service reports failure with no missing indexes, the list
								// becomes empty, and the next pass resends every chunk.
								chunkIndexesToRetry = completeResponse.Item1.ChunkIndexesMissing ?? new List<int>();
							}
						}
						catch (Exception ex)
						{
							// An exception during a pass uses up a retry but keeps the previous
							// list of chunks to retry.
							DiskCache.LogError("MobileService.SaveVehiclePhoto for vehicle: " + item.AdditionalDetail, ex);
							success = false;
							retryCount--;
						}
					}
					// Throwing here sends the item to the outer catch, which schedules it again.
					if (!success) throw new Exception("The photo did not reach the service");
				}
				DiskCache.VehiclePushQueue.RemoveItem(item);
			}
			catch (Exception ex)
			{
				DiskCache.LogError("MobileService.SaveVehicleInspection", ex);
				// Each reschedule carries TimesFailed plus one. An item starting at 0 is tried up
				// to 21 times, and it is dropped when the attempt made with TimesFailed 20 fails.
				if (item.TimesFailed < 20)
				{
					DiskCache.VehiclePushQueue.EnqueueAndReplaceIfDuplicate(new VehiclePushQueueItem()
					{
						DateScheduledFor = DateTime.Now.AddMinutes(1),
						OriginalScheduledDate = item.OriginalScheduledDate,
						MobileGuid = item.MobileGuid,
						LiveInventoryId = item.LiveInventoryId,
						SaveType = typeof(SaveVehiclePhotoRequest).FullName,
						AdditionalDetail = item.AdditionalDetail ?? string.Empty,
						DisplayName = item.DisplayName,
						TimesFailed = item.TimesFailed + 1
					});
				}
				else
				{
					DiskCache.VehiclePushQueue.RemoveItem(item);
				}
			}
		}

		/// <summary>Calls the webservice method for request class type. Picks the service method based on the type of 'T'</summary>
		/// <param name="request">The request.</param>
		/// <typeparam name="T">Request type</typeparam>
		/// <typeparam name="U">Response Type</typeparam>
		/// <returns>the response from the WS</returns>
		static Tuple<U, bool, string> Call<T, U>(T request)
		{
			// The defaults are a 10 s first wait and a 60 s second wait, and the request types
			// below change them. The method is matched by comparing full type names.
			var url = MobileServiceUrl;
			string serviceMethodName = string.Empty;
			int waitSeconds = 10;
			int retrySeconds = 60;

			#region determine type/method to call from type of request passed in
			if (typeof(T).FullName == typeof(SaveNewVehicleRequest).FullName)
			{
				serviceMethodName = "SaveNewVehicle";
			}
			else if (typeof(T).FullName == typeof(SaveVehicleCustomerRequest).FullName)
			{
				serviceMethodName = "SaveVehicleCustomer";
			}
			else if (typeof(T).FullName == typeof(SaveVehicleDetailsRequest).FullName)
			{
				serviceMethodName = "SaveVehicleDetails";
			}
			else if (typeof(T).FullName == typeof(SaveVehicleDisclosuresRequest).FullName)
			{
				serviceMethodName = "SaveVehicleDisclosures";
			}
			else if (typeof(T).FullName == typeof(SaveVehicleInspectionRequest).FullName)
			{
				serviceMethodName = "SaveVehicleInspection";
			}
			else if (typeof(T).FullName == typeof(LoginRequest).FullName)
			{
				serviceMethodName = "Login";
			}
			else if (typeof(T).FullName == typeof(ErrorReportRequest).FullName)
			{
				serviceMethodName = "ErrorReport";
			}
			else if (typeof(T).FullName == typeof(DecodeDataCacheRequest).FullName)
			{
				// With a debugger attached, decode data requests go to the local service address
				// instead of the one chosen by Environment.
				if (Debugger.IsAttached)
				{
					url = SERVICE_LOCAL;
				}
				serviceMethodName = "GetDecodeData";
			}
			else if (typeof(T).FullName == typeof(LoadVehiclesRequest).FullName)
			{
				serviceMethodName = "LoadVehicles";
			}
			else if (typeof(T).FullName == typeof(LoadVehicleRequest).FullName)
			{
				serviceMethodName = "LoadVehicle";
			}
			else if (typeof(T).FullName == typeof(LoadCachedAppraisalLookupsRequest).FullName)
			{
				serviceMethodName = "LoadCachedAppraisalLookups";
			}
			else if (typeof(T).FullName == typeof(SaveVehiclePhotoRequest).FullName)
			{
				serviceMethodName = "SaveVehiclePhoto";
				waitSeconds = 45; // this can take longer so waitSeconds is the point where we dig in and wait up to retrySeconds, then give up
				retrySeconds = 240;
			}
			else if (typeof(T).FullName == typeof(LoadValidTestersRequest).FullName)
			{
				serviceMethodName = "LoadValidTesters";
				waitSeconds = 30;
				retrySeconds = 60;
				// all testers are defined on production, even if this request would go to staging
				url = SERVICE_PROD;
			}
			else if (typeof(T).FullName == typeof(AuctionBidInfoRequest).FullName)
			{
				serviceMethodName = "LoadAuctionBidSummary";
			}
			else if (typeof(T).FullName == typeof(MobileLaunchAuctionRequest).FullName)
			{
				waitSeconds = 45;
				retrySeconds = 240;
				serviceMethodName = "MobileLaunchAuction";
			}
			else if (typeof(T).FullName == typeof(SaveVehiclePhotoChunkRequest).FullName)
			{
				waitSeconds = 30;
				retrySeconds = 60;
				serviceMethodName = "SaveVehiclePhotoChunk";
			}
			else if (typeof(T).FullName == typeof(CompleteChunkedUploadRequest).FullName)
			{
				waitSeconds = 30;
				retrySeconds = 60;
				serviceMethodName = "CompleteChunkedUpload";
			}
			else if (typeof(T).FullName == typeof(BookAuctionRequest).FullName)
			{
				waitSeconds = 30;
				retrySeconds = 60;
				serviceMethodName = "BookAuction";
			}
			#endregion

			// An unknown request type throws here, before the try, so the exception reaches the
			// public method's own catch instead of coming back as a failed tuple.
			if (string.IsNullOrEmpty(serviceMethodName))
			{
				Debugger.Break();
				throw new ArgumentException("Unhandled type " + typeof(T).FullName + " in MobileService.Call()");
			}

			string jsonResponse = null;

			try
			{
				HttpClient httpClient = new HttpClient(new ModernHttpClient.NativeMessageHandler());
				httpClient.BaseAddress = new Uri(url);
				// HttpClient.Timeout counts from the start of the request. With the defaults, the
				// request is cancelled after about 60 s, before the 10 + 60 s of waiting run out,
				// and the faulted task then makes task.Result throw into the catch.
				httpClient.Timeout = TimeSpan.FromSeconds(retrySeconds);

				System.Net.Http.HttpResponseMessage response = null;

				bool isEncrypted = IXBENO.Mobile.Service.Models.RequestResponseFormats.IsEncryptedRequest(typeof(T));
				bool isCompressed = IXBENO.Mobile.Service.Models.RequestResponseFormats.IsCompressedRequest(typeof(T));
				string formatted = null;
				// Whether the payload is compressed and encrypted depends on the request type.
				// When both apply, the JSON is compressed first and then encrypted.
				if (isEncrypted && isCompressed)
				{
					formatted = request.ToJson().Compress().DefaultEncrypt();
				}
				else if (isEncrypted)
				{
					formatted = request.ToJson().DefaultEncrypt();
				}
				else if (isCompressed)
				{
					formatted = request.ToJson().Compress();
				}
				else
				{
					formatted = request.ToJson();
				}

				// The formatted payload is sent as a string inside a BaseRequest envelope together
				// with the token, and the envelope is serialized to JSON once more.
				var uploadRequest = new IXBENO.Mobile.Service.Models.BaseRequest<T>()
				{
					Token = LoginToken,
					Payload = formatted
				}.ToJson();
				HttpContent content = new StringContent(uploadRequest, Encoding.UTF8, "application/json");
				var task = httpClient.PostAsync(serviceMethodName, content);

				// Wait blocks the calling thread. The first timeout is logged only when a debugger
				// is attached, and the second wait gives the request one more chance before it is
				// abandoned.
				if (!task.Wait(TimeSpan.FromSeconds(waitSeconds)))
				{
					if (Debugger.IsAttached)
					{
						DiskCache.LogError("Waiting longer than " + waitSeconds + " seconds in MobileService.Call (" + typeof(T).Name +
								  "). Will wait another " + retrySeconds + " before giving up.");
					}
					if (!task.Wait(TimeSpan.FromSeconds(retrySeconds)))
					{
						// Timeouts of error reports are not logged, so a failing upload does not
						// produce a new error to upload.
						if (typeof(T).FullName != typeof(ErrorReportRequest).FullName) DiskCache.LogError("Waiting longer than " + retrySeconds + " seconds in MobileService.Call (" + typeof(T).Name + "). Giving up on life.");
						throw new TimeoutException("MobileService.Call<" + typeof(T).Name + ">() Timeout.");
					}
				}

				response = task.Result;
				jsonResponse = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();

				var responseModel = jsonResponse.FromJson<IXBENO.Mobile.Service.Models.BaseResponse<U>>();

				// The response format is also chosen by the request type T. Decryption runs before
				// decompression, the reverse of how the request was built.
				bool isEncryptedResponse = IXBENO.Mobile.Service.Models.RequestResponseFormats.IsEncryptedResponse(typeof(T));
				bool isCompressedResponse = IXBENO.Mobile.Service.Models.RequestResponseFormats.IsCompressedResponse(typeof(T));

				string json;
				if (isEncryptedResponse && isCompressedResponse)
				{
					json = responseModel.Payload.DefaultDecrypt().Decompress();
				}
				else if (isEncryptedResponse)
				{
					json = responseModel.Payload.DefaultDecrypt();
				}
				else if (isCompressedResponse)
				{
					json = responseModel.Payload.Decompress();
				}
				else
				{
					json = responseModel.Payload;
				}

				// A service failure that carries a message is logged, and the payload is still
				// parsed and returned with IsSuccess false. A failure without a message is not
				// logged.
				if (!responseModel.IsSuccess && !string.IsNullOrEmpty(responseModel.Message))
				{
					Error<T>(new Exception($"Service error in Call<{typeof(T).Name}>:\nRequest:\n{formatted}\nMessage:\n{responseModel.Message}"),
							 jsonResponse);
				}
				return new Tuple<U, bool, string>(json.FromJson<U>(), responseModel.IsSuccess, responseModel.Message);
			}
			catch (Exception e)
			{
				// Any exception in the exchange becomes a tuple of default(U), false and the
				// exception message.
				Error<T>(e, jsonResponse);
				return new Tuple<U, bool, string>(default(U), false, e.Message);
			}
		}

		#region error catching and logging
		/// <summary>Handles an error in the Call method</summary>
		/// <param name="error">The error object.</param>
		/// <param name="response">The actual response after calling.</param>
		/// <typeparam name="T">Requested type</typeparam>
		static void Error<T>(Exception error, string response)
		{
			// Logs the inner exception when there is one, otherwise the error itself, together
			// with the raw response text.
			if (typeof(T).FullName != typeof(ErrorReportRequest).FullName)
			{
				DiskCache.LogError((error.InnerException ?? error), "\nfor requestType " + typeof(T).FullName +
					"\nwith response:\n" + (response ?? "null"));
			}
		}
		#endregion
	}
}
