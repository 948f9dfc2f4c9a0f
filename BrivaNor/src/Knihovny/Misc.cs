using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using BrivaNor.Formulare;

namespace BrivaNor.Knihovny
{
    /// <summary>
    /// Různé drobnosti
    /// </summary>
    public static class Misc
    {
        /// <summary>
        /// Vrací ANSI kódovou stránku
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetACP")]
        public extern static UInt32 GetACP();

        #region ArgV0 - cesta k programu

        /// <summary>
        /// Vrací cestu k programu.
        /// </summary>
        public static String GetArgv0()
        {
            // This is the main module of the current process, i.e. the host executable.
            String exeName = Process.GetCurrentProcess().MainModule.FileName;
            // dbgovský vr na .vshost.exe
            exeName = exeName.Replace(".vshost.", ".");
            return exeName;
        }

        /// <summary>
        /// Vrací cestu k adresáři programu.
        /// </summary>
        public static String GetArgv0Path()
        {
            String exeName = GetArgv0();
            // The path is cut at the last backslash, so "C:\app\x.exe" gives "C:\app", and a
            // program in a drive root gives "C:" with no separator.
            int posl = exeName.LastIndexOf('\\');
            if (posl == -1) throw new ArgumentException(ZRes.VExeNeniBackslash);
            exeName = exeName.Remove(posl);
            return exeName;
        }

        /// <summary>
        /// Přidá k cestě adresář programu.
        /// </summary>
        public static String AddArgv0Path(this String src)
        {
            // Empty input is returned unchanged.
            if (src.Length == 0) return src;
            // Inputs of three or more characters that start with a drive letter and colon, or with
            // two backslashes, are returned as they are.
            if (src.Length > 2)
            {
                if (Char.ToUpper(src[0]) >= 'A' && Char.ToUpper(src[0]) <= 'Z' && src[1] == ':') return src;
                if (src[0] == '\\' && src[1] == '\\') return src;
            }
            else if (src.Length > 1)
            {
                // Only a two-character input reaches this branch. A leading backslash is taken
                // relative to the root of the program's location.
                if (src[0] == '\\')
                {
                    String argv0 = GetArgv0Path();
                    if (argv0.Length > 2)
                    {
                        if (Char.ToUpper(argv0[0]) >= 'A' && Char.ToUpper(argv0[0]) <= 'Z' && argv0[1] == ':')
                        {
                            return Path.Combine(argv0.SafeSubstring(0, 3), src.SafeSubstring(1));
                        }
                        if(argv0[0] == '\\' && argv0[1] == '\\')
                        {
                            int back = argv0.IndexOf('\\', 2);
                            if (back >= 0)
                            {
                                back = argv0.IndexOf('\\', back + 1);
                                if (back >= 0)
                                {
                                    return Path.Combine(argv0.SafeSubstring(0, back), src.SafeSubstring(1));
                                }
                            }
                        }
                    }
                }
            }
            // Path.Combine returns src itself when src is rooted, so other absolute forms pass
            // through unchanged.
            return Path.Combine(GetArgv0Path(), src);
        }

        #endregion

        /// <summary>
        /// Vytvoří adresář včetně všech nadřazených adresářů.
        /// </summary>
        public static void MkdirP(String dir)
        {
            if (Directory.Exists(dir)) return;
            String parent = Path.GetDirectoryName(dir);
            // Ancestors are created first. For a root, GetDirectoryName returns null, and the next
            // call sees null == null and stops, so the recursion always ends.
            if (parent == dir) return;
            MkdirP(parent);
            Directory.CreateDirectory(dir);
        }

        /// <summary>
        /// Vytvoří adresář pro soubor.
        /// </summary>
        public static void MkdirForFile(String fileName)
        {
            String dir = Path.GetDirectoryName(fileName);
            MkdirP(dir);
        }

        #region Prerusit

        private static bool _prerusit = false;
        public static bool Prerusit
        {
            get { return _prerusit; }
            set { _prerusit = value; }
        }

