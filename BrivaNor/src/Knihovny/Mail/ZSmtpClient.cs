using System.Net.Mail;
using System.Reflection;

namespace BrivaNor.Knihovny.Mail
{
	/// <summary>
	/// Rozšíření třídy SmtpClient
	/// </summary>
	public class ZSmtpClient : SmtpClient
	{
		/// <summary>
		/// Jméno počítače pro příkaz HELO. Pokud nebude nastaveno, bere se jméno hostitele, na
		/// kterém běží SmtpClient, což není od některých SMTP serverů akceptováno
		/// </summary>
		public string Helo
		{
			// Reads the non-public field clientDomain through reflection. If that field is not
			// present, GetField returns null and the access throws NullReferenceException.
			get
			{
				FieldInfo fldClientDomain = typeof(SmtpClient).GetField("clientDomain", 
					BindingFlags.Instance | BindingFlags.NonPublic);

				return (string) fldClientDomain.GetValue(this);
			}
			// Overwrites the same non-public field, so the value is used as the HELO name instead
			// of the local host name.
			set
			{
				FieldInfo fldClientDomain = typeof(SmtpClient).GetField("clientDomain",
					BindingFlags.Instance | BindingFlags.NonPublic);

				fldClientDomain.SetValue(this, value);
			}
		}



		/// <summary>
		/// Nový klient, SMTP server je specifikován v properties PickupDirectoryLocation nebo Host
		/// </summary>
		public ZSmtpClient() : base()
		{
		}

		/// <summary>
		/// Vytvoří se objekt klienta pro daný host
		/// </summary>
		/// <param name="host">SMTP server, na příklad smtp.gmail.com</param>
		public ZSmtpClient(string host) : base(host)
		{
		}

		/// <summary>
		/// Vytvoří se objekt klienta pro daný host a port
		/// </summary>
		/// <param name="host">SMTP server</param>
		/// <param name="port">TCP port, na přídlad 587</param>
		public ZSmtpClient(string host, int port) : base(host, port)
		{
			
		}
	}
}
