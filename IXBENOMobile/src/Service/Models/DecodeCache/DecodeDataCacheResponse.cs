/*
 * Returns three decode caches, for vehicles, transmissions and equipment, each as a list of
 * integer-keyed compressed strings.
 */
using System.Collections.Generic;

namespace IXBENO.Mobile.Service.Models.DecodeCache
{
    public class DecodeDataCacheResponse
    {
        public List<KeyValuePair<int, string>> CompressedVehicleCache { get; set; }

        public List<KeyValuePair<int, string>> CompressedTransmissionCache { get; set; }

        public List<KeyValuePair<int, string>> CompressedEquipmentCache { get; set; }
    }
}
