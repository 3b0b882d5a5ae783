/*
 * Equipment decode record that holds a single list of strings.
 */
using System.Collections.Generic;

namespace IXBENO.Mobile.Service.Models.DecodeCache
{
    public class DecodeEquipmentData
    {
        public List<string> EQ { get; set; }
    }
}
