using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
	/// <summary>
	/// The C# compiler's mark of a module initializer, which net48 does not define.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	sealed class ModuleInitializerAttribute : Attribute
	{
	}
}

namespace BrivaNor.Tests
{
	/// <summary>
	/// Test helpers: the UI thread, answering dialogs, the stand-ins of stubs/.
	/// </summary>
	static class Ui
	{
		static Control Marshal;

		/// <summary>
		/// The tests' one UI thread, started when the test assembly loads, so that it exists before
		/// any test starts a window on a thread of its own (the Terminal), as the program's main window
		/// does: under Mono, once such a thread was the first UI thread, a modal dialog of this one hung.
		/// </summary>
		[System.Runtime.CompilerServices.ModuleInitializer]
		internal static void Start()
		{
			ManualResetEvent ready = new ManualResetEvent(false);
			Thread t = new Thread(() =>
			{
				Marshal = new Control();
				Marshal.CreateControl();
				IntPtr h = Marshal.Handle;
				ready.Set();
				// An error left to the message loop (as the program's ZProgram handler takes
				// it) must not end the loop that the next tests run on.
				Application.ThreadException += (s, e) => Console.Error.WriteLine("UI: " + e.Exception);
				Application.Run();
			});
			t.IsBackground = true;
			t.SetApartmentState(ApartmentState.STA);
			t.Start();
			ready.WaitOne();
		}

		/// <summary>
		/// Runs the body on the tests' one UI thread, inside its message loop, as the program's
		/// main window runs its handlers (Mono's Windows Forms serve one UI thread at a time).
		/// Forms that the body leaves open are closed.
		/// </summary>
		public static void Run(Action body)
		{
			Exception error = null;
			ManualResetEvent done = new ManualResetEvent(false);
			Marshal.BeginInvoke((MethodInvoker)(() =>
			{
				try { body(); }
				catch (Exception ex) { error = ex; }
				finally
				{
					foreach (System.Windows.Forms.Timer t in Timers) t.Dispose();
					Timers.Clear();
					foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => !f.InvokeRequired).ToArray()) f.Dispose();
					done.Set();
				}
			}));
			if (!done.WaitOne(90000))
			{
				// Closes what the stuck test left open, so that its modal loop ends and the next
				// tests do not run inside it.
				Marshal.BeginInvoke((MethodInvoker)(() =>
				{
					foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => !f.InvokeRequired).ToArray()) f.Close();
				}));
				throw new TimeoutException("UI thread did not end");
			}
			if (error != null) throw new Exception(error.GetType().Name + ": " + error.Message, error);
		}

		/// <summary>
		/// Once a form of type T is shown on this thread, hands it to act.
		/// </summary>
		public static void WhenShown<T>(Action<T> act, Func<T, bool> which = null, bool everyTime = false) where T : Form
		{
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
			Timers.Add(timer);
			timer.Tick += (s, e) =>
			{
				T f = Application.OpenForms.OfType<T>().FirstOrDefault(x => x.Visible && (which == null || which(x)));
				if (f == null) return;
				if (!everyTime) timer.Stop();
				act(f);
			};
			timer.Start();
		}

		/// <summary>
		/// The WhenShown watches of the running test; they end with it.
		/// </summary>
		static System.Collections.Generic.List<System.Windows.Forms.Timer> Timers = new System.Collections.Generic.List<System.Windows.Forms.Timer>();

		public static T Field<T>(object o, string name)
		{
			return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(o);
		}

		/// <summary>
		/// Clicks the button or tool strip item held in the field, as a user would (also one
		/// that the form keeps hidden).
		/// </summary>
		public static void Click(object o, string name)
		{
			object b = Field<object>(o, name);
			b.GetType().GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(EventArgs) }, null)
				.Invoke(b, new object[] { EventArgs.Empty });
		}

		public static object Call(object o, string name, params object[] args)
		{
			return o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null,
				args.Select(a => a.GetType()).ToArray(), null).Invoke(o, args);
		}

		/// <summary>
		/// Presses the keys (xdotool's names, such as "ctrl+F1") at the X display with the form
		/// focused, as a person at the keyboard does: its focused control gets them.
		/// </summary>
		public static void Keys(Form f, string keys)
		{
			Process.Start("xdotool", "windowfocus --sync " + f.Handle + " key " + keys).WaitForExit();
		}

		/// <summary>
		/// Waits until the condition holds, pumping messages.
		/// </summary>
		public static bool Until(Func<bool> cond, int ms = 10000)
		{
			DateTime end = DateTime.Now.AddMilliseconds(ms);
			while (!cond())
			{
				if (DateTime.Now > end) return false;
				Application.DoEvents();
				Thread.Sleep(10);
			}
			return true;
		}
	}

	/// <summary>
	/// A stand-in program of stubs/ running for one test.
	/// </summary>
	class StandIn : IDisposable
	{
		public static readonly string Root = FindRoot();
		public Process Process;
		public string[] Ready;

		static string FindRoot()
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			while (!Directory.Exists(Path.Combine(dir, "stubs"))) dir = Path.GetDirectoryName(dir);
			return dir;
		}

		public StandIn(string script, string args)
		{
			ProcessStartInfo si = new ProcessStartInfo(script.EndsWith(".sh") ? "bash" : "python3", "\"" + Path.Combine(Root, "stubs", script) + "\" " + args)
			{
				UseShellExecute = false,
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
			};
			si.EnvironmentVariables.Remove("LD_PRELOAD");
			Process = Process.Start(si);
			string line = Process.StandardOutput.ReadLine();
			if (line == null || !line.StartsWith("READY")) throw new Exception(script + " did not start: " + line);
			Ready = line.Split(' ');
		}

		/// <summary>
		/// One command on the stand-in's standard input; returns its answer line.
		/// </summary>
		public string Say(string line)
		{
			Process.StandardInput.WriteLine(line);
			Process.StandardInput.Flush();
			return Process.StandardOutput.ReadLine();
		}

		public virtual void Dispose()
		{
			if (!Process.HasExited) Process.Kill();
			Process.WaitForExit();
		}
	}

	/// <summary>
	/// The terminal stand-in on a serial line of its own.
	/// </summary>
	class TerminalStandIn : StandIn
	{
		static int Next = 50;

		public TerminalStandIn(string args = "")
			: base("terminal/ptaci_terminal.py", "--tty /dev/ttyUSB" + Interlocked.Increment(ref Next) + " " + args)
		{
		}

		public string Port { get { return Ready[1]; } }

		public override void Dispose()
		{
			base.Dispose();
			File.Delete(Port);
		}
		public int Tcp { get { return int.Parse(Ready[2]); } }
	}
}
