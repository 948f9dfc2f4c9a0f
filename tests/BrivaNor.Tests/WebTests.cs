/*
 * Tests the web helpers against web.py: ZWebClient cookies, headers, uploads and page encoding,
 * and ZWeb.GetEncoding. It also covers how ZWebProxies rates and picks proxies kept in an SQLite
 * file, and the AgilityHelperForm and DataForm windows. Ready[1] of web.py is its HTTP port and
 * Ready[2] is a port that works as a proxy. Each proxy test uses a new database file in the temp
 * folder.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using BrivaNor.Data;
using BrivaNor.Formulare;
using BrivaNor.Knihovny;
using BrivaNor.Knihovny.Web;
using Xunit;

namespace BrivaNor.Tests
{
	public class WebTests
	{
		/// <summary>
		/// Collects the lines printed by ZWebProxies; the lock keeps concurrent Print calls from
		/// mixing inside the StringBuilder.
		/// </summary>
		class Vystup : ITextOutput
		{
			public StringBuilder Text = new StringBuilder();
			public void Print(string fmt, params object[] args) { lock (Text) Text.AppendLine(string.Format(fmt, args)); }
		}

		static string Url(StandIn web, string path)
		{
			return "http://127.0.0.1:" + web.Ready[1] + path;
		}

		[Fact]
		public void KlientDrziCookieAPosilaHlavicky()
		{
			using (var web = new StandIn("web/web.py", "--proxy-port 0"))
			{
				ZWebClient wc = new ZWebClient();
				wc.UserAgentFirefox();
				// /cookie sets sid=abc123, which the client must send with its next request.
				wc.ZDownloadString(Url(web, "/cookie"));
				string echo = wc.ZDownloadString(Url(web, "/echo"));
				Assert.Contains("Cookie: sid=abc123", echo);
				// UserAgentFirefox sets both the Firefox/50.0 agent and an Accept-Language of cs.
				Assert.Contains("Firefox/50.0", echo);
				Assert.Contains("Accept-language: cs", echo, StringComparison.OrdinalIgnoreCase);

				// /echo answers with the method on its first line and the request body at the end.
				Assert.StartsWith("POST\n", wc.ZUploadValues(Url(web, "/echo"), new NameValueCollection { { "a", "1" } }));
				Assert.EndsWith("a=1", wc.ZUploadValues(Url(web, "/echo"), new NameValueCollection { { "a", "1" } }));
				Assert.EndsWith("data", Encoding.UTF8.GetString(wc.ZUploadData(Url(web, "/echo"), "PUT", Encoding.UTF8.GetBytes("data"))));

				// The page declares windows-1250.
				Assert.Contains("Sýkora", wc.ZDownloadString(Url(web, "/page.html")));

				// A login answer: sent on to a relative address, its cookie without a path reaches
				// the pages beside it.
				wc.AllowAutoRedirect = false;
				wc.ZDownloadString(Url(web, "/login/check"));
				// The user cookie from the login answer is sent to /login/echo together with sid.
				Assert.Contains("Cookie: sid=abc123; user=ptak", wc.ZDownloadString(Url(web, "/login/echo")));
			}
		}

		[Fact]
		public void KodovaniZeStranky()
		{
			// The charset is taken from either form of the meta tag, in any letter case;
			// "ISO-8859-2" gives the encoding whose WebName is "iso-8859-2".
			Assert.Equal("windows-1250", ZWeb.GetEncoding("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=windows-1250\">", null).WebName);
			Assert.Equal("iso-8859-2", ZWeb.GetEncoding("<META charset='ISO-8859-2'>", Encoding.UTF8).WebName);
			// Without a charset the given fallback is returned, or UTF-8 when the fallback is
			// null.
			Assert.Equal(Encoding.ASCII, ZWeb.GetEncoding("<p>nic</p>", Encoding.ASCII));
			Assert.Equal(Encoding.UTF8, ZWeb.GetEncoding("<p>nic</p>", null));
		}

		[Fact]
		public void ProxyZeSeznamuVyberAHodnoceni()
		{
			string db = Path.Combine(Path.GetTempPath(), "ptaci-proxy-" + Guid.NewGuid().ToString("N") + ".db");
			ZWebProxies proxies = new ZWebProxies(db);
			Vystup o = new Vystup();
			proxies.SaveToSqlite(o);
			// Saving the list twice adds its proxy only once, so "Added new proxy" is printed
			// once.
			proxies.SaveToSqlite(o);
			Assert.Equal("Added new proxy 127.0.0.1:3128", o.Text.ToString().Trim());

			using (var conn = new BrivaNor.Data.SQLite.SQLiteConnection(db, true))
			{
				conn.Insert(new ZWebProxy { Address = "127.0.0.1:3", Latency = 4.0 });
				conn.Insert(new ZWebProxy { Address = "127.0.0.1:2", Latency = 2.5 });
			}
			// In each call here RandomProxy returns the usable proxy with the lowest latency;
			// first that is 3128 at 0, against 4 and 2.5.
			ZWebProxy p = proxies.RandomProxy();
			// The proxy of the list has no latency yet (0), so it goes first.
			Assert.Equal("127.0.0.1:3128", p.Address);
			// A first success of 2.04 reads back as latency 2.0 with OK 1, and a further 1.0
			// averages to 1.5.
			proxies.OK(p, 2.04);
			p = proxies.RandomProxy();
			Assert.Equal("127.0.0.1:3128", p.Address);
			Assert.Equal(2.0, p.Latency);
			Assert.Equal(1, p.OK);
			proxies.OK(p, 1.0);
			Assert.Equal(1.5, proxies.RandomProxy().Latency);
			// A failure counts as its time plus 30 s: (1.5 + 35) / 2.
			proxies.Error(p, 5);
			p = proxies.RandomProxy();
			Assert.Equal("127.0.0.1:2", p.Address);
			proxies.Error(p, null);
			// A proxy used within the last minute is passed over.
			Assert.Equal("127.0.0.1:3", proxies.RandomProxy(60).Address);
			using (var conn = new BrivaNor.Data.SQLite.SQLiteConnection(db, true))
				Assert.Equal("127.0.0.1:3 (L=4)", ZWebProxy.ToString(conn.Table<ZWebProxy>().First(x => x.Address == "127.0.0.1:3")));
		}

		[Fact]
		public void DobraProxyOdpovidaPresZastupce()
		{
			using (var web = new StandIn("web/web.py", ""))
			{
				string db = Path.Combine(Path.GetTempPath(), "ptaci-proxy-" + Guid.NewGuid().ToString("N") + ".db");
				ZWebProxies proxies = new ZWebProxies(db);
				using (var conn = new BrivaNor.Data.SQLite.SQLiteConnection(db, true))
				{
					conn.Insert(new ZWebProxy { Address = "127.0.0.1:1", Latency = 0.5 });
					conn.Insert(new ZWebProxy { Address = "127.0.0.1:" + web.Ready[2], Latency = 1.0 });
				}
				Vystup o = new Vystup();
				ZWebProxy p = proxies.GoodProxy(o);
				Assert.Equal("127.0.0.1:" + web.Ready[2], p.Address);
				Assert.Contains("Error 127.0.0.1:1 ", o.Text.ToString());
				Assert.Matches("OK 127.0.0.1:" + web.Ready[2] + @" \(L=[0-9.,]+\) = '127.0.0.1'", o.Text.ToString());

				// When every proxy fails, each is tried once and the search ends.
				db = Path.Combine(Path.GetTempPath(), "ptaci-proxy-" + Guid.NewGuid().ToString("N") + ".db");
				proxies = new ZWebProxies(db);
				using (var conn = new BrivaNor.Data.SQLite.SQLiteConnection(db, true))
					conn.Insert(new ZWebProxy { Address = "127.0.0.1:1", Latency = 0.5 });
				// Runs as a task so the wait can be bounded at 20 seconds; Wait delivers the
				// ZException from GoodProxy wrapped in an AggregateException.
				System.Threading.Tasks.Task<ZWebProxy> hledani = System.Threading.Tasks.Task.Run(() => proxies.GoodProxy(null));
				Assert.IsType<ZException>(Assert.Throws<AggregateException>(() => hledani.Wait(20000)).InnerException);
			}
		}

		[Fact]
		public void AgilityVypiseVybraneUzly()
		{
			using (var web = new StandIn("web/web.py", "--proxy-port 0"))
				Ui.Run(() =>
				{
					AgilityHelperForm f = new AgilityHelperForm();
					f.Show();
					Ui.Field<TextBox>(f, "Url").Text = Url(web, "/page.html");
					Ui.Click(f, "BLoad");
					Ui.Field<TextBox>(f, "XPath").Text = "//li[@class='ptak']";
					ListView nodes = Ui.Field<ListView>(f, "Nodes");
					// Column 3 holds each matched node's text, and column 2 shows "ptak" for the
					// first node.
					Assert.Equal(new[] { "Sýkora", "Brhlík" }, nodes.Items.Cast<ListViewItem>().Select(i => i.SubItems[3].Text));
					Assert.Equal("ptak", nodes.Items[0].SubItems[2].Text);
				});
		}

		[Fact]
		public void DataFormNacteAZapiseTabulku()
		{
			// The file lies in a new temp folder, which MkdirForFile creates before WriteXml.
			string fn = Path.Combine(Path.GetTempPath(), "ptaci-data-" + Guid.NewGuid().ToString("N"), "ptaci.xml");
			Func<ZDataTable> tabulka = () =>
			{
				ZDataTable t = new ZDataTable("Ptaci", fn);
				t.Columns.Add("Jmeno", typeof(string));
				t.Columns.Add("Pocet", typeof(int));
				return t;
			};
			ZDataTable puvodni = tabulka();
			puvodni.Rows.Add("Sýkora", 3);
			Misc.MkdirForFile(fn);
			puvodni.WriteXml(fn);

			Ui.Run(() =>
			{
				// The form is given an empty table with the same file name and columns, and its
				// grid shows the row read from that file.
				DataForm f = new DataForm { Table = tabulka() };
				f.Show();
				Assert.Equal("Sýkora", Ui.Field<DataGridView>(f, "Grid")[0, 0].Value);
				f.Table.Rows[0]["Pocet"] = 7;
				// BOk saves the edited table to fn, where a fresh table then reads Pocet as 7.
				Ui.Click(f, "BOk");
			});
			ZDataTable znovu = tabulka();
			znovu.ReadXml(fn);
			Assert.Equal(7, znovu.Rows[0]["Pocet"]);
		}
	}
}