		public static void Sleep(int ms)
		{
			// This runs in 10 ms steps, rounding up: 25 gives three steps, about 30 ms. Zero or a
			// negative value returns at once without checking Prerusit. Nothing here clears
			// Prerusit, so once it is set every later Sleep throws on its first step.
			for (int i = 0; i < ms; i += 10)
			{
				DoEvents();
				if (Prerusit) throw new BreakException("{0}", ZRes.PrerusenoUzivatelem);
				Thread.Sleep(10);
			}
		}
		#endregion

        #region DoingEvents

        private static bool _doingEvents = false;
        public static bool DoingEvents
        {
            get { return _doingEvents; }
            private set { _doingEvents = value; }
        }
        public static void DoEvents()
        {
            try
            {
                // The flag lets other code see that it is running inside the message pump. The
                // finally block clears it even when a handler throws.
                DoingEvents = true;
                System.Windows.Forms.Application.DoEvents();
            }
            finally
            {
                DoingEvents = false;
            }
        }

        #endregion

        #region POpen

        /// <summary>
        /// One static buffer serves every call. Each call resets it before the process starts, and
        /// calls from several threads take their turns under POpenLock.
        /// </summary>
        static String Output;
        static readonly object POpenLock = new object();

        public static string POpen(string fileName, string arguments, string stdin = null, string workingDirectory = null, Encoding encoding = null)
        {
            ProcessStartInfo si = new ProcessStartInfo(fileName, arguments);
            si.UseShellExecute = false;
            si.CreateNoWindow = true;
            si.RedirectStandardOutput = true;
            si.RedirectStandardError = true;
            si.StandardOutputEncoding = encoding;
            si.StandardErrorEncoding = encoding;
            if (!String.IsNullOrEmpty(stdin)) si.RedirectStandardInput = true;
            if (!String.IsNullOrEmpty(workingDirectory)) si.WorkingDirectory = workingDirectory;
            lock (POpenLock)
            using (Process p = new Process())
            {
                p.StartInfo = si;
                Output = "";
                p.OutputDataReceived += new DataReceivedEventHandler(proc_DataReceived);
                p.ErrorDataReceived += new DataReceivedEventHandler(proc_DataReceived);
                p.Start();
                if (!String.IsNullOrEmpty(stdin))
                {
                    // Closing the stream tells the child that input has ended. Stdin is redirected
                    // only for a non-empty string.
                    p.StandardInput.Write(stdin);
                    p.StandardInput.Close();
                }
                p.BeginOutputReadLine();
                p.BeginErrorReadLine();
                // WaitForExit without a timeout also waits for the asynchronous readers to reach
                // end of stream, so Output is complete when it is returned.
                p.WaitForExit();
                p.CancelOutputRead();
                p.CancelErrorRead();
                return Output;
            }
        }
        static void proc_DataReceived(object sender, DataReceivedEventArgs e)
        {
            // Stdout and stderr lines are appended in arrival order, each followed by CRLF. Each
            // stream ends with an event whose Data is null, which appends an empty line, so the
            // result ends with extra CRLFs. The two streams are read on two threads, so one line
            // at a time is appended.
            lock (sender) Output = Output + e.Data + "\r\n";
        }

        #endregion

