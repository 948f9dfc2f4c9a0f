using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;

namespace BrivaNor
{
	/// <summary>
	/// Texty a obrázky knihovny. The art is missing, so each image is a blank placeholder of its
	/// size.
	/// </summary>
	public static class ZRes
	{
		public const string VExeNeniBackslash = "V cestě k programu není zpětné lomítko.";
		public const string PrerusenoUzivatelem = "Přerušeno uživatelem";
		public const string PracujiCekejte = "Pracuji, čekejte prosím";
		public const string GridDataError = "Chybná hodnota v tabulce.";

		public static Image Info32 { get { return new Bitmap(32, 32); } }
		public static Image Error32 { get { return new Bitmap(32, 32); } }
		public static Image Question32 { get { return new Bitmap(32, 32); } }
		public static Image Accept16 { get { return new Bitmap(16, 16); } }
		public static Image Error16 { get { return new Bitmap(16, 16); } }
		public static Image Email16 { get { return new Bitmap(16, 16); } }
		public static Image Bluetooth16 { get { return new Bitmap(16, 16); } }

		/// <summary>
		/// Seznam proxy, jedna host:port na řádek (vložený soubor Resources/Proxies.txt).
		/// </summary>
		public static string Proxies
		{
			get
			{
				using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("BrivaNor.Resources.Proxies.txt"))
				using (StreamReader r = new StreamReader(s, Encoding.UTF8))
					return r.ReadToEnd();
			}
		}
	}
}
