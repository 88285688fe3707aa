using System;
using System.Globalization;
using System.Collections.Generic;
using System.Threading;
using System.Timers;
using System.Diagnostics;
using System.ComponentModel;
using Timer = System.Timers.Timer;

namespace Welmelio.Helpers
{
	/// <summary>
	/// Static helper class to aid with thread related issues.
	/// </summary>
	public static class ThreadHelper
	{
		/// <summary>
		/// Cool Guy public setter/getter to flip on the protection.  Please do this the first thing you do
		/// or you run the risk of missing any delegates that are called before you get the chance to set
		/// this.
		/// </summary>
		public static bool WatchdogEnabled
		{
			get { return _watchdog.Enabled; }
			set
			{
				if (!value.Equals(_watchdog.Enabled))
				{
					if (value)
					{
						lock (_watchdogListLock)
						{
							// AutoReset and the Elapsed handler are set under the list lock, so a
							// tick cannot run against a half-configured timer; the handler is
							// added only when the state actually changes, which keeps it from
							// being subscribed twice.
							_watchdog.AutoReset = true;
							_watchdog.Elapsed += _watchEvent;
							_watchdog.Enabled = true;
						}
					}
					else
					{
						lock (_watchdogListLock)
						{
							// Disable before unhooking so no new tick starts after the handler is
							// removed. A tick already running can still finish its pass over the
							// list.
							_watchdog.Enabled = false;
							_watchdog.Elapsed -= _watchEvent;
							_watchdog.AutoReset = false;
						}
					}
				}
			}
		}

		/// <summary>
		/// Public static getter and setter for watching the delegate's duration before triggering the watchdog.
		/// This value is in milliseconds and the minimum possible value is currently 1000ms or 1 second.
		/// </summary>
		public static double WatchdogTimeoutInMilliseconds
		{
			get { return _watchdog.Interval; }
			set
			{
				if (value < 1000)
				{
					throw new ArgumentOutOfRangeException("value", "Must be greater than 1000");
				}
				// This sets how often the list is scanned, and the overrun threshold
				// _watchdogTimeoutInSeconds in whole seconds.
				_watchdog.Interval = value;
				_watchdogTimeoutInSeconds = (int)(value / 1000);
			}
		}

		/// <summary>
		/// Private DelegateWrapper for FireAndForget thread executions.
		/// </summary>
		/// <param name="delegateToFire">Delegate to fire.</param>
		/// <param name="delegateArguments">Delegate arguments.</param>
		private delegate void DelegateWrapper(Delegate delegateToFire, object[] delegateArguments);
		
		/// <summary>
		/// Private DelegateWrapper object for FireAndForget thread executions.
		/// </summary>
		private static readonly DelegateWrapper _wrapperInstance = FireAndWait;
		/// <summary>
		/// Private AsyncCallback object for FireAndForget thread executions.
		/// </summary>
		private static readonly AsyncCallback _endInvokeCallback = EndWrapperInvoke;

		/// <summary>
		/// This is the default value for the watchdog callouts.  Please change measurement if need be.
		/// </summary>
		private static int _watchdogTimeoutInSeconds = 1;
		/// <summary>
		/// The private storage for the delegates being called and their return times.
		/// </summary>
		private static readonly Dictionary<WatchdogEntry, DateTime> _currentCalls = new Dictionary<WatchdogEntry, DateTime>();
		/// <summary>
		/// The actual watch dog timer that will become active when ThreadHelper.WatchdogEnabled(bool) is set to true.
		/// </summary>
		private static readonly Timer _watchdog = new Timer(1000);
		/// <summary>
		/// This is the threadlock for the _currentCalls dictionary.  This will block the main thread from
		/// checking the stack while a FireAndWait or FireAndForget are trying to add or remove items off the
		/// same stack.
		/// </summary>
		private static readonly object _watchdogListLock = new object();

		/// <summary>
		/// The private ElapsedEventHandler to avoid double casting every time it is necessary to use it.
		/// </summary>
		private static readonly ElapsedEventHandler _watchEvent = _watchdog_Elapsed;

		/// <summary>
		/// Helper class to allow for a <see cref="Delegate"/> to be added to the <see cref="ThreadHelper"/> object's
		/// <see cref="Dictionary{TKey,TValue}"/> of current running <see cref="Delegate"/>s.
		/// </summary>
		private class WatchdogEntry
		{
			/// <summary>
			/// The private Delegate object to be kept track of.
			/// </summary>
			private readonly Delegate _myDelegate;

