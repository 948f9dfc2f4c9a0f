/*
 * Keeps a pool of HTTP proxies as ZWebProxy rows in SQLite and ranks them by a smoothed latency.
 * The constructor creates the table. Methods that touch it open their own connection under a lock
 * on the instance. SaveToSqlite adds addresses from a resource list. Recalculate tests rows in
 * parallel on the thread pool. GoodProxy picks the fastest eligible proxy and tests it live. OK
 * and Error record each outcome, and failures raise latency so a bad proxy sinks in the order.
 */
using BrivaNor.Data.SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace BrivaNor.Knihovny.Web
{
    public class ZWebProxies
    {
        /// <summary>
        /// Connection path, opened anew for each operation.
        /// </summary>
        string DB;
        /// <summary>
        /// Set by Recalculate and read by every RecalculateCallback.
        /// </summary>
        ITextOutput Output;
        /// <summary>
        /// Number of queued tests not yet finished. It is changed and read under the instance lock.
        /// </summary>
        int Remains = 0;

        public ZWebProxies(string db)
        {
            DB = db;
            using (SQLiteConnection conn = new SQLiteConnection(DB, true))
                conn.CreateTable<ZWebProxy>();
        }

        /// <summary>
        /// Loops until one proxy answers the IP check. Each failure adds a penalty to that proxy's
        /// latency, and a proxy tried in this call is not picked again. When none is left,
        /// RandomProxy throws and ends the loop.
        /// </summary>
        public ZWebProxy GoodProxy(ITextOutput output, int minUsedSec = 0)
        {
            DateTime begin = DateTime.Now;
            int notUsedSec = minUsedSec;
            while (true)
            {
                // Despite the name, this is the proxy with the lowest latency among those not used
                // within the last minUsedSec seconds, nor, after a failure, since this call began.
                ZWebProxy proxy = RandomProxy(notUsedSec);
                if (output != null) output.Print("Trying proxy {0}...", ZWebProxy.ToString(proxy));
                DateTime start = DateTime.Now;

                try
                {

                    ZWebClient wc = new ZWebClient();
                    wc.ZProxy = proxy;
                    wc.UserAgentMSIE11();
                    // Any exception, including a timeout, counts as a failure. The response body
                    // is only printed.
                    string s = wc.ZDownloadString("http://ip-check.example/ip.php", 30000);
                    OK(proxy, (DateTime.Now - start).TotalSeconds);
                    if (output != null) output.Print("OK {0} = '{1}'", ZWebProxy.ToString(proxy), s);
                    return proxy;                    
                }
                catch (Exception ex)
                {
                    if(output!=null) output.Print("{0} ({1})", ex.Message, ex.GetType().Name);
                    Error(proxy, (DateTime.Now - start).TotalSeconds);
                    if (output != null) output.Print("Error {0}", ZWebProxy.ToString(proxy));
                    // Example: a failure 12.4 s after begin gives 13, so every proxy used since
                    // the call began, this one included, is excluded next time unless minUsedSec
                    // is larger.
                    notUsedSec = Math.Max(minUsedSec, (int)(DateTime.Now - begin).TotalSeconds + 1);
                }
            }
        }

        public ZWebProxy RandomProxy(int minUsedSec = 0)
        {
            lock (this)
            {
                using (SQLiteConnection db = new SQLiteConnection(DB, true))
                {
                    string sql = "select * \r\n";
                    sql += "from ZWebProxy \r\n";
                    sql += "where latency is not null \r\n";
                    // A null LastUsed is replaced by 0 before the comparison.
                    if (minUsedSec > 0) sql += "    and coalesce(LastUsed, 0) < ? \r\n";
                    sql += "order by latency \r\n";

                    // The cutoff is passed even when minUsedSec is 0 and the query has no
                    // placeholder.
                    List<ZWebProxy> list = db.ExecuteRows<ZWebProxy>(sql, DateTime.Now.AddSeconds(-minUsedSec));
                    if (list.Count == 0) throw new ZException("Neexistuje volná proxy");
                    ZWebProxy proxy = list[0];
                    // The WebProxy is rebuilt from Address on every pick.
                    proxy.Proxy = new WebProxy(proxy.Address);
                    return proxy;
                }
            }
        }

        /// <summary>
        /// Counts a success and blends the measured time into Latency. A null latency only updates
        /// LastUsed.
        /// </summary>
        public void OK(ZWebProxy proxy, double? latency)
        {
            if (proxy == null) return;
            lock (this)
            {
                using (SQLiteConnection db = new SQLiteConnection(DB, true))
                {
                    proxy.OK += 1;
                    CommonUpdate(proxy, latency);
                    db.Update(proxy);
                }
            }
        }

        public void Error(ZWebProxy proxy, double? latency)
        {
            if (proxy == null) return;

            lock (this)
            {
                using (SQLiteConnection db = new SQLiteConnection(DB, true))
                {
                    proxy.Error += 1;
                    double? l = proxy.Latency;
                    // Raises the value to at least the elapsed time plus 30 s before blending.
                    // Example: stored 2.0 and a failure after 5 s give Max(2, 35) = 35, which
                    // CommonUpdate averages to 18.5.
                    if(latency!=null) l = Math.Max(proxy.Latency, (double)latency + 30);
                    CommonUpdate(proxy, l);
                    db.Update(proxy);
                }
            }
        }

        /// <summary>
        /// A Latency of 0 counts as not yet measured and is replaced outright. Otherwise the result
        /// is the mean of old and new, rounded to one decimal: 4.0 and 1.4 give 2.7.
        /// </summary>
        private void CommonUpdate(ZWebProxy proxy, double? latency)
        {
            proxy.LastUsed = DateTime.Now;
            if (latency == null) return;
            if(proxy.Latency==0)
            {
                proxy.Latency=Math.Round((double)latency, 1);
                return;
            }

            proxy.Latency = Math.Round(0.5 * proxy.Latency + 0.5 * (double)latency, 1);
        }

        public void SaveToSqlite(ITextOutput output)
        {
            List<string> list = new List<string>();
            string[] lines = ZString.Split(ZRes.Proxies, "\r\n");
            foreach (string line in lines) list.Add(line.Trim());

            lock (this)
            {
                using (SQLiteConnection db = new SQLiteConnection(DB, true))
                {
                    foreach (string adr in list)
                    {
                        string[] a = adr.Split(':');
                        if(a.Length==2 && a[1]=="25") continue; // pry vynechat port 25                      

                        // Matches the exact Address text, so an address repeated in the list is
                        // inserted only once.
                        int n = db.ExecuteScalar<int>("select count(*) from ZWebProxy \r\nwhere Address=?", adr);
                        if (n > 0) continue;

                        // New rows start with zero success and error counts.
                        ZWebProxy proxy = new ZWebProxy() { Address = adr, OK = 0, Error = 0 };
                        db.Insert(proxy);
                        if (output != null) output.Print("Added new proxy {0}", adr);
                    }
                }
            }
        }

        /// <summary>
        /// Queues one test per row and returns without waiting. The where text is appended raw to
        /// the SQL. SetMaxThreads changes the process-wide limit to threads workers and 100 I/O
        /// threads, and the pool refuses a value below the processor count.
        /// </summary>
        public void Recalculate(int threads, string where, ITextOutput output)
        {
            Output = output;
            ThreadPool.SetMaxThreads(threads, 100);
            lock (this)
            {
                using (SQLiteConnection db = new SQLiteConnection(DB, true))
                {
                    string sql = "select * \r\n";
                    sql += "from ZWebProxy \r\n";
                    if (where != null) sql += "where " + where;

                    List<ZWebProxy> list = db.ExecuteRows<ZWebProxy>(sql);
                    for(int i=0;i<list.Count;i++)
                    {
                        ThreadPool.QueueUserWorkItem(RecalculateCallback, list[i]);
                        // Unlike the other methods, output must not be null here, and every
                        // callback uses it too.
                        output.Print("Enqueued {0}", list[i].Address);
                        Remains++;
                    }
                }
            }
   
        }

        /// <summary>
        /// Tests one proxy by fetching a fixed page through it and checking for expected text. It
        /// records OK or Error with the elapsed time, then prints how many tests remain and the
        /// latency before and after.
        /// </summary>
        private void RecalculateCallback(object state)
        {
            ZWebProxy proxy = (ZWebProxy)state;
            int zbyva;
            lock (this) { zbyva = Remains; }
            Output.Print("[{0}] RecalculateCallback: {1} ...", zbyva, proxy.Address);
            proxy.Proxy = new WebProxy(proxy.Address);

            DateTime start = DateTime.Now;
            // The old latency, kept only for the final printout.
            double latency = proxy.Latency;
            string ok = "?";

            try
            {
                ZWebClient wc = new ZWebClient();
                wc.ZProxy = proxy;
                // ZDownloadString passes this encoding to ZWeb.GetEncoding.
                wc.Encoding = Encoding.UTF8;
                wc.UserAgentMSIE11();
                string s = wc.ZDownloadString("http://www.radiobeat.cz/", 30000);
                // A page without the expected text counts as a failure, so a proxy answering with
                // other content is rated as bad.
                if (!s.Contains("rozhlasov")) throw new ZException("Poškozená hlavní stránka beatu");

                double elapsed = (DateTime.Now - start).TotalSeconds;
                OK(proxy, elapsed);
                ok = "OK";
            }
            catch (Exception)
            {
                double elapsed = (DateTime.Now - start).TotalSeconds;
                Error(proxy, elapsed);
                ok = "Error";
            }

            lock (this) 
            {
                Remains--;
                zbyva = Remains; 
            }
            Output.Print("[{0}] {1}:{2}       {3} {4} -> {5}", 
                zbyva,
                proxy.Proxy.Address.Host,
                proxy.Proxy.Address.Port,
                ok, 
                latency,
                proxy.Latency);            
        }
   
    }
}
