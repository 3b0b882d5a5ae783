/*
 * Keeps a shared list of queued work items and runs them one after another on a background loop,
 * each time taking the largest priority and then the oldest item. Push adds an item and starts the
 * loop when CurrentlyRunning is empty. The loop takes items until the list is empty, then clears
 * CurrentlyRunning so that a later Push starts a new loop. WaitFor instead pulls chosen items out
 * and runs their tasks on the caller's thread. Every access to the list locks the list itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace IXBENO.Mobile.TaskQueueing {
    public static class BackgroundTaskQueue
    {
        /// <summary>
        /// The lock on this list is reentrant, so the nested locks inside Tick do not block the
        /// thread that already holds it.
        /// </summary>
        private static readonly List<QueueItem> _items = new List<QueueItem>( );
        /// <summary>
        /// Set to the details string of the item being handled and emptied when the loop ends; Push
        /// reads it to decide whether a loop must be started.
        /// </summary>
        public static string CurrentlyRunning = string.Empty;

        public static int Count
        {
            get { lock ( _items ) { return _items.Count; } }
        }

        public static bool Any( )
        {
            lock ( _items ) { return _items.Any( ); }
        }

        public static bool Any( Func<QueueItem, bool> selector )
        {
            lock ( _items ) { return _items.Any( selector ); }
        }

        public static QueueItem FirstOrDefault( Func<QueueItem, bool> selectorFunc )
        {
            lock ( _items ) { return _items.FirstOrDefault( selectorFunc ); }
        }

        /// <summary>
        /// Sets the marker before starting Tick on the thread pool, so a Push that arrives
        /// meanwhile sees it set and does not start a second loop.
        /// </summary>
        public static void Push( QueueItem item )
        {
            lock ( _items )
            {
                _items.Add( item );
            }
            lock ( _items )
            {
                if ( CurrentlyRunning == string.Empty ) {
                    CurrentlyRunning = item.QueueItemTypeDetails;
                    Task.Run( ( ) => Tick( ) );
                }
            }
        }

        /// <summary>
        /// Called from Tick to requeue a failed item while the marker is set, so it does not start
        /// another loop. Tick sorts the list, so the insert position alone does not decide when the
        /// item runs.
        /// </summary>
        private static void PushToStart( QueueItem item )
        {
            lock ( _items )
            {
                _items.Insert( 0, item );
            }
            lock ( _items )
            {
                if ( CurrentlyRunning == string.Empty ) {
                    CurrentlyRunning = item.QueueItemTypeDetails;
                    Task.Run( ( ) => Tick( ) );
                }
            }
        }

        /// <summary>
        /// Takes every matching item out of the list so the worker loop will not pick it up, and
        /// marks it Urgent. It then runs that item's tasks itself, one after another.
        /// </summary>
        public static void WaitFor( Func<QueueItem, bool> func )
        {
            List<QueueItem> items;
            lock ( _items )
            {
                items = _items.Where( func ).ToList( );
                foreach ( QueueItem queueItem in items )
                {
                    queueItem.Priority = TaskQueuePriority.Urgent;
                    _items.Remove( queueItem );
                }
            }
            // An item that Tick has already taken is no longer in the list, so WaitFor neither
            // finds it nor waits for it. WaitAll then rethrows any task fault as an
            // AggregateException.
            var itemsToRun = items.SelectMany( queueItem => queueItem.Work ).ToArray( );
            foreach ( var t in itemsToRun ) {
                t.RunSynchronously( );
            }

            if ( itemsToRun.Any( ) ) {
                Task.WaitAll( itemsToRun );
            }
        }

        public static IEnumerable<QueueItem> Where( Func<QueueItem, bool> selectorFunc )
        {
            // Returns a copy made under the lock, so callers can enumerate it while the loop
            // changes the list; the items themselves are shared.
            lock ( _items ) { return _items.Where( selectorFunc ).ToList( ); }
        }

        private static void Tick( )
        {
            var keepRunning = true;
            var firstRun = true;
            while ( keepRunning ) {
                if ( firstRun ) {
                    // The one-second pause lets items pushed close together be sorted before the
                    // first one is taken.
                    Task.Delay( 1000 ).Wait( );
                    firstRun = false;
                }
                QueueItem item;
                lock ( _items )
                {
                    // Read before the item is removed, so the loop makes one more pass after the
                    // list empties. With one item left, a pass takes it; the next pass finds
                    // nothing, clears the marker and stops.
                    keepRunning = _items.Any( );

                    // Larger Priority values come first, and among equal priorities the earliest
                    // Queued time wins.
                    item = ( from i in _items
                             orderby i.Priority descending, i.Queued ascending
                             select i ).FirstOrDefault( );
                    if ( item != null ) {
                        lock ( _items ) {
                            CurrentlyRunning = item.QueueItemTypeDetails;
                        }
                        _items.Remove( item );
                    }
                    else
                    {
                        lock ( _items ) {
                            CurrentlyRunning = string.Empty;
                        }
                    }
                }

                if ( item != null ) {
                    item.Started = DateTime.Now;
                    while ( item.Work != null && item.Work.Any( ) ) {
                        var t = item.Work.Dequeue( );
                        try {
                            t.Start( );
                            // On timeout, Wait returns false without throwing, and the loop moves
                            // on to the next task while the slow task keeps running.
                            t.Wait( TimeSpan.FromSeconds( 60 ) );
                        }
                        catch ( AggregateException ae ) {
                            // Logs each inner exception with the item's text and marks it handled,
                            // so one faulted task does not stop the loop.
                            ae.Handle( x => {
                                           DiskCache.LogError( item.ToString( ), x );
                                           return true;
                                       } );
                        }
                        catch ( Exception ex ) {
                            DiskCache.LogError( item.ToString( ), ex );
                        }
                    }
                    item.IsFailed = item.Work != null && item.Work.Any( ) && item.Work.Any( i => i.IsFaulted || i.Exception != null || i.IsCanceled );
                    item.Exceptions = item.Work != null && item.Work.Any( ) ? item.Work.Where( i => i.Exception != null ).Select( i => (Exception) i.Exception ).ToList( ) : new List<Exception>( );
                    if ( item.Exceptions != null && item.Exceptions.Any( ) ) {
                        foreach ( var x in item.Exceptions ) {
                            DiskCache.LogError( x, string.Format( "From work item: {0} ({1})", item.QueueItemType, item.QueueItemTypeDetails ?? "null" ) );
                        }
                    }
                    // A failed item goes back into the list as Urgent for a later pass; only an
                    // item that did not fail gets a Finished time.
                    if ( item.IsFailed ) {
                        item.Priority = TaskQueuePriority.Urgent;
                        PushToStart( item );
                    }
                    else {
                        item.Finished = DateTime.Now;
                    }
                }
            }
            lock ( _items )
            {
                CurrentlyRunning = string.Empty;
            }
        }
    }
}
