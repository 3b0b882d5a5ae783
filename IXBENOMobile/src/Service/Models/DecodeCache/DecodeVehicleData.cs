/*
 * Vehicle decode record with short property names, most labelled by the comment above them; AC
 * holds a string and SQV a string list, with no label.
 */
using System.Collections.Generic;

namespace IXBENO.Mobile.Service.Models.DecodeCache
{
    public class DecodeVehicleData
    {
        public string AC { get; set; }

        public List<string> SQV { get; set; }

        //Year
        public int Y { get; set; }

        //Make
        public string Mk { get; set; }

        //Model
        public string Md { get; set; }
        
        //Description
        public string T { get; set; }

        //VinCode
        public string S { get; set; }

        //FullTitle
        public string FT { get; set; }
    }
}
