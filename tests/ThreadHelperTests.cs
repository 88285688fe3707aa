/*
 * Exercises the static ThreadHelper: FireAndWait runs on the caller's thread, passes arguments in
 * order and wraps thrown exceptions in TargetInvocationException, while FireAndForget returns
 * before its delegate runs on another thread. A Listener attached to Debug captures what
 * ThreadHelper reports, and each test removes it in a finally. Private fields are read by
 * reflection to reach the EndInvoke callback, and Watch sets the shared watchdog settings around a
 * 2.5 s call.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Threading;
using Welmelio.Helpers;
using Xunit;

// ThreadHelper is static: the watchdog tests must not overlap with other calls.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	public class ThreadHelperTests
	{
		[Fact]
		public void FireAndWaitRunsOnCallingThreadAndPassesExceptions()
		{
			int threadId = 0;
			string received = null;
			ThreadHelper.FireAndWait(new Action<int, string>((number, word) =>
			{
				threadId = Thread.CurrentThread.ManagedThreadId;
				received = word + number;
			}), new object[] { 7, "seven" });
			// The lambda builds word + number, so 7 and "seven" give "seven7" only when the
			// array's elements map onto the parameters in order.
			Assert.Equal("seven7", received);
			Assert.Equal(Thread.CurrentThread.ManagedThreadId, threadId);

			Listener listener = new Listener();
			Debug.Listeners.Add(listener);
			TargetInvocationException e;
			try
			{
				e = Assert.Throws<TargetInvocationException>(() =>
					ThreadHelper.FireAndWait(new Action(() => { throw new InvalidOperationException("broken"); }), new object[0]));
			}
			finally
			{
				Debug.Listeners.Remove(listener);
			}
			Assert.Equal("broken", e.InnerException.Message);
			Assert.Contains("EXCEPTION!", listener.ToString());
		}

		[Fact]
		public void FireAndForgetReturnsThenRunsOnAnotherThread()
		{
			ManualResetEvent returned = new ManualResetEvent(false);
			ManualResetEvent done = new ManualResetEvent(false);
			bool ranAfterReturn = false;
			int threadId = 0;
			string received = null;
			ThreadHelper.FireAndForget(new Action<string>(word =>
			{
				// If FireAndForget ran the delegate synchronously, returned would not yet be set,
				// so WaitOne would time out after 5 s and ranAfterReturn would be false.
				ranAfterReturn = returned.WaitOne(5000);
				threadId = Thread.CurrentThread.ManagedThreadId;
				received = word;
				done.Set();
			}), "word");
			returned.Set();
			Assert.True(done.WaitOne(5000));
			Assert.True(ranAfterReturn);
			Assert.Equal("word", received);
			Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, threadId);

			// A throwing delegate is reported at its EndInvoke callback and goes no further: an
			// exception leaving that callback on a pool thread would end the process.
			Listener listener = new Listener();
			Debug.Listeners.Add(listener);
			try
			{
				Delegate wrapper = (Delegate)typeof(ThreadHelper).GetField("_wrapperInstance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
				AsyncCallback callback = (AsyncCallback)typeof(ThreadHelper).GetField("_endInvokeCallback", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
				// BeginInvoke gets a null callback and state, so the callback read from the
				// private field runs only once, here on the test thread, with the result of the
				// throwing call.
				callback((IAsyncResult)wrapper.GetType().GetMethod("BeginInvoke").Invoke(wrapper, new object[] { new Action(() => { throw new InvalidOperationException("broken"); }), new object[0], null, null }));
			}
			finally
			{
				Debug.Listeners.Remove(listener);
			}
			Assert.Contains("EXCEPTION at Endinvoke!", listener.ToString());
		}

		/// <summary>
		/// The caller's ISynchronizeInvoke, as a Windows Forms control would be.
		/// </summary>
		private class Target : ISynchronizeInvoke
		{
			public bool InvokeRequired { get; set; }
			public int Invokes;
			public string Received;

			public object Invoke(Delegate method, object[] args)
			{
				Invokes++;
				// Invoke runs the delegate on the calling thread and counts the call; BeginInvoke
				// and EndInvoke throw, so any use of them fails the test.
				return method.DynamicInvoke(args);
			}

			public IAsyncResult BeginInvoke(Delegate method, object[] args) { throw new NotSupportedException(); }

			public object EndInvoke(IAsyncResult result) { throw new NotSupportedException(); }

			public void Receive(string word)
			{
				Received = word;
			}
		}

		[Theory]
		[InlineData(true, 1)]
		[InlineData(false, 0)]
		public void FireAndWaitMarshalsOntoTargetOnlyWhenInvokeRequired(bool invokeRequired, int invokes)
		{
			// The delegate's target is this ISynchronizeInvoke, so the test expects one Invoke
			// when InvokeRequired is true and a direct call otherwise, with the word received
			// either way.
			Target target = new Target { InvokeRequired = invokeRequired };
			ThreadHelper.FireAndWait(new Action<string>(target.Receive), new object[] { "word" });
			Assert.Equal("word", target.Received);
			Assert.Equal(invokes, target.Invokes);
		}

		private class Listener : TraceListener
		{
			private readonly StringBuilder _text = new StringBuilder();

			/// <summary>
			/// Writes may arrive from other threads while a test reads, so every access locks the
			/// builder.
			/// </summary>
			public override void Write(string message) { lock (_text) _text.Append(message); }

			public override void WriteLine(string message) { lock (_text) _text.AppendLine(message); }

			public override string ToString() { lock (_text) return _text.ToString(); }
		}

		private static void SlowCall()
		{
			Thread.Sleep(2500);
		}

		/// <summary>
		/// Runs SlowCall under the watchdog and returns what it reported through Debug.
		/// </summary>
		private static string Watch(double timeout, bool enabled, int waitFirst)
		{
			Listener listener = new Listener();
			Debug.Listeners.Add(listener);
			try
			{
				ThreadHelper.WatchdogTimeoutInMilliseconds = timeout;
				ThreadHelper.WatchdogEnabled = enabled;
				Thread.Sleep(waitFirst);
				ThreadHelper.FireAndWait(new Action(SlowCall), new object[0]);
			}
			finally
			{
				// Disabling here keeps the watchdog off for later tests even when FireAndWait
				// throws.
				ThreadHelper.WatchdogEnabled = false;
				Debug.Listeners.Remove(listener);
			}
			return listener.ToString();
		}

		[Fact]
		public void WatchdogRefusesTimeoutUnderOneSecond()
		{
			Assert.Throws<ArgumentOutOfRangeException>(() => ThreadHelper.WatchdogTimeoutInMilliseconds = 999);
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void WatchdogReportsOverdueCallOnlyWhenEnabled(bool enabled)
		{
			string report = Watch(1000, enabled, 0);
			// With a 1000 ms timeout the 2500 ms SlowCall overruns, so the report must name it
			// when enabled and must not hold both texts when disabled.
			Assert.Equal(enabled, report.Contains("Delegate unfinished after") && report.Contains("SlowCall"));
		}

		[Fact]
		public void WatchdogDoesNotReportCallShorterThanTimeout()
		{
			// The tick at 3 s sees the call running for 1.5 s, under the 3 s timeout.
			Assert.DoesNotContain("Delegate unfinished after", Watch(3000, true, 1500));
		}
	}
}
