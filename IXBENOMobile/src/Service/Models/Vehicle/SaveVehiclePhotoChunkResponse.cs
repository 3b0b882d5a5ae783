/*
 * Per-chunk upload result with a success flag and a response message.
 */
namespace IXBENO.Mobile.Service.Models.Vehicle
{
    public class SaveVehiclePhotoChunkResponse
    {
        public string Response { get; set; }

        public bool Success { get; set; }
    }
}
