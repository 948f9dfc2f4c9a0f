/*
 * Exercises the form library on the shared UI thread of Ui.Run: the message box's buttons and
 * layout, the background worker's result, error wrapping and time limit, the rich text box's
 * counts and line trimming, a context menu shown modally, and a form restoring its saved bounds.
 * Dialogs are answered by WhenShown watches, which are set before the call that shows the dialog
 * because that call blocks until the dialog closes.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using BrivaNor.Formulare;
using BrivaNor.Formulare.Background;
using BrivaNor.Knihovny;
using BrivaNor.Prvky;
using Xunit;

namespace BrivaNor.Tests
{
	public class FormulareTests
	{
		[Fact]
		public void YesNoVraciStisknuteTlacitko()
		{
			Ui.Run(() =>
			{
				Ui.WhenShown<ZMsgBox>(f => f.Controls.OfType<Button>().First(b => b.Text == "&Ne").PerformClick());
				Assert.Equal(DialogResult.No, ZMsgBox.YesNo("Opravdu?"));
				Ui.WhenShown<ZMsgBox>(f => f.Controls.OfType<Button>().First(b => b.Text == "&Ano").PerformClick());
				Assert.Equal(DialogResult.Yes, ZMsgBox.YesNo("Opravdu?"));
				// Enter with the text focused (clicked into) chooses the first button, not the mail button.
				Ui.WhenShown<ZMsgBox>(f => { Ui.Field<TextBox>(f, "textBox1").Focus(); Ui.Keys(f, "Return"); });
				Assert.Equal(DialogResult.Yes, ZMsgBox.YesNo("Opravdu?"));
				// Three buttons beside a short text: the box widens so that none reaches the mail button.
				bool vedle = false;
				Ui.WhenShown<ZMsgBox>(f =>
				{
					Button mail = Ui.Field<Button>(f, "BMail");
					vedle = f.Controls.OfType<Button>().Where(b => b != mail).All(b => b.Right < mail.Left);
					f.Close();
				});
				ZMsgBox.YesNoCancel("Opravdu?");
				Assert.True(vedle);
			});
		}

		[Fact]
		public void DoWorkVysledekChybaAHlidac()
		{
			Ui.Run(() =>
			{
				// DoWork hands 41 to the worker and returns its result, 42; ReportProgress(50) is
				// called from inside the worker.
				Assert.Equal(42, BackgroundWorkerForm<int, int>.DoWork("Práce", 41, (api, arg) => { api.ReportProgress(50); return arg + 1; }));

				// An exception thrown in the worker comes back wrapped in WrapException, whose
				// Message equals the inner one, "Chyba 0", formatted from "Chyba {0}" with arg 0.
				WrapException ex = Assert.Throws<WrapException>(() =>
					BackgroundWorkerForm<int, int>.DoWork(null, 0, (api, arg) => { throw new ZException("Chyba {0}", arg); }));
				Assert.IsType<ZException>(ex.InnerException);
				Assert.Equal("Chyba 0", ex.Message);

				// The fourth argument, 300, is a limit that ends the wait well before the worker's
				// 20 s sleep; the wrapper then holds a BreakException.
				ex = Assert.Throws<WrapException>(() =>
					BackgroundWorkerForm<int, int>.DoWork(null, 0, (api, arg) => { Thread.Sleep(20000); return 1; }, 300));
				Assert.IsType<BreakException>(ex.InnerException);
			});
		}

		[Fact]
		public void RichTextBoxPocitaZnakyAOrezavaRadky()
		{
			Ui.Run(() =>
			{
				ZRichTextBox rt = new ZRichTextBox();
				// Write returns the characters written: "12-ab" is 5.
				Assert.Equal(5, rt.Write(Color.Red, "{0}-{1}", 12, "ab"));
				// Print returns 4, more than the two characters of "xy", so its count includes
				// what it adds after the text.
				Assert.Equal(4, rt.Print(Color.Black, "x{0}", "y"));
				Assert.StartsWith("12-abxy", rt.Text);
				for (int i = 0; i < 30; i++) rt.Print(Color.Black, "r{0}", i);
				// 32 lines (the last one empty); above 25 they go 5 at a time.
				Assert.Equal(22, rt.LimitLines(25, 5));
				Assert.Equal("r9", rt.Lines[0].TrimEnd());
				// At 22 lines, already at or below 25, nothing is removed and the count stays 22.
				Assert.Equal(22, rt.LimitLines(25, 5));
			});
		}

		[Fact]
		public void ShowModalSpustiVybranouPolozkuAzPoZavreni()
		{
			Ui.Run(() =>
			{
				object vybrano = null;
				bool otevreno = false;
				ZContextMenuStrip menu = new ZContextMenuStrip();
				menu.AddItem("A", null, (o, e) => vybrano = "A", 1);
				// This overload takes an action that gets the item's tag, 2, instead of an event
				// handler.
				menu.AddItem("B", null, tag => { otevreno = menu.Visible; vybrano = tag; }, 2);
				System.Windows.Forms.Timer t = new System.Windows.Forms.Timer { Interval = 100 };
				// The timer clicks item B while ShowModal is still running.
				t.Tick += (s, e) => { t.Stop(); menu.Items[1].PerformClick(); };
				t.Start();
				menu.ShowModal();
				Assert.Equal(2, vybrano);
				// Visible being false inside the action shows it ran only after the menu had
				// closed.
				Assert.False(otevreno);
			});
		}

		[Fact]
		public void AutoSaveBoundsObnoviPolohuAVelikost()
		{
			Ui.Run(() =>
			{
				Rectangle r = new Rectangle(60, 70, 420, 310);
				using (ZForm f = new ZForm { Name = "TestAutoSave", AutoSaveBounds = true })
				{
					f.Show();
					f.Bounds = r;
					// DoEvents lets the move and resize be handled before Close saves the bounds.
					Application.DoEvents();
					f.Close();
				}
				// A new form with the same Name and AutoSaveBounds gets the saved size and
				// location back when shown.
				using (ZForm f = new ZForm { Name = "TestAutoSave", AutoSaveBounds = true })
				{
					f.Show();
					Application.DoEvents();
					Assert.Equal(r.Size, f.Size);
					Assert.Equal(r.Location, f.Location);
				}
			});
		}
	}
}
