/*
 * Transmission decode record whose short property names are labelled by the comment above each
 * one.
 */
namespace IXBENO.Mobile.Service.Models.DecodeCache
{
    public class DecodeTransmissionData
    {
        //Description
        public string T { get; set; }

        //VinCode
        public int S { get; set; }

        //Display
        public string D { get; set; }
    }
}
