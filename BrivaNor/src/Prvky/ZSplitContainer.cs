using System.Windows.Forms;

namespace BrivaNor.Prvky
{
	/// <summary>
	/// SplitContainer tak, jak ho používají návrháře formulářů.
	/// </summary>
	public class ZSplitContainer : SplitContainer
	{
	}
}
