// Stand-in for the phone's main (UI) thread and its message loop: one thread runs the posted work in order, and
// await continuations started on it come back to it, as on Android.
using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace AndroidStandIn
{
	internal static class UiThread
	{
		private static readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
		private static readonly Thread _thread;
		private static int _outstanding;

		static UiThread()
		{
			_thread = new Thread(Loop) { IsBackground = true, Name = "UI thread" };
			_thread.Start();
		}

		internal static bool IsCurrent
		{
			get { return Thread.CurrentThread == _thread; }
		}

		internal static void Post(Action action)
		{
			Interlocked.Increment(ref _outstanding);
			_queue.Add(action);
		}

		internal static void PostDelayed(TimeSpan delay, Action action)
		{
			Task.Delay(delay < TimeSpan.Zero ? TimeSpan.Zero : delay).ContinueWith(_ => Post(action));
		}

		internal static T Invoke<T>(Func<T> func)
		{
			if (IsCurrent)
				return func();

			T result = default(T);
			ExceptionDispatchInfo error = null;
			using (var done = new ManualResetEventSlim())
			{
				Post(() =>
				{
					try
					{
						result = func();
					}
					catch (Exception ex)
					{
						error = ExceptionDispatchInfo.Capture(ex);
					}
					finally
					{
						done.Set();
					}
				});
				done.Wait();
			}
			error?.Throw();
			return result;
		}

		// Waits until what is queued now has run; then pending is how much was posted meanwhile and has not run.
		// False when the timeout came first.
		internal static bool RunQueued(TimeSpan timeout, out int pending)
		{
			pending = 0;
			if (IsCurrent)
				return true;
			var after = 0;
			var done = new ManualResetEventSlim();
			Post(() =>
			{
				after = Volatile.Read(ref _outstanding) - 1;
				done.Set();
			});
			if (!done.Wait(timeout))
				return false;
			pending = after;
			return true;
		}

		private static void Loop()
		{
			SynchronizationContext.SetSynchronizationContext(new UiSynchronizationContext());
			foreach (var action in _queue.GetConsumingEnumerable())
			{
				try
				{
					action();
				}
				catch (Exception ex)
				{
					// On a phone this would stop the app; here it is reported and the loop goes on.
					Console.Error.WriteLine("Unhandled exception on the UI thread: " + ex);
				}
				finally
				{
					Interlocked.Decrement(ref _outstanding);
				}
			}
		}

		private class UiSynchronizationContext : SynchronizationContext
		{
			public override void Post(SendOrPostCallback d, object state)
			{
				UiThread.Post(() => d(state));
			}

			public override void Send(SendOrPostCallback d, object state)
			{
				Invoke<object>(() =>
				{
					d(state);
					return null;
				});
			}

			public override SynchronizationContext CreateCopy()
			{
				return this;
			}
		}
	}
}
