using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Helpers.Windows;
using Welmelio.Helpers;

namespace Example
{
	/// <summary>
	/// Form whose own methods ThreadHelper marshals onto the form's thread.
	/// </summary>
	public class WordForm : Form
	{
		/// <summary>
		/// Adds a word to the form and prints it with the thread it ran on.
		/// </summary>
		/// <param name="word">Word to add.</param>
		public void AddWord(string word)
		{
			Controls.Add(new Label { Text = word, Top = Controls.Count * 25 });
			Console.WriteLine("Added '{0}' on thread {1}", word, Thread.CurrentThread.ManagedThreadId);
		}
	}

	/// <summary>
	/// Example: Example.exe watchdogTimeoutInMilliseconds word...
	/// </summary>
	public static class Program
	{
		/// <summary>
		/// Worker run by FireAndForget: adds each word to the form, then closes it, through the form's thread.
		/// </summary>
		/// <param name="form">The open form.</param>
		/// <param name="words">Words to add.</param>
		private static void AddWords(WordForm form, string[] words)
		{
			Console.WriteLine("Worker on thread {0}", Thread.CurrentThread.ManagedThreadId);
			foreach (string word in words)
			{
				ThreadHelper.FireAndWait(new Action<string>(form.AddWord), new object[] { word });
			}
			ThreadHelper.FireAndWait(new Action(form.Close), new object[0]);
		}

		[STAThread]
		public static int Main(string[] args)
		{
			Debug.Listeners.Add(new ConsoleTraceListener());
			try
			{
				ThreadHelper.WatchdogTimeoutInMilliseconds = double.Parse(args[0], CultureInfo.InvariantCulture);
			}
			catch (ArgumentOutOfRangeException e)
			{
				Console.WriteLine(e.Message);
				return 1;
			}
			ThreadHelper.WatchdogEnabled = true;

			// Runs past the timeout, so the watchdog reports it.
			ThreadHelper.FireAndWait(new Action<int>(Thread.Sleep), new object[] { 2500 });

			Console.WriteLine("Form on thread {0}", Thread.CurrentThread.ManagedThreadId);
			WordForm form = new WordForm();
			form.Shown += delegate { ThreadHelper.FireAndForget(new Action<WordForm, string[]>(AddWords), form, args.Skip(1).ToArray()); };
			Application.Run(form);

			try
			{
				ThreadHelper.FireAndWait(new Action(() => { throw new BadModeException("640x480 refused"); }), new object[0]);
			}
			catch (TargetInvocationException e)
			{
				ScreenException screenException = (ScreenException)e.InnerException;
				Console.WriteLine("Caught {0}: {1}", screenException.GetType().Name, screenException.Message);
			}
			return 0;
		}
	}
}
