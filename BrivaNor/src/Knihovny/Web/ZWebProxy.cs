using System;
using BrivaNor.Data.SQLite;
using System.Net;

namespace BrivaNor.Knihovny.Web
{
    /// <summary>
    /// Shows a cookie as "Name=Value" in the debugger.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{Name}={Value}")]
    public class Cookie
    {
        #region Properties (5)

        public string Name 
        { 
            get { return this.name; } 
            set { this.name = value; } 
        }

        public string Value 
        { 
            get { return this.value; } 
            set { this.value = value; } 
        }

        public DateTime Expire 
        { 
            get { return this.expire; } 
            set { this.expire = value; } 
        } 

        public string Domain 
        { 
            get { return this.domain; } 
            set { this.domain = value; } 
        } 
        
        public string Path 
        { 
            get { return this.path; } 
            set { this.path = value; } 
        } 
        #endregion Properties

        private string name;

        private string value;

        private DateTime expire;

        private string domain;

        private string path;
    }

    /// <summary>
    /// Encapsulates web proxy
    /// </summary>
    public class ZWebProxy
    {
        #region Properties (7)

        /// <summary>
        /// Gets or sets the unique ID
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id
        {
            // The database assigns this value when the record is inserted.
            get { return this.id; }
            set { this.id = value; }
        }

        /// <summary>
        /// Gets or sets the Address of the proxy (IP:Port), for example: 203.0.113.15:3128
        /// </summary>
        public string Address
        {
            get { return this.address; }
            set { this.address = value; }
        }

        /// <summary>
        /// Gets or sets the OK used by proxy
        /// </summary>
        public int OK
        {
            get { return this.ok; }
            set { this.ok = value; }
        }

        /// <summary>
        /// Gets or sets the Error of used by proxy
        /// </summary>
        public int Error
        {
            get { return this.error; }
            set { this.error = value; }
        }

        /// <summary>
        /// Gets or sets the last date used
        /// </summary>
        public DateTime LastUsed
        {
            // If this was never set, it holds DateTime.MinValue.
            get { return this.lastUsed; }
            set { this.lastUsed = value; }
        }

        /// <summary>
        /// Gets or sets the latency
        /// </summary>
        public double Latency
        {
            get { return this.latency; }
            set { this.latency = value; }
        }

        /// <summary>
        /// Gets or sets WebProxy instance
        /// </summary>
        [Ignore]
        public WebProxy Proxy
        {
            // This is not stored in the database, so a record read back from it has no proxy until
            // one is built again from Address.
            get { return this.proxy; }
            set { this.proxy = value; }
        }

        #endregion Properties

        /// <summary>
        /// Returns string with data
        /// </summary>
        /// <param name="proxy"></param>
        /// <returns></returns>
        public static string ToString(ZWebProxy proxy)
        {
            // A missing wrapper gives "(null)" instead of an exception, so it can be logged
            // directly; a record read back from the database, with no Proxy yet, shows its Address.
            if (proxy == null) return "(null)";
            if (proxy.Proxy == null) return string.Format("{0} (L={1})", proxy.Address, proxy.Latency);
            return string.Format("{0}:{1} (L={2})", proxy.Proxy.Address.Host, proxy.Proxy.Address.Port, proxy.Latency);
        }

        /// <summary>
        /// Returns local proxy for Fiddler
        /// </summary>
        public static ZWebProxy Fiddler { get { return new ZWebProxy() { Proxy = new WebProxy("127.0.0.1", 8888) }; } }

        /// <summary>
        /// Creates a new S-Tunnel proxy
        /// </summary>
        /// <param name="tcpPort"></param>
        /// <returns></returns>
        public static ZWebProxy STunnel(int tcpPort)
        {
            // The port becomes part of the proxy URI, so it must be a valid TCP port.
            return new ZWebProxy() { Proxy = new WebProxy("127.0.0.1", tcpPort) };
        }

        #region Fields (7)

        /// <summary>
        /// Unique ID
        /// </summary>
        private int id;

        private string address;
        private int ok;
        private int error;
        private DateTime lastUsed;
        private double latency;
        private WebProxy proxy;

        #endregion Fields
    }

}
