using System;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using BrivaNor.Formulare;
using BrivaNor.Knihovny.Mail;
using Xunit;

namespace BrivaNor.Tests
{
	public class MailTests
	{
		[Fact]
		public void ChybaOdeslanaMailemSObrazkyOken()
		{
			string slozka = Path.Combine(Path.GetTempPath(), "ptaci-mail-" + Guid.NewGuid().ToString("N"));
			using (var smtp = new StandIn("smtp/start.sh", slozka))
				Ui.Run(() =>
				{
					ZProgram.ProgramName = "Test";
					new Form { Name = "Okno1" }.Show();
					new Form { Name = "Okno2" }.Show();
					using (ZMsgBox box = new ZMsgBox("Chybova zprava"))
						box.SendError("Chybova zprava 42");
					// The first five characters of the line come before the file's path.
					string soubor = smtp.Process.StandardOutput.ReadLine().Substring(5);
					string mail = File.ReadAllText(soubor);
					Assert.Matches(@"(?m)^Subject: Chyba programu Test\r?$", mail);
					Assert.Contains("Chybova zprava 42", mail);
					// OpenForms at this point holds Okno1 and Okno2, the box having been disposed.
					Assert.Equal(Application.OpenForms.Count, Regex.Matches(mail, "Content-Type: image/jpeg", RegexOptions.IgnoreCase).Count);
					Assert.Contains("Okno1.jpg", mail);
				});
		}

		[Fact]
		public void VlozenyObrazekMaSvojeContentId()
		{
			MailMessage m = new MailMessage("a@b.example", "c@d.example", "s", "t");
			// The image goes into an HTML alternate view as a linked resource, and {0} in the
			// template becomes an img tag pointing at its Content-ID.
			m.ZAttachInlineImage(new byte[] { 1, 2, 3 }, "image/png", "<p>{0}</p>");
			AlternateView v = m.AlternateViews.Single();
			string html = new StreamReader(v.ContentStream).ReadToEnd();
			Assert.Equal("<p><img src='cid:" + v.LinkedResources.Single().ContentId + "'/></p>", html);
			Assert.True(m.IsBodyHtml);
		}
	}
}
