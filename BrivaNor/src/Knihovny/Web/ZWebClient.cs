/*
 * Extends WebClient so that each download or upload first copies the caller's headers into the
 * request and sends the stored cookies that match the target host and path. After the response, it
 * stores any Set-Cookie values, resolved against a Location header when one is present. Cookies
 * live in a dictionary keyed by name alone, so a same-named cookie from another host replaces the
 * earlier one. Downloads and value uploads can run through a background worker form. A random user
 * agent is taken from a shared pool and handed back on dispose.
 */
using BrivaNor.Formulare.Background;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;

namespace BrivaNor.Knihovny.Web
{
    public class ZWebClient : WebClient
    {
        /// <summary>
        /// Headers set by the caller. AddUserHeaders copies them into Headers before every request,
        /// where they overwrite same-named entries. They stay set across requests.
        /// </summary>
        public WebHeaderCollection UserHeaders { set; get; }
        
        public string LastAddress { set; get; }

        /// <summary>
        /// When true, ZDownloadData and ZUploadValues run the transfer through
        /// BackgroundWorkerForm. ZUploadData ignores this flag.
        /// </summary>
        public bool UseBackgroundWorker = false;                

        /// <summary>
        /// Keyed by cookie name only. Domain, path and expiry are checked in AddCookies when
        /// sending, not when storing.
        /// </summary>
        Dictionary<string, Cookie> Cookies = new Dictionary<string, Cookie>();
        /// <summary>
        /// The agent taken by RandomUserAgent, kept so Dispose can return it to ZUserAgents.
        /// </summary>
        string Agent = null;        

        public ZWebClient()
        {
            UserHeaders = new WebHeaderCollection();
            // AllowAutoRedirect is this class's own property. GetWebRequest copies it onto each
            // request.
            AllowAutoRedirect = true;
        }

        /// <summary>
        /// WebHeaderCollection.Add appends to an existing name, so calling this after another
        /// user-agent method leaves both values under one header.
        /// </summary>
        public void UserAgentFirefox()
        {
            UserHeaders.Add("User-Agent", "Mozilla/5.0 (Windows NT 6.1; WOW64; rv:50.0) Gecko/20100101 Firefox/50.0");
            UserHeaders.Add("Accept", "text/html,*/*");
            UserHeaders.Add("Accept-language", "cs,en-US;q=0.7,en;q=0.3");
        }

        public void UserAgentMSIE11()
        {
            UserHeaders.Add("Accept", "text/html,application/xhtml+xml, */*");
            UserHeaders.Add("Accept-Language", "en");
            UserHeaders.Add("User-Agent", "Mozilla/5.0 (Windows NT 6.1; WOW64; Trident/7.0; rv:11.0) like Gecko");
        }

