/*
 * Decides, for each request type, whether a service call's request body and its reply are
 * encrypted, compressed, both or neither. A static table keyed by the request's Type holds a pair
 * of settings, the request side first and the response side second. Each of the four query methods
 * reads one side and tests one property. The two properties are independent:
 * EncryptedAndCompressed counts as encrypted and also as compressed, so a caller asks each
 * question separately. The response setting is looked up by the request type as well, so the table
 * has no entries for response classes.
 */
using System;
using System.Collections.Generic;

namespace IXBENO.Mobile.Service.Models
{
    /// <summary>
    /// Every query goes through the TypeMappings indexer. Asking about a type with no entry throws
    /// KeyNotFoundException, and a null type throws ArgumentNullException. A new request class must
    /// therefore be added to the table before any of these methods is asked about it.
    /// </summary>
    public static class RequestResponseFormats
    {
        /// <summary>
        /// Holds 18 entries, one per request type, each a pair of request encoding and response
        /// encoding. On the request side 7 types are Encrypted, 6 EncryptedAndCompressed and 5
        /// None. On the response side 13 are EncryptedAndCompressed, 2 Encrypted and 3 None, so no
        /// entry uses Compressed alone. Entries match the exact Type, so a subclass of a listed
        /// request has no entry of its own. Listing a type twice makes the initializer throw while
        /// the class is being set up, and every later use of the class then fails.
        /// </summary>
        private static readonly Dictionary<Type, Tuple<RequestEncoding, ResponseEncoding>> TypeMappings = new Dictionary<Type, Tuple<RequestEncoding, ResponseEncoding>>
                                                                                              {
                                                                                                  {
                                                                                                      typeof(LoginRequest),
                                                                                                      new Tuple<RequestEncoding, ResponseEncoding>( RequestEncoding.Encrypted,
                                                                                                                                                    ResponseEncoding.EncryptedAndCompressed )
                                                                                                  },
                                                                                                  {
                                                                                                      typeof(DecodeCache.DecodeDataCacheRequest),
                                                                                                      new Tuple<RequestEncoding, ResponseEncoding>( RequestEncoding.Encrypted, ResponseEncoding.None )
                                                                                                  },
                                                                                                  {
                                                                                                      typeof(Vehicle.SaveNewVehicleRequest),
                                                                                                      new Tuple<RequestEncoding, ResponseEncoding>( RequestEncoding.EncryptedAndCompressed,
                                                                                                                                                    ResponseEncoding.EncryptedAndCompressed )

                                                                                                  },
                                                                                                  {
                                                                                                      typeof(ErrorReportRequest),
                                                                                                      new Tuple<RequestEncoding, ResponseEncoding>( RequestEncoding.EncryptedAndCompressed,
                                                                                                                                                    ResponseEncoding.EncryptedAndCompressed )
                                                                                                  },
                                                                                                  {
                                                                                                      typeof(Vehicle.LoadVehicleRequest),
                                                                                                      new Tuple<RequestEncoding, ResponseEncoding>( RequestEncoding.Encrypted,
                                                                                                                                                    ResponseEncoding.EncryptedAndCompressed )
                                                                                                  },
                                                                                                  {
                                                                                                      typeof(Vehicle.LoadVehiclesRequest),
                                                                                                      new Tuple<RequestEncoding, ResponseEncoding>( RequestEncoding.None, ResponseEncoding.EncryptedAndCompressed )
                                                                                                  },

                                                                                                  {
                                                                                                      typeof(LoadCachedAppraisalLookupsRequest),
                                                                                                      new Tuple<RequestEncoding, ResponseEncoding>( RequestEncoding.Encrypted,
                                                                                                                                                    ResponseEncoding.EncryptedAndCompressed )
                                                                                                  },
                                                                                                  {
                                                                                                      typeof(AuctionBidInfo.AuctionBidInfoRequest),
                                                                                                      new Tuple<RequestEncoding, ResponseEncoding>( RequestEncoding.Encrypted,
                                                                                                                                                    ResponseEncoding.EncryptedAndCompressed )
                                                                                                  },
                                                                                                  {
                                                                                                      typeof(Vehicle.SaveVehicleCustomerRequest),
                                                                                                      new Tuple<RequestEncoding, ResponseEncoding>( RequestEncoding.EncryptedAndCompressed,
                                                                                                                                                    ResponseEncoding.EncryptedAndCompressed )
                                                                                                  },
                                                                                                  {
                                                                                                      typeof(Vehicle.SaveVehicleDetailsRequest),
                                                                                                      new Tuple<RequestEncoding, ResponseEncoding>( RequestEncoding.EncryptedAndCompressed,
                                                                                                                                                    ResponseEncoding.EncryptedAndCompressed )
                                                                                                  },
                                                                                                  {
                                                                                                      typeof(Vehicle.SaveVehicleDisclosuresRequest),
                                                                                                      new Tuple<RequestEncoding, ResponseEncoding>( RequestEncoding.EncryptedAndCompressed,
                                                                                                                                                    ResponseEncoding.EncryptedAndCompressed )
                                                                                                  },
                                                                                                  {
                                                                                                      typeof(Vehicle.SaveVehicleInspectionRequest),
                                                                                                      new Tuple<RequestEncoding, ResponseEncoding>( RequestEncoding.EncryptedAndCompressed,
                                                                                                                                                    ResponseEncoding.EncryptedAndCompressed )
                                                                                                  },
                                                                                                  {
                                                                                                      typeof(Vehicle.SaveVehiclePhotoRequest),
                                                                                                      new Tuple<RequestEncoding, ResponseEncoding>( RequestEncoding.None, ResponseEncoding.EncryptedAndCompressed )
                                                                                                  },
                                                                                                  {
                                                                                                      typeof(LoadValidTestersRequest),
                                                                                                      new Tuple<RequestEncoding, ResponseEncoding>( RequestEncoding.None, ResponseEncoding.EncryptedAndCompressed )
                                                                                                  },
                                                                                                  {
                                                                                                      typeof(Vehicle.MobileLaunchAuctionRequest),
                                                                                                      new Tuple<RequestEncoding, ResponseEncoding>( RequestEncoding.Encrypted, ResponseEncoding.Encrypted )
                                                                                                  },
                                                                                                  {
                                                                                                      typeof(Vehicle.SaveVehiclePhotoChunkRequest),
                                                                                                      new Tuple<RequestEncoding, ResponseEncoding>( RequestEncoding.None, ResponseEncoding.None )
                                                                                                  },
                                                                                                  {
                                                                                                      typeof(Vehicle.CompleteChunkedUploadRequest),
                                                                                                      new Tuple<RequestEncoding, ResponseEncoding>( RequestEncoding.None, ResponseEncoding.None )
                                                                                                  },
                                                                                                  {
                                                                                                      typeof(Auction.BookAuctionRequest),
                                                                                                      new Tuple<RequestEncoding, ResponseEncoding>( RequestEncoding.Encrypted, ResponseEncoding.Encrypted )
                                                                                                  },

                                                                                              };

