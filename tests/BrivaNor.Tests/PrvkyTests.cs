using System.Collections;
using System.Linq;
using System.Windows.Forms;
using BrivaNor.Prvky.ZFifo;
using Xunit;

namespace BrivaNor.Tests
{
	public class PrvkyTests
	{
		[Fact]
		public void FifoRadkyTextHledaniASpecialniZnaky()
		{
			Ui.Run(() =>
			{
				Form f = new Form();
				ZFifoControl fifo = new ZFifoControl { NewLine = "\n", Dock = DockStyle.Fill };
				f.Controls.Add(fifo);
				f.Show();
				fifo.AppendText("prvni\r\ndru");
				fifo.AppendText("hy\r\ntreti\t");
				Assert.Equal("prvni\r\ndruhy\r\ntreti\t", fifo.Text);
				IList rows = Ui.Field<IList>(fifo, "Rows");
				Assert.Equal(new[] { "prvni\r\n", "druhy\r\n", "treti\t" }, rows.Cast<ZFifoRow>().Select(r => r.Text));
				fifo.Find("DRUHY");
				Assert.Equal(new[] { false, true, false }, rows.Cast<ZFifoRow>().Select(r => Ui.Field<object>(r, "FoundProps") != null));
			});
		}
	}
}
