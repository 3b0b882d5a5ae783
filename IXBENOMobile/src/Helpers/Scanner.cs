using System;
using System.Threading;
using System.Threading.Tasks;

namespace IXBENO.Mobile.Helpers
{
    /// <summary>
    /// Holds one non-empty scan text; construction throws for null or empty input.
    /// </summary>
    public class ScanResult
    {
        public string Text { get; set; }

        public ScanResult(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                throw new ArgumentException("Text is Empty.");
            }
            Text = text;
        }
    }

    /// <summary>
    /// The timer is a CancellationTokenSource, so cancelling or disposing it stops the loop.
    /// </summary>
    public sealed class Timer : CancellationTokenSource
    {
        /// <summary>
        /// Gets a value that indicates whether this instance is disposed.
        /// </summary>
        /// <value><c>true</c> if this instance is disposed; otherwise, <c>false</c>.</value>
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Timer"/> class.
        /// </summary>
        /// <param name="callback">Callback.</param>
        /// <param name="state">State.</param>
        /// <param name="dueTime">Due time.</param>
        /// <param name="period">Period.</param>
        public Timer(Action<object> callback, object state, int dueTime, int period)
        {
            // Cancelling during the first delay cancels that task, and OnlyOnRanToCompletion then
            // skips the loop entirely.
            Task.Delay(dueTime, Token)
              .ContinueWith(async (t, s) =>
              {
                  // Callback and state arrive through the continuation's state argument as a
                  // tuple.
                  var tuple = (Tuple<Action<object>, object>)s;
                  while (!IsCancellationRequested)
                  {
                      // Each run is awaited before the next delay, so runs never overlap and the
                      // real interval is the run time plus the period. A run that throws is logged
                      // and the timer fires again.
                      try
                      {
                          await Task.Run(() => tuple.Item1(tuple.Item2));
                      }
                      catch (Exception ex)
                      {
                          DiskCache.LogError(ex, "Timer callback");
                      }

                      // Cancellation is checked only between runs, so one more callback may start
                      // after a cancel that lands during this delay.
                      await Task.Delay(period);
                  }
              },
              Tuple.Create(callback, state),
              CancellationToken.None,
              TaskContinuationOptions.OnlyOnRanToCompletion | TaskContinuationOptions.ExecuteSynchronously,
              TaskScheduler.Default);
        }

        /// <summary>
        /// Releases all resource used by the <see cref="Timer"/> object.
        /// </summary>
        /// <remarks>Call <see cref="Dispose"/> when you are finished using the <see cref="Timer"/>. The
        /// <see cref="Dispose"/> method leaves the <see cref="Timer"/> in an unusable state. After
        /// calling <see cref="Dispose"/>, you must release all references to the <see cref="Timer"/> so
        /// the garbage collector can reclaim the memory that the <see cref="Timer"/> was occupying.</remarks>
        protected override void Dispose(bool disposing)
        {
            // A second dispose does nothing.
            if (this.IsDisposed)
            {
                return;
            }

            // Set before cancelling, so IsDisposed already reads true while the cancellation runs.
            this.IsDisposed = true;

            if (disposing)
            {
                this.Cancel();
            }

            base.Dispose(disposing);
        }
    }
}
