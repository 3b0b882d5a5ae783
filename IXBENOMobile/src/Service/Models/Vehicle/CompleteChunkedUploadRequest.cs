/*
 * Finishes a chunked upload; its identifier, vehicle id, tag and extension match the chunk
 * requests, and TotalNumberOfChunks gives the expected count.
 */
namespace IXBENO.Mobile.Service.Models.Vehicle
{
    public class CompleteChunkedUploadRequest
    {
        public string FileExtension { get; set; }

        public long LiveInventoryId { get; set; }

        public string TagName { get; set; }

        public string UniqueIdentifier { get; set; }

        public int TotalNumberOfChunks { get; set; }
    }
}
