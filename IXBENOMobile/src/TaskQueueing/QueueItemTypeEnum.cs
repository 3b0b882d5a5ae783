/*
 * Declares a three-level priority scale with explicit values, and the kinds of queued work: disk
 * save, downloads, uploads and page binding.
 */
namespace IXBENO.Mobile.TaskQueueing
{
    public enum TaskQueuePriority
    {
        /// <summary>
        /// Normal is 0, so it is the default value of any unassigned TaskQueuePriority.
        /// </summary>
        Normal = 0,
        High = 1,
        Urgent = 2
    }

    /// <summary>
    /// Members get implicit values from 0 in declaration order, so inserting or reordering them
    /// changes every later member's number.
    /// </summary>
    public enum QueueItemTypeEnum
    {
        SendToDisk_VehicleData,
        Download_DecodeData,
        Download_Vehicle,
        Download_VehicleList,
        Download_VehicleImage,
        Download_AuctionBidInfo,
        Upload_VehicleData,
        Upload_AllErrorReports,
        Upload_VehicleImage,
        PageBinding
    }
}
