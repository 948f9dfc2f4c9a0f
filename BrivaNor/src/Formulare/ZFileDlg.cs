using System.IO;
using System.Windows.Forms;
using BrivaNor.Knihovny;

namespace BrivaNor.Formulare
{
	/// <summary>
	/// Dialogy pro přenosové soubory; začínají v naposledy použitém adresáři (ZReg).
	/// </summary>
	public static class ZFileDlg
	{
		public static string SaveStdPrenos(string ext, string fileName)
		{
			using (SaveFileDialog dlg = new SaveFileDialog())
				return StdPrenos(dlg, ext, fileName);
		}

		public static string OpenStdPrenos(string ext, string fileName)
		{
			using (OpenFileDialog dlg = new OpenFileDialog())
				return StdPrenos(dlg, ext, fileName);
		}

		static string StdPrenos(FileDialog dlg, string ext, string fileName)
		{
			// Offers the given extension first, then all files; for ext "csv" the filter is
			// "*.csv|*.csv|*.*|*.*".
			dlg.Filter = string.Format("*.{0}|*.{0}|*.*|*.*", ext);
			dlg.DefaultExt = ext;
			dlg.FileName = fileName;
			dlg.InitialDirectory = ZReg.Nacti("ZFileDlg", "Prenos", "");
			// On cancel the stored directory is left unchanged and null is returned.
			if (dlg.ShowDialog() != DialogResult.OK) return null;
			ZReg.Uloz("ZFileDlg", "Prenos", Path.GetDirectoryName(dlg.FileName));
			return dlg.FileName;
		}
	}
}
