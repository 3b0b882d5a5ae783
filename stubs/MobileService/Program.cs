// Stand-in for the mobile web service that the app calls at …/Services/Mobile.svc/METHOD (qa.ws.vehicle-service.example,
// ws.vehicle-service.example), which can't be had here. It speaks the app's envelope (BaseRequest in, BaseResponse out),
// encoded per RequestResponseFormats with the app's own code, and works from data.json beside it (users, testers, the store's
// lookups, decode data) and a folder (--store DIR) that keeps what the app saves. Bids from other dealers arrive on POST /Bids.
// The app reaches it through its HTTP proxy setting, so requests come in proxy form: it routes on the path only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IXBENO.Mobile;
using IXBENO.Mobile.Droid.Helpers;
using IXBENO.Mobile.Service.Models;
using IXBENO.Mobile.Service.Models.Auction;
using IXBENO.Mobile.Service.Models.AuctionBidInfo;
using IXBENO.Mobile.Service.Models.DecodeCache;
using IXBENO.Mobile.Service.Models.Vehicle;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace IXBENO.Stubs.MobileService
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			Build(args).Run();
		}

		/// <summary>The service, not yet started: --urls as usual, --store DIR for what the app saves.</summary>
		public static WebApplication Build(string[] args)
		{
			Injection.Encryption = new EncryptionProvider();
			var builder = WebApplication.CreateBuilder(args);
			builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
			var service = new Service(builder.Configuration["store"] ?? Path.Combine(Path.GetTempPath(), "IXBENO.MobileService"),
				File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")).FromJson<Data>());
			var app = builder.Build();
			app.MapPost("/Services/Mobile.svc/{method}", async (string method, HttpRequest request) =>
				Results.Text(service.Call(method, await new StreamReader(request.Body).ReadToEndAsync(), "http://" + request.Host).ToJson(), "application/json"));
			app.MapPost("/Bids", async (HttpRequest request) => service.PlaceBid((await new StreamReader(request.Body).ReadToEndAsync()).FromJson<Bid>()));
			app.MapGet("/Photos/{id:long}/{file}", (long id, string file) =>
			{
				var path = Path.Combine(service.Folder("photos", id.ToString()), Path.GetFileName(file));
				return File.Exists(path) ? Results.File(path, path.EndsWith(".png") ? "image/png" : "image/jpeg") : Results.NotFound();
			});
			return app;
		}
	}

	public class Data
	{
		public List<User> Users { get; set; }
		public List<ValidTester> ValidTesters { get; set; }
		public List<Store> Stores { get; set; }
		public List<DecodeRow> DecodeData { get; set; }
	}

	public class User
	{
		public int UserId { get; set; }
		public string UserName { get; set; }
		public string Password { get; set; }
		public int StoreId { get; set; }
	}

	public class Store
	{
		public int StoreId { get; set; }
		public string Name { get; set; }
		public int ProvinceId { get; set; }
		public string Province { get; set; }
		public LoadCachedAppraisalLookupsResponse Lookups { get; set; }
	}

	/// <summary>One decode group: the vehicles (styles) that its squished VINs match, their transmissions and equipment.</summary>
	public class DecodeRow
	{
		public string Key { get; set; }
		public string Country { get; set; }
		public int Year { get; set; }
		public List<DecodeVehicleData> Vehicles { get; set; }
		public List<DecodeTransmissionData> Transmissions { get; set; }
		public List<string> Equipment { get; set; }
	}

	public class Auction
	{
		public MobileLaunchAuctionRequest Launch { get; set; }
		public DateTime Ends { get; set; }
		public List<Bid> Bids { get; set; } = new List<Bid>();
		public string BookedTo { get; set; }
		public int BookedAmount { get; set; }
	}

	/// <summary>A bid from another dealer, as POST /Bids takes it: {"LiveInventoryId":…,"Dealer":"…","Amount":…}.</summary>
	public class Bid
	{
		public long LiveInventoryId { get; set; }
		public string Dealer { get; set; }
		public int Amount { get; set; }
		public DateTime Time { get; set; }
		public bool Accepted { get; set; }
	}

	public class Service
	{
		readonly object _lock = new object();
		readonly string _store;
		readonly Data _data;
		readonly Dictionary<string, Func<BaseRequest<object>, string, BaseResponse<object>>> _methods = new Dictionary<string, Func<BaseRequest<object>, string, BaseResponse<object>>>(StringComparer.OrdinalIgnoreCase);

		public Service(string store, Data data)
		{
			_store = store;
			_data = data;
			On<LoadValidTestersRequest>("LoadValidTesters", true, (r, u, host) => new LoadValidTestersResponse { ValidUserNames = _data.ValidTesters });
			On<LoginRequest>("Login", true, (r, u, host) => Login(r, u));
			On<ErrorReportRequest>("ErrorReport", true, (r, u, host) =>
			{
				Write(Path.Combine(Folder("errors"), DateTime.Now.ToString("yyyyMMdd-HHmmss-fffffff") + ".json"), r);
				return new ErrorReportResponse { ErrorReceived = true };
			});
			On<LoadCachedAppraisalLookupsRequest>("LoadCachedAppraisalLookups", false, (r, u, host) => StoreOf(r.StoreID).Lookups);
			On<DecodeDataCacheRequest>("GetDecodeData", false, (r, u, host) => GetDecodeData(r));
			On<LoadVehiclesRequest>("LoadVehicles", false, (r, u, host) =>
				new LoadVehiclesResponse { Vehicles = Vehicles(u).OrderByDescending(v => v.Details?.ServerCreatedDate).Select(Out).ToList() });
			On<LoadVehicleRequest>("LoadVehicle", false, (r, u, host) =>
			{
				var found = r.LiveInventoryId > 0
					? Vehicles(u).FirstOrDefault(v => v.LiveInventoryId == r.LiveInventoryId)
					: Vehicles(u).FirstOrDefault(v => !string.IsNullOrEmpty(r.VIN) && string.Equals(v.Details?.Vin?.Trim(), r.VIN.Trim(), StringComparison.OrdinalIgnoreCase));
				return new LoadVehicleResponse { Vehicle = found == null ? null : Out(found) };
			});
			On<SaveNewVehicleRequest>("SaveNewVehicle", false, (r, u, host) => SaveNewVehicle(r.Vehicle, u));
			On<SaveVehicleCustomerRequest>("SaveVehicleCustomer", false, (r, u, host) => Change(u, r.LiveInventoryId, v => v.Customer = r.Customer));
			On<SaveVehicleDetailsRequest>("SaveVehicleDetails", false, (r, u, host) => Change(u, r.LiveInventoryId, v =>
			{
				var details = r.Details ?? new VehicleDetails();
				details.ServerCreatedDate = v.Details.ServerCreatedDate;
				v.Details = details;
			}));
			On<SaveVehicleDisclosuresRequest>("SaveVehicleDisclosures", false, (r, u, host) => Change(u, r.LiveInventoryId, v => v.Disclosures = r.Disclosures));
			On<SaveVehicleInspectionRequest>("SaveVehicleInspection", false, (r, u, host) => Change(u, r.LiveInventoryId, v =>
			{
				v.InteriorInspection = r.InteriorInspection;
				v.ExteriorInspection = r.ExteriorInspection;
				v.MechanicalInspection = r.MechanicalInspection;
			}));
			On<SaveVehiclePhotoRequest>("SaveVehiclePhoto", false, (r, u, host) =>
				new SaveVehiclePhotoResponse { Uploaded = AddPhoto(u, r.LiveInventoryId, r.TagName, r.FileExtension, r.PhotoStream.ToArray(), host) });
			On<SaveVehiclePhotoChunkRequest>("SaveVehiclePhotoChunk", false, (r, u, host) =>
			{
				Find(u, r.LiveInventoryId);
				File.WriteAllBytes(Path.Combine(Folder("chunks", Guid.Parse(r.UniqueIdentifier).ToString("N")), r.ChunkIndex.ToString()), r.Bytes.ToArray());
				return new SaveVehiclePhotoChunkResponse { Success = true, Response = "Chunk " + r.ChunkIndex + " of " + r.NumberOfChunks + " kept" };
			});
			On<CompleteChunkedUploadRequest>("CompleteChunkedUpload", false, (r, u, host) => CompleteChunkedUpload(r, u, host));
			On<MobileLaunchAuctionRequest>("MobileLaunchAuction", false, (r, u, host) => LaunchAuction(r, u));
			On<AuctionBidInfoRequest>("LoadAuctionBidSummary", false, (r, u, host) =>
			{
				var vehicle = Find(u, r.LiveInventoryId);
				var auction = AuctionOf(r.LiveInventoryId);
				return new AuctionBidInfoResponse
				{
					BidSummaryData = auction == null ? new MobileAuctionBidSummaryDataDto { AuctionStatus = MobileAuctionStatuses.NotLaunched.ToString(), TimeRemaining = "Not launched", IsBookingTimeExpired = true, Bids = new List<MobileAuctionBidDto>() } : Summary(auction),
					StatusInfo = StatusOf(vehicle, auction),
					AvailableActions = new AvailableActionsDto { BookAuction = auction != null && CanBook(auction) }
				};
			});
			On<BookAuctionRequest>("BookAuction", false, (r, u, host) =>
			{
				Find(u, r.LiveInventoryId);
				var auction = AuctionOf(r.LiveInventoryId);
				if (auction == null || !CanBook(auction))
				{
					return new BookAuctionResponse { Success = false, Response = "The vehicle can't be booked: it has no auction with a bid that may still be booked." };
				}
				var high = auction.Bids.Last(b => b.Accepted);
				auction.BookedTo = high.Dealer;
				auction.BookedAmount = high.Amount;
				Write(AuctionFile(r.LiveInventoryId), auction);
				return new BookAuctionResponse { Success = true, Response = "Booked to " + high.Dealer + " for " + Money(high.Amount) };
			});
		}

		/// <summary>Registers a method of the app's MobileService.Call: the payload is decoded and the answer encoded as
		/// RequestResponseFormats says for TRequest. Unless open, the call needs the token of a login.</summary>
		void On<TRequest>(string method, bool open, Func<TRequest, User, string, object> work)
		{
			_methods[method] = (envelope, host) =>
			{
				var user = UserOf(envelope.Token);
				if (!open && user == null)
				{
					return new BaseResponse<object> { IsSuccess = false, Message = "Not logged in: the token is missing or unknown. Please log in again." };
				}
				var json = envelope.Payload;
				if (RequestResponseFormats.IsEncryptedRequest(typeof(TRequest)))
					json = json.DefaultDecrypt();
				if (RequestResponseFormats.IsCompressedRequest(typeof(TRequest)))
					json = json.Decompress();
				var answer = work(json.FromJson<TRequest>(), user, host).ToJson();
				if (RequestResponseFormats.IsCompressedResponse(typeof(TRequest)))
					answer = answer.Compress();
				if (RequestResponseFormats.IsEncryptedResponse(typeof(TRequest)))
					answer = answer.DefaultEncrypt();
				return new BaseResponse<object> { IsSuccess = true, Payload = answer };
			};
		}

		public BaseResponse<object> Call(string method, string body, string host)
		{
			lock (_lock)
			{
				try
				{
					if (!_methods.ContainsKey(method))
					{
						return new BaseResponse<object> { IsSuccess = false, Message = "Unknown method " + method };
					}
					return _methods[method](body.FromJson<BaseRequest<object>>(), host);
				}
				catch (Exception ex)
				{
					return new BaseResponse<object> { IsSuccess = false, Message = ex.Message };
				}
			}
		}

		public IResult PlaceBid(Bid bid)
		{
			lock (_lock)
			{
				var auction = AuctionOf(bid.LiveInventoryId);
				if (auction == null || !IsOpen(auction))
				{
					return Results.Conflict("Vehicle " + bid.LiveInventoryId + " has no open auction.");
				}
				var high = auction.Bids.LastOrDefault(b => b.Accepted);
				bid.Time = DateTime.Now;
				bid.Accepted = bid.Amount >= auction.Launch.StartBid && (high == null || bid.Amount > high.Amount);
				auction.Bids.Add(bid);
				Write(AuctionFile(bid.LiveInventoryId), auction);
				return Results.Text(bid.ToJson(), "application/json");
			}
		}

		LoginResponse Login(LoginRequest r, User remembered)
		{
			var user = r.Username == null && r.Password == null
				? remembered
				: _data.Users.FirstOrDefault(u => string.Equals(u.UserName, r.Username?.Trim(), StringComparison.OrdinalIgnoreCase) &&
												  r.Password != null && u.Password == r.Password.DefaultDecrypt());
			if (user == null)
			{
				return new LoginResponse
				{
					IsAuthenticated = false,
					AuthenticationResponse = r.Username == null ? "Your login has expired. Please log in again." : "The email address or password is incorrect."
				};
			}
			var sessions = Sessions();
			var token = user == remembered ? r.Token : Guid.NewGuid().ToString("N");
			sessions[token] = user.UserId;
			Write(Path.Combine(Folder(), "sessions.json"), sessions);
			var store = StoreOf(user.StoreId);
			return new LoginResponse
			{
				IsAuthenticated = true,
				AuthenticationResponse = "Welcome, " + user.UserName,
				AuthToken = token,
				UserName = user.UserName,
				UserId = user.UserId,
				StoreId = user.StoreId,
				StoreProvinceId = store.ProvinceId,
				StoreProvince = store.Province
			};
		}

		/// <summary>For each year asked, the decode groups of that year as LoginPage stores them, compressed: keyed by the
		/// group's key, the vehicles (whose SQV lists the squished VINs), the transmissions and the equipment.</summary>
		DecodeDataCacheResponse GetDecodeData(DecodeDataCacheRequest r)
		{
			var rows = _data.DecodeData.Where(d => string.Equals(d.Country, r.CountryCode, StringComparison.OrdinalIgnoreCase)).ToList();
			Func<Func<DecodeRow, object>, List<KeyValuePair<int, string>>> perYear = select =>
				r.Years.Select(y => new KeyValuePair<int, string>(y, rows.Where(d => d.Year == y).Select(select).ToList().ToJson().Compress())).ToList();
			return new DecodeDataCacheResponse
			{
				CompressedVehicleCache = perYear(d => new KeyValuePair<string, List<DecodeVehicleData>>(d.Key, d.Vehicles)),
				CompressedTransmissionCache = perYear(d => new KeyValuePair<string, List<DecodeTransmissionData>>(d.Key, d.Transmissions)),
				CompressedEquipmentCache = perYear(d => new KeyValuePair<string, DecodeEquipmentData>(d.Key, new DecodeEquipmentData { EQ = d.Equipment }))
			};
		}

		SaveVehicleResponse SaveNewVehicle(Vehicle vehicle, User user)
		{
			// the upload queue may send the same new vehicle again: it is known by its MobileGuid
			var known = Vehicles(user).FirstOrDefault(v => !string.IsNullOrEmpty(vehicle.MobileGuid) && v.MobileGuid == vehicle.MobileGuid);
			if (known == null)
			{
				vehicle.LiveInventoryId = Directory.GetFiles(Folder("vehicles"), "*.json", SearchOption.AllDirectories)
					.Select(f => long.Parse(Path.GetFileNameWithoutExtension(f))).DefaultIfEmpty(500000).Max() + 1;
				vehicle.Details = vehicle.Details ?? new VehicleDetails();
				vehicle.Details.ServerCreatedDate = DateTime.Now;
				// photos, bids and the auction are the service's: only what reaches it counts
				vehicle.VehiclePhotos = new List<VehiclePhoto>();
				vehicle.BidSummaryData = null;
				vehicle.AuctionDetails = null;
				Write(VehicleFile(user, vehicle.LiveInventoryId), vehicle);
			}
			return new SaveVehicleResponse { Vehicle = Out(known ?? vehicle), VehicleSelected = true, Response = "Saved" };
		}

		/// <summary>Replaces one part of the stored vehicle and answers with the vehicle.</summary>
		SaveVehicleResponse Change(User user, long liveInventoryId, Action<Vehicle> change)
		{
			var vehicle = Find(user, liveInventoryId);
			change(vehicle);
			Write(VehicleFile(user, liveInventoryId), vehicle);
			return new SaveVehicleResponse { Vehicle = Out(vehicle), VehicleSelected = true, Response = "Saved" };
		}

		CompleteChunkedUploadResponse CompleteChunkedUpload(CompleteChunkedUploadRequest r, User user, string host)
		{
			var folder = Folder("chunks", Guid.Parse(r.UniqueIdentifier).ToString("N"));
			var missing = Enumerable.Range(0, r.TotalNumberOfChunks).Where(i => !File.Exists(Path.Combine(folder, i.ToString()))).ToList();
			if (missing.Any())
			{
				return new CompleteChunkedUploadResponse { Success = false, ChunkIndexesMissing = missing, Response = missing.Count + " chunks missing" };
			}
			var bytes = Enumerable.Range(0, r.TotalNumberOfChunks).SelectMany(i => File.ReadAllBytes(Path.Combine(folder, i.ToString()))).ToArray();
			var photo = AddPhoto(user, r.LiveInventoryId, r.TagName, r.FileExtension, bytes, host);
			Directory.Delete(folder, true);
			return new CompleteChunkedUploadResponse { Success = true, ChunkIndexesMissing = new List<int>(), Response = photo.PhotoUrl };
		}

		/// <summary>Keeps the picture and puts it on the vehicle under its tag (a tag's earlier photo is replaced), at a URL
		/// on the app's host of this service.</summary>
		VehiclePhoto AddPhoto(User user, long liveInventoryId, string tagName, string extension, byte[] bytes, string host)
		{
			var vehicle = Find(user, liveInventoryId);
			var lookups = StoreOf(user.StoreId).Lookups;
			var photos = vehicle.VehiclePhotos ?? new List<VehiclePhoto>();
			var id = photos.Select(p => p.IXBENOVehiclePhotoId).DefaultIfEmpty(0).Max() + 1;
			var file = id + (extension != null && System.Text.RegularExpressions.Regex.IsMatch(extension, "^\\.[A-Za-z0-9]+$") ? extension.ToLowerInvariant() : ".jpg");
			File.WriteAllBytes(Path.Combine(Folder("photos", liveInventoryId.ToString()), file), bytes);
			var photo = new VehiclePhoto
			{
				Name = tagName,
				Type = (lookups.StorePhotoTags_Required.Any(t => t.Value == tagName) ? MobileVehiclePhotoType.Required
					: lookups.StorePhotoTags_Optional.Any(t => t.Value == tagName) ? MobileVehiclePhotoType.Optional
					: lookups.StorePhotoTags_VisualInspection.Any(t => t.Value == tagName) ? MobileVehiclePhotoType.VisualInspection
					: MobileVehiclePhotoType.AllAdditional).ToString(),
				IXBENOVehiclePhotoId = id,
				PhotoUrl = host + "/Photos/" + liveInventoryId + "/" + file
			};
			photos.RemoveAll(p => p.Name == tagName);
			photos.Add(photo);
			vehicle.VehiclePhotos = photos;
			Write(VehicleFile(user, liveInventoryId), vehicle);
			return photo;
		}

		MobileLaunchAuctionResponse LaunchAuction(MobileLaunchAuctionRequest r, User user)
		{
			var vehicle = Find(user, r.LiveInventoryId);
			var auction = AuctionOf(r.LiveInventoryId);
			if (auction != null && (IsOpen(auction) || auction.BookedTo != null))
			{
				return new MobileLaunchAuctionResponse { StatusInfo = StatusOf(vehicle, auction), success = false, messageInfo = "The vehicle is already on auction or booked." };
			}
			if (r.AuctionLengthInMinutes <= 0)
			{
				return new MobileLaunchAuctionResponse { StatusInfo = StatusOf(vehicle, auction), success = false, messageInfo = "Please choose the length of the auction." };
			}
			auction = new Auction { Launch = r, Ends = DateTime.Now.AddMinutes(r.AuctionLengthInMinutes) };
			Write(AuctionFile(r.LiveInventoryId), auction);
			vehicle.AuctionDetails = new MobileAuctionDetails
			{
				TireConditionText = r.TiresOverallCondition,
				AuctionLengthInMinutes = r.AuctionLengthInMinutes,
				Comments = r.Comments,
				ArrivalDate = r.ExpectedDate,
				Holdback = r.Holdback,
				StartBid = r.StartBid,
				MobileAuctionGroup = r.MobileAuctionGroup
			};
			Write(VehicleFile(user, r.LiveInventoryId), vehicle);
			return new MobileLaunchAuctionResponse { StatusInfo = StatusOf(vehicle, auction), success = true, messageInfo = "The auction is launched." };
		}

		static bool IsOpen(Auction a) => a.BookedTo == null && DateTime.Now < a.Ends;

		/// <summary>A bid may be booked while the auction runs and for a day after it ends.</summary>
		static bool CanBook(Auction a) => a.BookedTo == null && a.Bids.Any(b => b.Accepted) && DateTime.Now < a.Ends.AddDays(1);

		static string Money(int amount) => "$" + amount.ToString("N0", System.Globalization.CultureInfo.InvariantCulture);

		static MobileAuctionBidDto BidDto(Bid b) => new MobileAuctionBidDto
		{
			bidDate = b.Time.ToString("yyyy-MM-dd HH:mm:ss.fff"),
			bidAmount = Money(b.Amount),
			bidUser = b.Dealer,
			bidStatus = b.Accepted ? "Accepted" : "Below the start bid or the high bid",
			bidAccepted = b.Accepted,
			bidType = "Bid",
			bidSource = "Dealer"
		};

		static MobileAuctionBidSummaryDataDto Summary(Auction a)
		{
			var left = IsOpen(a) ? (long)(a.Ends - DateTime.Now).TotalSeconds : 0;
			var high = a.Bids.LastOrDefault(b => b.Accepted);
			return new MobileAuctionBidSummaryDataDto
			{
				IsLiveNetAuction = true,
				IsMyBuyGroup = a.Launch.MobileAuctionGroup == MobileAuctionGroup.MyBuyGroup.ToString(),
				IsBooked = a.BookedTo != null,
				AuctionStatus = (IsOpen(a) ? MobileAuctionStatuses.Open : MobileAuctionStatuses.Complete).ToString(),
				TimeRemaining = a.BookedTo != null ? "Booked to " + a.BookedTo + " for " + Money(a.BookedAmount)
					: left > 0 ? TimeSpan.FromSeconds(left).ToString("hh\\:mm\\:ss") : "Auction ended",
				TimeRemainingInSeconds = left,
				IsBookingTimeExpired = a.BookedTo == null && !IsOpen(a) && !CanBook(a),
				Bids = a.Bids.AsEnumerable().Reverse().Select(BidDto).ToList(),
				HighMaxBid = high == null ? null : BidDto(high)
			};
		}

		static MobileVehicleStatusInfo StatusOf(Vehicle v, Auction a)
		{
			var status = a == null ? "Open"
				: a.BookedTo != null ? "Booked"
				: IsOpen(a) ? "On Auction"
				: CanBook(a) ? "Auction Ended" : "No Sale";
			return new MobileVehicleStatusInfo
			{
				Status = status,
				DisplayStatus = status,
				VinStatus = (a?.BookedTo != null ? MobileDispositionCodes.MobileVinStatus.Sold
					: v.Customer == null ? MobileDispositionCodes.MobileVinStatus.Active : MobileDispositionCodes.MobileVinStatus.Appraisal).ToString(),
				DispositionCode = status == "Booked" ? MobileDispositionCodes.MobileActiveCode.Sold.ToString()
					: status == "On Auction" ? MobileDispositionCodes.MobileActiveCode.LiveNet.ToString()
					: status == "Auction Ended" ? MobileDispositionCodes.MobileActiveCode.Holding.ToString() : string.Empty,
				IsEditable = status == "Open" || status == "No Sale"
			};
		}

		/// <summary>The vehicle as it goes out: its status, auction and thumbnail as they are now.</summary>
		Vehicle Out(Vehicle v)
		{
			var auction = AuctionOf(v.LiveInventoryId);
			v.Details = v.Details ?? new VehicleDetails();
			v.Details.StatusInfo = StatusOf(v, auction);
			v.Details.Status = v.Details.StatusInfo.DisplayStatus;
			v.Details.ThumbnailVehiclePhotoUrl = v.VehiclePhotos?.FirstOrDefault()?.PhotoUrl ?? string.Empty;
			v.BidSummaryData = auction == null ? null : Summary(auction);
			return v;
		}

		public string Folder(params string[] parts)
		{
			var folder = Path.Combine(new[] { _store }.Concat(parts).ToArray());
			Directory.CreateDirectory(folder);
			return folder;
		}

		// Written beside and moved in place, so a reader never sees half a file.
		static void Write(string path, object o)
		{
			var temporary = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
			File.WriteAllText(temporary, o.ToJson());
			File.Move(temporary, path, true);
		}

		static T Read<T>(string path) where T : class => File.Exists(path) ? File.ReadAllText(path).FromJson<T>() : null;

		Dictionary<string, int> Sessions() => Read<Dictionary<string, int>>(Path.Combine(Folder(), "sessions.json")) ?? new Dictionary<string, int>();

		User UserOf(string token) =>
			token != null && Sessions().TryGetValue(token, out var userId) ? _data.Users.FirstOrDefault(u => u.UserId == userId) : null;

		Store StoreOf(int storeId) => _data.Stores.FirstOrDefault(s => s.StoreId == storeId) ?? throw new InvalidOperationException("No store " + storeId);

		string VehicleFile(User user, long liveInventoryId) => Path.Combine(Folder("vehicles", user.StoreId.ToString()), liveInventoryId + ".json");

		List<Vehicle> Vehicles(User user) => Directory.GetFiles(Folder("vehicles", user.StoreId.ToString()), "*.json").Select(f => Read<Vehicle>(f)).ToList();

		Vehicle Find(User user, long liveInventoryId) =>
			Read<Vehicle>(VehicleFile(user, liveInventoryId)) ?? throw new InvalidOperationException("The store has no vehicle " + liveInventoryId);

		string AuctionFile(long liveInventoryId) => Path.Combine(Folder("auctions"), liveInventoryId + ".json");

		Auction AuctionOf(long liveInventoryId) => Read<Auction>(AuctionFile(liveInventoryId));
	}
}