        /// <summary>
        /// Z 'aaaa0000' udělá 'aaaa0001' atd.
        /// </summary>
        public static String IncStr(this String src)
        {
            // Everything from the first digit must parse as one Int32, or the input is returned
            // unchanged, so "ab12c" stays as it is. The number keeps its width with leading
            // zeros: "aaaa0000" gives "aaaa0001" and "a09" gives "a10".
            int index = src.IndexOfAny(new Char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' });
            if (index < 0) return src;
            String res = src.Substring(0, index);
            int num;
            if (Int32.TryParse(src.Substring(index), out num))
            {
                res += (num + 1).ToString().PadLeft(src.Length - index, '0');
                return res;
            }
            else
            {
                return src;
            }
        }

        /// <summary>
        /// Ustřihne řetězec až do nějakého znaku
        /// </summary>
        public static String StripFrom(this String s, params Char[] from)
        {
            if (s == null) return null;
            if(from==null || from.Length==0) throw new ZException("Misc.StripFrom: chybějící parametr from.");
            int i;
            // Each character cuts at its first occurrence in the already shortened string, so the
            // result ends before the earliest of them. Example: "a.b,c" with ',' and '.' gives
            // "a".
            foreach(Char c in from)
            {
                i = s.IndexOf(c);
                if (i >= 0) s = s.Substring(0, i);
            }
            return s;
        }
        /// <summary>
        /// Ustřihne řetězec až do nějakého textu
        /// </summary>
        public static String StripFrom(this String s, String from)
        {
            if (s == null) return null;
            int i = s.IndexOf(from);
            if (i >= 0) s = s.Substring(0, i);
            return s;
        }
        /// <summary>
        /// Ustřihne řetězec až do nějakého textu
        /// </summary>
        public static String StripTo(this String s, String to)
        {
            if (s == null) return null;
            int i = s.IndexOf(to);
            // Everything up to and including the first occurrence is dropped, and without a match
            // the string is returned whole. Example: "k=v=w" with "=" gives "v=w".
            if (i >= 0) s = s.Substring(i + to.Length);
            return s;
        }
        
        /// <summary>
        /// Ostraní všechny bílé znaky z řetězce.
        /// </summary>
        public static string TrimAll(this String s)
        {
            StringBuilder sb = new StringBuilder(s.Length);
            foreach (char c in s)
            {
                if (Char.IsWhiteSpace(c)) continue;
                sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Vrací unikátní název souboru tak, že do něj přidá číslo.
        /// </summary>
        public static String UniqueFilename(String fileName)
        {
            if (!File.Exists(fileName)) return fileName;
            String dir = Path.GetDirectoryName(fileName);
            String filename = Path.GetFileNameWithoutExtension(fileName);
            String ext = Path.GetExtension(fileName);
            int num = 1;
            for (; ; num++)
            {
                // The number goes straight after the base name, so "a.txt" becomes "a1.txt", then
                // "a2.txt". Names taken by directories are skipped as well.
                String newFilename = Path.Combine(dir, filename) + num + ext;
                if (Directory.Exists(newFilename)) continue;
                if (File.Exists(newFilename)) continue;
                return newFilename;
            }
        }

        /// <summary>
        /// Odstraní z výpisu StackTrace cizí volání Runtime lib a knihoven.
        /// </summary>
        public static string RalvatoStackTrace(this String src)
        {
            if (src == null) return src;
            StringBuilder sb = new StringBuilder();
            bool previousWasUnknown = false;
            foreach (String s0 in src.Split(new String[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries))
            {
                String s = s0;
                if (s == null) continue;
                // Only lines containing "Ralvato." are kept. Each run of dropped lines before a
                // kept line becomes one "..." line, and a trailing run leaves no marker.
                if (!s.Contains("Ralvato."))
                {
                    previousWasUnknown = true;
                    continue;
                }
                if (previousWasUnknown)
                {
                    sb.AppendLine("...");
                    previousWasUnknown = false;
                }
                // Fixed source-path prefixes are removed from the kept lines.
                s = s.Replace("E:\\down\\ham\\_user1\\ja\\c\\", "");
                s = s.Replace("C:\\svn\\ja\\c\\", "");
                sb.AppendLine(s);
            }
            return sb.ToString().TrimEnd();
		}

		#region START

		static DateTime _start;
		public static void Start()
		{
            _start = DateTime.Now;
        }
		public static String Stop(String fmt, params object[] args)
		{
			// Example: Stop("load {0}", 3) called 1.5 s after Start gives "load 3   1.500", with
			// the seconds right-aligned in seven characters. The timer then restarts, so
			// consecutive calls measure intervals.
			var res = String.Format("{0} {1,7:0.000}", String.Format(fmt, args), (DateTime.Now - _start).TotalSeconds);
			Debug.Print(res);
			_start = DateTime.Now;
            return res;
		} 

		#endregion

		/// <summary>
		/// Parsuje int, který může být zadaný hexadecimálně (0x)
		/// </summary>
		public static int ParseInt(String s)
		{
            s = s.Trim();
            // "0x1F" gives 31. The hex style allows no sign and reads the bits as two's
            // complement, so "0xFFFFFFFF" gives -1. Decimal input follows the current culture.
            if (s.StartsWith("0x") || s.StartsWith("0X")) return Int32.Parse(s.SafeSubstring(2), NumberStyles.AllowHexSpecifier);
            else return Int32.Parse(s);
		}

		#region DiffObject

		public static String DiffObject(Object a, Object b)
		{
            StringBuilder sb = new StringBuilder();
            var t = a.GetType();
            var t2 = b.GetType();
            foreach (PropertyInfo propa in t.GetProperties())
            {
                try
                {
                    Object o1 = propa.GetValue(a, null);
                    // Properties are matched by name on b's type. A missing property or an indexed
                    // one throws, and that is written as a line with the exception message instead
                    // of aborting. Equal values, including two nulls, are skipped.
                    Object o2 = t2.GetProperty(propa.Name).GetValue(b, null);
                    if (Object.Equals(o1, o2)) continue;
                    sb.AppendFormat("{0}:\t{1}\t{2}\r\n", propa.Name, o1, o2);
                }
                catch (Exception ex)
                {
                    sb.AppendFormat("{0}:\t{1}\t({2})\r\n", propa.Name, ex.Message, ex.GetType().Name);
                }
            }
            return sb.ToString();
		} 

		#endregion

		/// <summary>
		/// Zjistí jestli je soubor obsazen jiým programem.
		/// </summary>
		public static Boolean FileIsBusy(String fileName)
		{
			try
			{
				if (!File.Exists(fileName)) return false;
				// The file is opened for exclusive read-write access, and any IOException,
				// including a sharing violation, counts as busy. An UnauthorizedAccessException,
				// for example for a read-only file, is not caught.
				using (FileStream stream = File.Open(fileName, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
				{
					return false;
				}
			}
			catch (IOException)
			{
				return true;
			}
		}

		/// <summary>
		/// Zjištuje, jestli jsem spuštěn pod mono.
		/// </summary>
		public static Boolean IsRunningOnMono()
		{
            return Type.GetType("Mono.Runtime") != null;
		}

        /// <summary>
        /// Odstraní diakritiku: rozloží znaky (např. 'ů' na 'u' + kombinující kroužek) a kombinující znaky vynechá.
        /// </summary>
        public static String OdstranDiakritiku(this String s)
        {
            s = s.Normalize(NormalizationForm.FormD);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (CharUnicodeInfo.GetUnicodeCategory(s[i]) == UnicodeCategory.NonSpacingMark) continue;
                sb.Append(s[i]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Zjišťuje, jaké kódování má soubor.
        /// </summary>
        public static Encoding DetectTextEncoding(string filename, int taster = 1000)
        {
            byte[] b;
            // The file buffer size is taster too. At most taster bytes are read, and the
            // byte-array overload then examines all of them.
            using (FileStream fs = new FileStream(filename, FileMode.Open, System.Security.AccessControl.FileSystemRights.Read, FileShare.Read, taster, FileOptions.None))
            {
                Int32 offset = 0;
                Int64 lb = fs.Length;
                if (lb > taster) lb = taster;
                if (lb > Int32.MaxValue)
                {
                    // For convenience. If you want to read more than 2 GiB data then modify this :)
                    // Not to be used for files anyways, since this function will be UI-blocking
                    throw new IOException("File is too long");
                }
                int numBytesToRead = (int)lb;
                // Allocate buffer space and read the block from disk
                b = new byte[numBytesToRead];
                while (numBytesToRead > 0)
                {
                    // Read may return fewer bytes than asked for, so the loop continues until the
                    // block is full.
                    int n = fs.Read(b, offset, numBytesToRead);
                    if (n == 0)
                    {
                        // Can happen if offset+numBytes > bytes.Length, which may be caused e.g. by deleting a file while we're reading it.
                        throw new EndOfStreamException("Read behind EOF");
                    }

                    // Move to the next part of the file
                    offset += n;
                    numBytesToRead -= n;
                }
            }
            return DetectTextEncoding(b,taster);
        }
        /// <summary>
        /// Zjišťuje, jaké kódování má soubor.
        /// </summary>
        public static Encoding DetectTextEncoding(Byte[] b, int taster = 1000)
        {
            // Byte order marks are tested first. A buffer shorter than a mark just skips that
            // test.
            if (b.Length >= 4 && b[0] == 0 && b[1] == 0 && b[2] == 0xfe && b[3] == 0xff)
            {
                return Encoding.GetEncoding("utf-32BE");
            }
            // The UTF-32 little-endian mark begins with the same two bytes as the UTF-16
            // little-endian mark. This test must therefore run before the two-byte test below, or
            // such files would be reported as UTF-16.
            if (b.Length >= 4 && b[0] == 0xff && b[1] == 0xfe && b[2] == 0 && b[3] == 0)
            {
                return Encoding.UTF32;
            }
            if (b.Length >= 2 && b[0] == 0xfe && b[1] == 0xff)
            {
                return Encoding.BigEndianUnicode;
            }
            if (b.Length >= 2 && b[0] == 0xff && b[1] == 0xfe)
            {
                return Encoding.Unicode;
            }
            if (b.Length >= 3 && b[0] == 0xef && b[1] == 0xbb && b[2] == 0xbf)
            {
                return Encoding.UTF8;
            }
            if (b.Length >= 3 && b[0] == 0x2b && b[1] == 0x2f && b[2] == 0x76)
            {
                return Encoding.UTF7;
            }
            // Test UTF-8 without BOM : a series of 2-byte values between 0xC280 and 0xDFBF or 3-byte values between 0xE0A080 and 0xEFBFBF = likelyhood 1 / 1985 (UTF-16) and 1 / 64897936 (UTF-32)
            if (taster == 0 || taster > b.Length) taster = b.Length;
            // taster has just been clamped to the buffer length, with 0 meaning the whole buffer,
            // so every index below taster is valid.
            int i = 0;
            bool probablyUtf8 = false;
            // The scan stops four bytes short of taster so the look-ahead up to b[i + 3] stays in
            // range, and the last few bytes are never examined. One byte that fits no pattern ends
            // the scan and rules out UTF-8. Pure ASCII leaves the flag false and falls through to
            // the later tests.
            while (i < taster - 4)
            {
                if (b[i] <= 0x7F) { i++; continue; }
                if (b[i] >= 0xC2 && b[i] <= 0xDF && b[i + 1] >= 0x80 && b[i + 1] < 0xC0) { i += 2; probablyUtf8 = true; continue; }
                if (b[i] >= 0xE0 && b[i] <= 0xEF && b[i + 1] >= 0x80 && b[i + 1] < 0xC0 && b[i + 2] >= 0x80 && b[i + 2] < 0xC0) { i += 3; probablyUtf8 = true; continue; }
                if (b[i] >= 0xF0 && b[i] <= 0xF4 && b[i + 1] >= 0x80 && b[i + 1] < 0xC0 && b[i + 2] >= 0x80 && b[i + 2] < 0xC0 && b[i + 3] >= 0x80 && b[i + 3] < 0xC0) { i += 4; probablyUtf8 = true; continue; }
                probablyUtf8 = false;
                break;
            }
            if (probablyUtf8)
            {
                return Encoding.UTF8;
            }
            // Test UTF-16BE without BOM : trailing 0x0000 in 2 from 2 bytes
            double probilityThreshold = 0.1;
            int n = 0;
            // This counts zero bytes at even offsets but divides by all bytes examined, so
            // UTF-16BE text of ASCII characters scores near 0.5. Example: 1000 bytes with 101
            // zeros at even offsets gives 0.101, which is above the 0.1 threshold. For an empty
            // buffer taster is 0, 0/0 is NaN, and the comparison is false.
            for (i = 0; i < taster; i += 2) if (b[i] == 0) n++;
            if ((double)n / taster > probilityThreshold)
            {
                return Encoding.BigEndianUnicode;
            }
            // Test UTF-16LE
            n = 0;
            // This is the same test at odd offsets. Because big-endian is tested first, a buffer
            // with many zeros at both parities is reported as big-endian.
            for (i = 1; i < taster; i += 2) if (b[i] == 0) n++;
            if ((double)n / taster > probilityThreshold)
            {
                return Encoding.Unicode;
            }
            // default
            for (i = 0; i < taster - 9; i++)
            {
                // Each position accepts either of two byte values, one per letter case, and the
                // last byte must equal 0x3d. The first pattern is eight bytes long and the second
                // nine. The loop bound taster - 9 keeps b[i + 8] in range.
                if ((b[i] == 0x63 || b[i] == 0x43) && (b[i + 1] == 0x68 || b[i + 1] == 0x48) && (b[i + 2] == 0x61 || b[i + 2] == 0x41) && (b[i + 3] == 0x72 || b[i + 3] == 0x52) && (b[i + 4] == 0x73 || b[i + 4] == 0x53) && (b[i + 5] == 0x65 || b[i + 5] == 0x45) && (b[i + 6] == 0x74 || b[i + 6] == 0x54) && b[i + 7] == 0x3d
                    ||
                    (b[i] == 0x65 || b[i] == 0x45) && (b[i + 1] == 0x6e || b[i + 1] == 0x4e) && (b[i + 2] == 0x63 || b[i + 2] == 0x43) && (b[i + 3] == 0x6f || b[i + 3] == 0x4f) && (b[i + 4] == 0x64 || b[i + 4] == 0x44) && (b[i + 5] == 0x69 || b[i + 5] == 0x49) && (b[i + 6] == 0x6e || b[i + 6] == 0x4e) && (b[i + 7] == 0x67 || b[i + 7] == 0x47) && b[i + 8] == 0x3d
                   )
                {
                    if (b[i] == 0x63 || b[i] == 0x43) i += 8;
                    else i += 9;
                    // One optional opening byte is skipped. The name then runs over the accepted
                    // byte ranges and stops at taster.
                    if (b[i] == 0x22 || b[i] == 0x27) i++;
                    int j = i;
                    while (i < taster && ((b[i] >= 0x41 && b[i] <= 0x5a) || (b[i] >= 0x61 && b[i] <= 0x7a) || (b[i] >= 0x30 && b[i] <= 0x39) || b[i] == 0x2d || b[i] == 0x5f)) i++;
                    byte[] ea = new byte[i - j];
                    Array.Copy(b, j, ea, 0, i - j);
                    String es;
                    try
                    {
                        es = Encoding.ASCII.GetString(ea);
                        // Encoding.GetEncoding throws for an empty or unknown name. The catch
                        // swallows that, and the break below ends the scan at the first match, so
                        // a bad name falls back to Encoding.Default instead of trying later
                        // matches.
                        return Encoding.GetEncoding(es);
                    }
                    catch { };
                    break;
                }
            }
            return Encoding.Default;
        }
        /// <summary>
        /// Formátuje bajty do human readable formátu. Nepoužívejte na &lt;100.
        /// </summary>
        public static String FormatBytes(Int64 bytes)
        {
            // Each unit gets two decimals below 10, one below 100 and none above, so about three
            // significant digits show. Example: 1536 gives "1.50 KB" and 150000 gives "146 KB".
            // The gigabyte and terabyte bounds are cast to Int64 because 10 * 1024^3 overflows
            // Int32. The decimal separator follows the current culture.
            if (bytes < 1024) return String.Format("{0} B", bytes);
            else if (bytes < 10 * 1024) return String.Format("{0:F2} KB", bytes / 1024.0);
            else if (bytes < 100 * 1024) return String.Format("{0:F1} KB", bytes / 1024.0);
            else if (bytes < 1024 * 1024) return String.Format("{0:F0} KB", bytes / 1024.0);
            else if (bytes < 10 * 1024 * 1024) return String.Format("{0:F2} MB", bytes / (1024.0 * 1024));
            else if (bytes < 100 * 1024 * 1024) return String.Format("{0:F1} MB", bytes / (1024.0 * 1024));
            else if (bytes < 1024 * 1024 * 1024) return String.Format("{0:F0} MB", bytes / (1024.0 * 1024));
            else if (bytes < (Int64)10 * 1024 * 1024 * 1024) return String.Format("{0:F2} GB", bytes / (1024.0 * 1024 * 1024));
            else if (bytes < (Int64)100 * 1024 * 1024 * 1024) return String.Format("{0:F1} GB", bytes / (1024.0 * 1024 * 1024));
            else if (bytes < (Int64)1024 * 1024 * 1024 * 1024) return String.Format("{0:F0} GB", bytes / (1024.0 * 1024 * 1024));
            else return String.Format("{0:F2} TB", bytes / (1024.0 * 1024 * 1024 * 1024));
        }
        public static void TestFormatBytes()
        {
        }

        /// <summary>
        /// Convertuje řetězce jako 1kB, 45.1MB, 36GB na decimal.
        /// </summary>
        public static Decimal ParseBytes(this String str)
        {
            Decimal r = 0;
            str = str.Replace(",", ".");
            str = str.Replace(" ", "").Trim().ToUpper();
            // At least one letter must follow the number, and that letter picks the multiplier.
            // Examples: "36GB" gives 36 × 1073741824 = 38654705664, "500" with no letter gives 0,
            // and an unknown letter leaves the number unscaled.
            Match m = Regex.Match(str, "([0-9.]+)([A-Z])+?B?");
            if (m.Success)
            {
                Decimal n;
                if (Decimal.TryParse(m.Groups[1].Value, NumberStyles.Any, CultureInfo.InvariantCulture, out n))
                {
                    r = n;
                }
                switch (m.Groups[2].Value)
                {
                    case "K":
                        r *= 1024;
                        break;
                    case "M":
                        r *= 1024 * 1024;
                        break;
                    case "G":
                        r *= 1024 * 1024 * 1024;
                        break;
                    case "T":
                        // The cast to Decimal comes first because 1024^4 overflows Int32. The
                        // gigabyte factor 1073741824 still fits.
                        r *= (Decimal)1024 * 1024 * 1024 * 1024;
                        break;
                    case "P":
                        r *= (Decimal)1024 * 1024 * 1024 * 1024 * 1024;
                        break;
                }
            }
            return r;
        }

        /// <summary>
        /// MeasureString vrací v některých fontech šířku na desetiny. Nad bitmapou je to o trošku jinak.
        /// </summary>
        public static SizeF TextSizePrecise(Graphics graphics, String text, Font font, StringFormat format = null)
        {
            if (String.IsNullOrEmpty(text)) return new SizeF(0, 0);
            if (format == null)
            {
                // The format is created once and then shared. GenericTypographic measures without
                // the padding MeasureString adds, and MeasureTrailingSpaces keeps trailing spaces
                // in the width.
                if(PreciseStringFormat==null)
                {
                    PreciseStringFormat = new StringFormat(StringFormat.GenericTypographic);
                    PreciseStringFormat.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
                }
                format = PreciseStringFormat;
            }
            // The 1000 × 1000 box bounds the measurement, and longer text wraps inside it.
            var layout = new RectangleF(0, 0, 1000, 1000);
            CharacterRange fullRange = new CharacterRange(0, text.Length);
            // This changes the format object itself, including one supplied by the caller.
            format.SetMeasurableCharacterRanges(new CharacterRange[] { fullRange });
            Region[] regions = graphics.MeasureCharacterRanges(text, font, layout, format);
            layout = regions[0].GetBounds(graphics);
            foreach (Region region in regions) region.Dispose();
            // Right and Bottom include the region's offset from the origin.
            return new SizeF(layout.Right, layout.Bottom);
        }
        public static StringFormat PreciseStringFormat = null;

        public static void Swap<T>(ref T a, ref T b)
        {
            T c = a;
            a = b;
            b = c;
        }

        /// <summary>
        /// Zjistí jestli mám práva administrátora
        /// </summary>
        public static Boolean IsRunAsAdmin()
        {
            // Under UAC, a non-elevated process of an administrator account gets false here.
            System.Security.Principal.WindowsIdentity id = System.Security.Principal.WindowsIdentity.GetCurrent();
            System.Security.Principal.WindowsPrincipal principal = new System.Security.Principal.WindowsPrincipal(id);
            return principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Vrací ProcessStartInfo pro spuštění programu s právy administrátora.
        /// </summary>
        public static ProcessStartInfo AdminStartInfo()
        {
            // Verb "runas" only takes effect with UseShellExecute true. No arguments are passed.
            return new ProcessStartInfo { UseShellExecute = true, WorkingDirectory = Environment.CurrentDirectory, FileName = GetArgv0(), Verb = "runas" };
        }

        /// <summary>
        /// Nastartují si to jako administrátor a ukončí.
        /// </summary>
        public static void RunMeAsAdmin()
        {
            if (IsRunAsAdmin()) return;
            ProcessStartInfo si = new ProcessStartInfo();
            si.FileName = GetArgv0();
            // Each argument is quoted by the rules of the Windows command line, so one with spaces
            // or quotes stays one.
            si.Arguments = String.Join(" ", ZProgram.Args.Select(a => "\"" + Regex.Replace(Regex.Replace(a, @"(\\*)""", @"$1$1\"""), @"(\\+)$", "$1$1") + "\""));
            si.Verb = "runas";
            try
            {
                // On .NET Framework, ProcessStartInfo defaults to UseShellExecute true, which
                // runas needs. Declining the elevation prompt throws, which leads to the error
                // message.
                Process.Start(si);
            }
            catch
            {
                ZMsgBox.Error("Nelze získat práva administrátora.");
            }
            // The current process exits whether or not the elevated one started.
            Environment.Exit(0);
        }

        /// <summary>
        /// Vytvoří adresář v adresáři pro temp.
        /// </summary>
        public static String CreateTempDir()
        {
            while (true)
            {
                // The name is two non-negative random Int32 values written back to back. A name
                // already used by a file or directory is drawn again.
                String name = ZProgram.Random.Next().ToString() + ZProgram.Random.Next().ToString();
                String path = Path.Combine(Path.GetTempPath(), name);
                if (File.Exists(path)) continue;
                if (Directory.Exists(path)) continue;
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// Na pár desetin přesnější MeasureString
        /// </summary>
        public static SizeF MeasureTextExact(Graphics g, string text, Font font, StringFormat format = null)
        {
            // A format supplied by the caller keeps MeasureTrailingSpaces afterwards.
            if (format == null) format = new StringFormat();
            format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
            var layout = new RectangleF(0, 0, 1000, 1000);

            var fullRange = new CharacterRange[] { new CharacterRange(0, text.Length) };
            format.SetMeasurableCharacterRanges(fullRange);
            var regions = g.MeasureCharacterRanges(text, font, layout, format);
            layout = regions[0].GetBounds(g);
            foreach (Region region in regions) region.Dispose();
            // Only the region's size is returned, without its offset, unlike TextSizePrecise.
            return layout.Size;
        }

	}
}
