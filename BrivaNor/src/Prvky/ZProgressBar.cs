using System.Windows.Forms;
using BrivaNor.Knihovny;

namespace BrivaNor.Prvky
{
	/// <summary>
	/// Adds no members; a ProgressBar that can be passed wherever IProgress is expected.
	/// </summary>
	public class ZProgressBar : ProgressBar, IProgress
	{
	}
}
