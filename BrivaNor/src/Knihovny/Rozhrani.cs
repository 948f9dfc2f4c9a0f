using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace BrivaNor.Knihovny
{
	public interface IProgress
	{
		int Minimum { get; set; }
		int Maximum { get; set; }
		int Value { get; set; }
	}

	public interface ITextOutput
	{
		void Print(string fmt, params object[] args);
	}

	public enum ZPaletteType
	{
		Gray,
		SDR
	}

	public static class ZImage
	{
		/// <summary>
		/// First throws InvalidOperationException when no JPEG encoder is installed.
		/// </summary>
		public static void SaveJpeg(Image image, Stream stream, long quality)
		{
			ImageCodecInfo codec = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
			using (EncoderParameters par = new EncoderParameters(1))
			{
				// GDI+ reads JPEG quality as a long from 0 to 100.
				par.Param[0] = new EncoderParameter(Encoder.Quality, quality);
				image.Save(stream, codec, par);
			}
		}
	}
}
