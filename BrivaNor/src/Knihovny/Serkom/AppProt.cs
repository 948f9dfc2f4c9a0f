using System.Windows.Forms;

namespace BrivaNor.Knihovny.Serkom
{
	/// <summary>
	/// Aplikační vrstva zařízení, vybraná podle Device.Verze.
	/// </summary>
	public abstract class AppProt
	{
		public Device Dev;

		public AppProt(Device dev)
		{
			Dev = dev;
		}

		public abstract TestkomApp TestkomApp { get; }
	}

	/// <summary>
	/// Panel aplikace, který Testkom ukáže po Verzi.
	/// </summary>
	public class TestkomApp : UserControl
	{
		public Testkom Testkom { get; set; }
	}
}
