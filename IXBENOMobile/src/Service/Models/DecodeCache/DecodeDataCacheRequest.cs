/*
 * Asks for decode cache data for one country code and a list of model years.
 */
using System.Collections.Generic;

namespace IXBENO.Mobile.Service.Models.DecodeCache
{
    public class DecodeDataCacheRequest
    {
        public string CountryCode { get; set; }

        public List<int> Years { get; set; }
    }
}
