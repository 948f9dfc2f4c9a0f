using System.Windows.Forms;
using BrivaNor.Knihovny;

namespace BrivaNor.Formulare.Background
{
	/// <summary>
	/// Co BackgroundWorkerForm předává obsluze akce.
	/// </summary>
	public interface IBackgroundApi : IProgress
	{
		ProgressBarStyle Style { get; set; }
		bool CancellationPending { get; }
		void ReportProgress(int percentProgress);
		void ReportProgress(int percentProgress, object userState);
		/// <summary>
		/// May be called from the handler's thread; the dialog title is changed on the UI thread.
		/// </summary>
		void SetText(string value);
	}
}
