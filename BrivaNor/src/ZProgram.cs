using System;
using System.Threading;
using System.Windows.Forms;
using BrivaNor.Formulare;
using BrivaNor.Knihovny;

namespace BrivaNor
{
	/// <summary>
	/// Start of a program built on the framework: arguments, the title, the error handler.
	/// </summary>
	public static class ZProgram
	{
		public static string ProgramName = "";
		public static string[] Args = new string[0];
		public static Random Random = new Random();

		/// <summary>
		/// Runs before any window exists.
		/// </summary>
		public static void Init(string[] args)
		{
			Args = args;
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.ThreadException += Application_ThreadException;
		}

		public static void ZMain(Form mainForm, string programName)
		{
			ProgramName = programName;
			mainForm.Text = programName;
			Application.Run(mainForm);
		}

		public static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
		{
			Exception ex = e.Exception;
			if (ex is WrapException && ex.InnerException != null) ex = ex.InnerException;
			ZMsgBox.Error("{0}", ex.Message);
		}
	}
}
