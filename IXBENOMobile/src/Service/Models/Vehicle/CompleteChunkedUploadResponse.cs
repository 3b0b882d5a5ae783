/*
 * Completion result with a success flag, a message and the list of chunk indexes reported missing.
 */
using System.Collections.Generic;

namespace IXBENO.Mobile.Service.Models.Vehicle
{
    public class CompleteChunkedUploadResponse
    {
        public string Response { get; set; }

        public List<int> ChunkIndexesMissing { get; set; }

        public bool Success { get; set; }
    }
}