        public void RandomUserAgent()
        {
            Agent = ZUserAgents.AllocRandom();
            UserHeaders.Add("User-Agent", Agent);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (Agent != null)
                {
                    ZUserAgents.Free(Agent);
                    Agent = null;
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Write-only. It removes any earlier Referer, so setting it again replaces the value
        /// instead of adding a second one.
        /// </summary>
        public string Referer
        {
            set
            {
                if (UserHeaders.AllKeys.Contains("Referer")) UserHeaders.Remove("Referer");
                UserHeaders.Add("Referer", value);
            }
        }
 
        private void AddUserHeaders()
        {
            foreach (string key in UserHeaders)
            {
                // Removing first makes the user value replace any header of that name already on
                // the client instead of joining it.
                if (Headers.AllKeys.Contains(key)) Headers.Remove(key);
                Headers.Add(key, UserHeaders[key]);
            }
        }

        /// <summary>
        /// Builds one Cookie header such as "a=1; b=2" from the stored cookies that match. A domain
        /// with a leading dot is matched as a suffix: ".example.com" becomes "example.com" and is
        /// compared with Right of the host at that length. A domain without the dot must equal the
        /// host exactly. The cookie path must equal the start of the request path, taken with Left.
        /// </summary>
        private void AddCookies(Uri uri)
        {
            // Removed first so a Cookie header from the previous request is not sent again when
            // nothing matches now.
            if (Headers.AllKeys.Contains("Cookie")) Headers.Remove("Cookie");
            StringBuilder sb = new StringBuilder();
            string s1, s2;

            foreach (Cookie cook in Cookies.Values)
            {
                // An expired cookie, such as one deleted by the server, is not sent.
                if (cook.Expire <= DateTime.Now) continue;
                if (cook.Domain.StartsWith("."))
                {
                    s2 = cook.Domain.SafeSubstring(1);
                    s1 = uri.Host.Right(s2.Length);
                    if (s1 != s2) continue;
                }
                else
                {
                    if (uri.Host != cook.Domain) continue;
                }

                s1 = uri.LocalPath.Left(cook.Path.Length);
                if (s1 != cook.Path) continue;

                if (sb.Length > 0) sb.Append("; ");
                sb.AppendFormat("{0}={1}", cook.Name, cook.Value);
           }

            if (sb.Length > 0) Headers.Add("Cookie", sb.ToString());
        }

        /// <summary>
        /// Reads each Set-Cookie value of the last response. The first field must be name=value.
        /// Later fields may set expires, max-age, path or domain, and other attributes are ignored.
        /// A Location header makes the redirect target, not the request address, supply the default
        /// host and path.
        /// </summary>
        private void SaveCookies(Uri uri)
        {
            string s = ResponseHeaders.Get("Location");
            if (!string.IsNullOrEmpty(s)) uri = new Uri(uri, s);

            for (int i = 0; i < ResponseHeaders.Count; i++)
            {
                string key = ResponseHeaders.GetKey(i);
                if (key != "Set-Cookie") continue;

                string[] values = ResponseHeaders.GetValues(i);
                foreach (string text in values)
                {
                    string[] fields = text.Split(';');
                    if (fields == null || fields.Length == 0) continue;

                    string name, value;
                    // If Split2 cannot split the first field, the whole cookie is skipped.
                    if (!ZString.Split2(fields[0], '=', out name, out value)) continue;
                    // A repeated name replaces the stored cookie whatever its domain. Example
                    // default path: for "/a/b/page.php" the last slash is at index 4, giving
                    // "/a/b". For "/page" Max lifts 0 to 1, giving "/".
                    if (Cookies.ContainsKey(name)) Cookies.Remove(name);
                    // Defaults until attributes override them: the cookie never expires, and it is
                    // scoped to the exact host and the folder of the response's path.
                    Cookies.Add(name, new Cookie() { Name = name, Value = value, Expire = DateTime.MaxValue, Domain=uri.Host, Path=uri.LocalPath.Left(Math.Max(1, uri.LocalPath.LastIndexOf('/')))});

                    Cookie cook = Cookies[name];
                    // This loop reuses name and value for the attributes, which is why cook is
                    // read from the dictionary first.
                    for (int j = 1; j < fields.Length; j++)
                    {
                        if (ZString.Split2(fields[j].Trim(), '=', out name, out value))
                        {
                            // Attribute names are compared case-insensitively through ToLower.
                            // Expires and max-age both set Expire, so whichever comes later in the
                            // header wins.
                            if (name.ToLower() == "expires")
                            {
                                string s1 = value;
                                int p = s1.IndexOf(',');
                                // Drops the weekday and turns "07-Jan-2020" into "07 Jan 2020".
                                // Everything after the last space, normally the time zone GMT, is
                                // cut off, and the time is read as universal and kept as local.
                                if (p >= 0) s1 = s1.SafeSubstring(p + 1).Trim();
                                s1 = s1.Replace("-", " ");
                                p = s1.LastIndexOf(' ');
                                if (p >= 0) s1 = s1.SafeSubstring(0, p);
                                DateTime dt;
                                // If the text does not match this exact format, Expire keeps its
                                // previous value.
                                if(DateTime.TryParseExact(s1, "dd MMM yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.AssumeUniversal, out dt))
                                    {
                                        cook.Expire = dt;
                                    }
                            }
                            if (name.ToLower() == "max-age")
                            {
                                long age;
                                // Counted from now. Zero or a negative age gives an expiry not
                                // after now, so AddCookies no longer sends the cookie.
                                if (long.TryParse(value, out age))
                                {
                                    cook.Expire = DateTime.Now.AddSeconds(age);
                                }
                            }
                            if (name.ToLower() == "path")
                            {
                                cook.Path = value;
                            }
                            if (name.ToLower() == "domain")
                            {
                                // Stored as given. A leading dot switches AddCookies to suffix
                                // matching.
                                cook.Domain = value;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Headers and cookies are set before the request and cookies are saved after it, so a
        /// request that throws saves no cookies. LastAddress is set even then. timeoutMs is used
        /// only by the background branch.
        /// </summary>
        public byte[] ZDownloadData(string address, int timeoutMs = 30000)
        {
            LastAddress = address;
            Uri uri = new Uri(address);
            AddUserHeaders();
            AddCookies(uri);
            byte[] data;

            if (UseBackgroundWorker)
            {
                BackgroundWorkerForm<string, byte[]>.AkceHandler h = delegate (IBackgroundApi worker, string arg)
                {
                    return DownloadData(uri);
                };
                data = BackgroundWorkerForm<string, byte[]>.DoWork(null, null, h, timeoutMs);
            }
            else
            {
                data = DownloadData(uri);
            }
            SaveCookies(uri);
            return data;
        }

        public string ZDownloadString(string address, int timeoutMs = 30000)
        {
            // Decoding as ASCII first lets ZWeb.GetEncoding look for a charset in the text. The
            // bytes are then decoded again with the encoding it returns. That encoding is stored
            // in Encoding and carries over to later calls.
            byte[] bajty = ZDownloadData(address, timeoutMs);
            string s = Encoding.ASCII.GetString(bajty, 0, bajty.Length);
            Encoding = ZWeb.GetEncoding(s, Encoding);
            s = Encoding.GetString(bajty, 0, bajty.Length);
            return s;
        }

        public byte[] ZUploadValues(string address, string method, System.Collections.Specialized.NameValueCollection data)
        {
            LastAddress = address;
            Uri uri = new Uri(address);
            AddUserHeaders();
            AddCookies(uri);
            byte[] result;
            if (UseBackgroundWorker)
            {
                BackgroundWorkerForm<string, byte[]>.AkceHandler h = delegate (IBackgroundApi worker, string arg)
                {
                    return UploadValues(uri, method, data);
                };
                // Unlike ZDownloadData, this branch passes a timeout of 0 to DoWork.
                result = BackgroundWorkerForm<string, byte[]>.DoWork(null, null, h, 0);
            }
            else
            {
                result = UploadValues(uri, method, data);
            }
            SaveCookies(uri);
            return result;
        }

        public string ZUploadValues(string address, System.Collections.Specialized.NameValueCollection data)
        {
            byte[] bajty = ZUploadValues(address, "POST", data);
            string s = Encoding.ASCII.GetString(bajty, 0, bajty.Length);
            // Unlike ZDownloadString, this passes null instead of the current Encoding.
            Encoding = ZWeb.GetEncoding(s, null);
            s = Encoding.GetString(bajty, 0, bajty.Length);
            return s;
        }

        /// <summary>
        /// Always runs on the calling thread, whatever UseBackgroundWorker says.
        /// </summary>
        public byte[] ZUploadData(string address, string method, byte[] data)
        {
            LastAddress = address;
            Uri uri = new Uri(address);
            AddUserHeaders();
            AddCookies(uri);
            byte[] result = UploadData(uri, method, data);
            SaveCookies(uri);
            return result;
        }

        /// <summary>
        /// Keeps the ZWebProxy record and applies its WebProxy to the client. Setting null sets
        /// Proxy to null too, so no proxy is used.
        /// </summary>
        public ZWebProxy ZProxy 
        {
            get
            {
                return _zProxy;
            }
            set
            {
                _zProxy = value;
                if (value != null) Proxy = value.Proxy; else Proxy = null;
            }
        }
        ZWebProxy _zProxy = null;

        public bool AllowAutoRedirect { get; set; }

        protected override WebRequest GetWebRequest(Uri address)
        {
            // The cast holds for http and https addresses, where the base class returns an
            // HttpWebRequest.
            HttpWebRequest req = (HttpWebRequest)base.GetWebRequest(address);
            req.AllowAutoRedirect = this.AllowAutoRedirect;
            return req;
        }
    }

}