        /// <summary>
        /// Reports whether the request body for type t is compressed, that is, whether its request
        /// setting is Compressed or EncryptedAndCompressed. For example, SaveVehicleDetailsRequest
        /// maps to EncryptedAndCompressed and gives true. LoginRequest maps to Encrypted and gives
        /// false.
        /// </summary>
        public static bool IsCompressedRequest( Type t )
        {
            // Both comparisons read Item1, the request half of the pair, and the response half
            // plays no part. SaveVehiclePhotoRequest, with a None request and a compressed
            // response, therefore gives false here.
            return TypeMappings[t].Item1 == RequestEncoding.Compressed || TypeMappings[t].Item1 == RequestEncoding.EncryptedAndCompressed;
        }

        /// <summary>
        /// Reports whether the reply to a request of type t comes back compressed; t is the request
        /// type, not the response type. LoadVehiclesRequest gives true here even though its request
        /// is sent as None. DecodeDataCacheRequest, SaveVehiclePhotoChunkRequest and
        /// CompleteChunkedUploadRequest give false.
        /// </summary>
        public static bool IsCompressedResponse( Type t )
        {
            // Reads Item2, the response half. MobileLaunchAuctionRequest and BookAuctionRequest
            // map to Encrypted alone, so they give false, because only Compressed and
            // EncryptedAndCompressed count.
            return TypeMappings[t].Item2 == ResponseEncoding.Compressed || TypeMappings[t].Item2 == ResponseEncoding.EncryptedAndCompressed;
        }

        /// <summary>
        /// Reports whether the request body for type t is encrypted. Encrypted and
        /// EncryptedAndCompressed both count, so 13 of the 18 listed types give true. The five set
        /// to None, such as LoadValidTestersRequest and SaveVehiclePhotoChunkRequest, give false.
        /// </summary>
        public static bool IsEncryptedRequest( Type t )
        {
            // Reads Item1 like IsCompressedRequest, so the two answers for one type combine.
            // LoginRequest gives encrypted true and compressed false, while ErrorReportRequest
            // gives true for both.
            return TypeMappings[t].Item1 == RequestEncoding.Encrypted || TypeMappings[t].Item1 == RequestEncoding.EncryptedAndCompressed;
        }
        
        /// <summary>
        /// Reports whether the reply to a request of type t is encrypted, again looked up by the
        /// request type. 15 of the 18 entries give true: the 13 set to EncryptedAndCompressed and
        /// the 2 set to Encrypted.
        /// </summary>
        public static bool IsEncryptedResponse( Type t )
        {
            // Reads Item2. The three entries whose response is None, DecodeDataCacheRequest and
            // the two chunked upload requests, give false.
            return TypeMappings[t].Item2 == ResponseEncoding.Encrypted || TypeMappings[t].Item2 == ResponseEncoding.EncryptedAndCompressed;
        }
    }
}