			/// <summary>
			/// Internal constructor.  This should only be called by <see cref="ThreadHelper"/>.
			/// </summary>
			/// <param name="newDelegate"><see cref="Delegate"/> that we are keeping track of.</param>
			internal WatchdogEntry(Delegate newDelegate)
			{
				_myDelegate = newDelegate;
			}

			/// <summary>
			/// The internal getter for the <see cref="Delegate"/> that is being kept track of.
			/// </summary>
			internal Delegate TrackedDelegate
			{
				get { return _myDelegate; }
			}
		}

		/// <summary>
		/// Fire and forget thread invokation.
		/// </summary>
		/// <param name="delegateToFire"><see cref="Delegate"/> to fire.</param>
		/// <param name="delegateArguments"><see cref="Delegate"/> arguments.</param>
		public static void FireAndForget(Delegate delegateToFire, params object[] delegateArguments)
		{
			// The wrapper is FireAndWait, run on a thread-pool thread by delegate BeginInvoke.
			// EndWrapperInvoke must always be the callback, because EndInvoke is what surfaces the
			// exception and frees the wait handle.
			_wrapperInstance.BeginInvoke(delegateToFire, delegateArguments, _endInvokeCallback, null);
		}
		/// <summary>
		/// FireAndWait thread invokation.
		/// </summary>
		/// <param name="delegateToFire"><see cref="Delegate"/> to fire.</param>
		/// <param name="delegateArguments"><see cref="Delegate"/> arguments.</param>
		public static void FireAndWait(Delegate delegateToFire, object[] delegateArguments)
		{
			// The enabled state is read once, so a call started while the watchdog is off is never
			// tracked, even if the watchdog is turned on while it runs.
			bool watchdog = _watchdog.Enabled;
			WatchdogEntry watchdogEntry = null;

			try
			{
				if (watchdog)
				{
					// A fresh entry is made for each call. WatchdogEntry does not override
					// equality, so two calls of the same delegate get separate dictionary keys and
					// never collide on Add.
					watchdogEntry = new WatchdogEntry(delegateToFire);

					lock (_watchdogListLock)
					{
						_currentCalls.Add(watchdogEntry, DateTime.Now);
					}
				}

				// Only delegates whose target is an ISynchronizeInvoke, such as a Control method,
				// are marshalled. Other delegates run on the calling thread, which for
				// FireAndForget is a pool thread.
				ISynchronizeInvoke target = delegateToFire.Target as ISynchronizeInvoke;
				if (target != null)
				{
					if (target.InvokeRequired)
					{
						// Invoke blocks until the target's thread has run the delegate. If that
						// thread is itself waiting on this call, both sides wait forever.
						target.Invoke(delegateToFire, delegateArguments);
					}
					else
					{ // if no invoke required, just invoke
						delegateToFire.DynamicInvoke(delegateArguments);
					}
				}
				else
				{ // if no target, just invoke
					delegateToFire.DynamicInvoke(delegateArguments);
				}
			}
			catch (Exception e)
			{
				// stuff was crashing here for some reason, no real indication of what was happening, so this
				// was put here just to help get some diagnostics when that happens.
				DateTime currentTime = DateTime.Now;
				Debug.WriteLine("====== ThreadHelper Watchdog ======");
				Debug.WriteLine(String.Format(CultureInfo.CurrentCulture, "{0} : EXCEPTION!", currentTime.ToString("yyyy MM dd hh:mm:ss.fff", CultureInfo.CurrentCulture)));
				Debug.WriteLine(String.Format(CultureInfo.CurrentCulture, "{0} : {1}",currentTime.ToString("yyyy MM dd hh:mm:ss.fff", CultureInfo.CurrentCulture), e.ToString()));
				Debug.WriteLine("===================================");
				// Rethrow keeps the original stack trace. For FireAndForget the exception then
				// reaches EndWrapperInvoke through EndInvoke.
				throw;
			}
			finally
			{
				if (watchdogEntry != null)
				{
					lock (_watchdogListLock)
					{
						// Removal is in finally so a call that threw is not reported as still
						// running on every tick.
						_currentCalls.Remove(watchdogEntry);
					}
				}
			}
		}

