/*
 * Describes one unit of background work: its type, a details string, a priority, timestamps and an
 * ordered queue of unstarted tasks. DoWork builds the queue, and BackgroundTaskQueue starts the
 * tasks and fills in Started, Finished, IsFailed and Exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace IXBENO.Mobile.TaskQueueing {
    public class QueueItem
    {
        public QueueItem( QueueItemTypeEnum type, string itemDetails, TaskQueuePriority priority = TaskQueuePriority.Normal )
        {
            Queued = DateTime.Now;
            QueueItemType = type;
            QueueItemTypeDetails = itemDetails;
            Priority = priority;
            // DateTime.MinValue stands for a time that has not been set yet.
            Started = DateTime.MinValue;
            Finished = DateTime.MinValue;
            switch ( QueueItemType )
            {
                // Only the decode data download is marked as not needing a data connection; every
                // other type needs one.
                case QueueItemTypeEnum.Download_DecodeData:
                    RequiresDataConnection = false;
                    break;
                default:
                    RequiresDataConnection = true;
                    break;
            }
        }

        public bool RequiresDataConnection { get; set; }
        public TaskQueuePriority Priority { get; set; }
        public QueueItemTypeEnum QueueItemType { get; set; }
        public string QueueItemTypeDetails { get; set; }
        public DateTime Queued { get; set; }
        public DateTime Started { get; set; }
        public DateTime Finished { get; set; }
        public Queue<Task> Work { get; set; }
        public bool IsFailed { get; set; }
        public List<Exception> Exceptions { get; set; }

        public QueueItem DoWork( Action work )
        {
            if ( Work == null ) {
                Work = new Queue<Task>( );
            }
            // The action is wrapped in an unstarted Task and the item is returned, so calls can be
            // chained; the tasks later run in the order they were added.
            Work.Enqueue( new Task( work ) );
            return this;
        }

        public override string ToString( )
        {
            var result = "(" + Priority + ") " + QueueItemType + "(" + ( QueueItemTypeDetails ?? string.Empty ) + ")";
            if ( Work != null ) {
                // Appends one status word per task, and any task that is neither faulted nor
                // cancelled is written as Done. Urgent priority, Download_DecodeData, details "x",
                // with one faulted task and then one finished task, gives "(Urgent)
                // Download_DecodeData(x)Failed,Done" once the trailing comma is dropped.
                result = Work.ToArray( )
                             .Aggregate( result,
                                         ( current, w ) => current + ( w.IsFaulted ? "Failed," : w.IsCanceled ? "Cancelled," : "Done," ) );

                if ( Work.Any( ) ) {
                    result = result.Remove( result.Length - 1, 1 );
                }
            }
            return result;
        }
    }
}
