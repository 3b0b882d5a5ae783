/*
 * One piece of a chunked photo upload: Bytes holds this chunk's data and ChunkIndex its position
 * out of NumberOfChunks, while UniqueIdentifier ties one upload's chunks together.
 */
using System.Collections.Generic;

namespace IXBENO.Mobile.Service.Models.Vehicle
{
    public class SaveVehiclePhotoChunkRequest
    {
        public List<byte> Bytes { get; set; }

        public int ChunkIndex { get; set; }

        public string FileExtension { get; set; }

        public long LiveInventoryId { get; set; }

        public int NumberOfChunks { get; set; }

        public string TagName { get; set; }

        public string UniqueIdentifier { get; set; }
    }
}