		/// <summary>
		/// Static EndInvoke callback.
		/// </summary>
		/// <param name="asynchronousResults">Asynchronous results pointer.</param>
		private static void EndWrapperInvoke(IAsyncResult asynchronousResults)
		{
			try
			{
				_wrapperInstance.EndInvoke(asynchronousResults);
			}
			catch (Exception e)
			{
				// stuff was crashing here for some reason, no real indication of what was happening, so this
				// was put here just to help get some diagnostics when that happens.
				DateTime currentTime = DateTime.Now;
				Debug.WriteLine("====== ThreadHelper Watchdog ======");
				Debug.WriteLine(String.Format(CultureInfo.CurrentCulture, "{0} : EXCEPTION at Endinvoke!", currentTime.ToString("yyyy MM dd hh:mm:ss.fff", CultureInfo.CurrentCulture)));
				Debug.WriteLine(String.Format(CultureInfo.CurrentCulture, "{0} : {1}", currentTime.ToString("yyyy MM dd hh:mm:ss.fff", CultureInfo.CurrentCulture), e.ToString()));
				Debug.WriteLine("===================================");
				// Not rethrown: this callback runs on a pool thread, where an unhandled exception
				// would end the process.
			}
			finally
			{
				// clean up the wait handle
				// this should avoid any resource leak problem when using BeginInvoke()
				if (asynchronousResults != null)
				{
					if (asynchronousResults.AsyncWaitHandle != null)
					{
						// The handle is closed even when EndInvoke threw, since the finally block
						// runs before the exception leaves.
						asynchronousResults.AsyncWaitHandle.Close();
					}
				}
			}
		}

		/// <summary>
		/// This is the actual watchdog event that gets kicked off based off the timer interval that is
		/// set in the watchdog timer.  This will then evaluate the <see cref="WatchdogEntry"/>'s start time
		/// to the current time and check to see if the elapsed time falls outside the allowable duration
		/// of the current delegate it is evaluating or not.  If the value does fall outside this
		/// allowable interval a Debug message will be generated with the delegate time stamp and an up to
		/// the millisecond time stamp of how long the <see cref="Delegate"/> has been running.
		/// </summary>
		/// <param name="sender">The calling <see cref="object"/>.</param>
		/// <param name="e">The <see cref="ElapsedEventArgs"/>.</param>
		private static void _watchdog_Elapsed(object sender, ElapsedEventArgs e)
		{
			DateTime currentTime;
			lock (_watchdogListLock)
			{
				List<WatchdogEntry> resetEntries = new List<WatchdogEntry>();
				currentTime = DateTime.Now;
				foreach (WatchdogEntry watchdogEntry in _currentCalls.Keys)
				{
					// Enumerating Keys while reading values is safe here because every Add and
					// Remove also takes _watchdogListLock.
					TimeSpan elapsedTime = currentTime - _currentCalls[watchdogEntry];
					if (elapsedTime.TotalSeconds > _watchdogTimeoutInSeconds)
					{
						Debug.WriteLine("====== ThreadHelper Watchdog ======");
						Debug.WriteLine(String.Format(CultureInfo.CurrentCulture, "{0} : Delegate unfinished after {1} seconds", currentTime.ToString("yyyy MM dd hh:mm:ss.fff", CultureInfo.CurrentCulture), elapsedTime.TotalSeconds));
						Debug.WriteLine(String.Format(CultureInfo.CurrentCulture, "{0} : Called from: {1}", currentTime.ToString("yyyy MM dd hh:mm:ss.fff", CultureInfo.CurrentCulture), watchdogEntry.TrackedDelegate.Target));
						Debug.WriteLine(String.Format(CultureInfo.CurrentCulture, "{0} : Calling to : {1}", currentTime.ToString("yyyy MM dd hh:mm:ss.fff", CultureInfo.CurrentCulture), watchdogEntry.TrackedDelegate.Method));
						Debug.WriteLine("===================================");

						// Values cannot be changed while the keys are being enumerated, so overdue
						// entries are collected and reset after the loop.
						resetEntries.Add(watchdogEntry);
					}
				}

				foreach (WatchdogEntry watchdogEntry in resetEntries)
				{
					// Restarting the clock means a stuck call is reported about once per timeout,
					// not on every tick.
					_currentCalls[watchdogEntry] = DateTime.Now;
				}
			}
		}
	}
}
