/*
 * A modal message dialog. Static helpers build a box with formatted text, an icon and a set of
 * buttons, show it and return the chosen DialogResult. OnLoad puts the queued Buttons on the form,
 * or a default OK if there are none, and then the layout step grows the text area to fit and lines
 * the buttons up below the white panel. A small mail button sends the shown text by SMTP, with a
 * JPEG of every open form attached, and reports the outcome in its icon and tooltip. The form
 * opens TopMost and clears that once shown.
 */
using BrivaNor.Knihovny;
using BrivaNor.Knihovny.Mail;
using BrivaNor.Knihovny.Web;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Windows.Forms;

namespace BrivaNor.Formulare
	{
	public class ZMsgBox : ZForm
		{
		private Panel panel1;
		private TextBox textBox1;
		private PictureBox pictureBox1;
		private Button BMail;
		private IContainer components = null;

		/// <summary>
		/// The text goes through String.Format, so literal braces must be doubled, and a bad
		/// placeholder throws FormatException before any dialog exists.
		/// </summary>
		public static DialogResult Info(String fmt,params object[] args)
			{
			ZMsgBox mb = new ZMsgBox() { textBox1 = { Text = String.Format(fmt,args) }, Buttons = { new Button(){Text="&OK",DialogResult=DialogResult.OK} }, pictureBox1 = { Image = ZRes.Info32 } };
			return mb.SafeShowDialog();
			}
		
		public static DialogResult Error(String fmt,params object[] args)
			{
			ZMsgBox mb = new ZMsgBox() { textBox1 = { Text = String.Format(fmt,args) }, Buttons = { new Button(){Text="&OK",DialogResult=DialogResult.OK} }, pictureBox1 = { Image = ZRes.Error32 } };
			return mb.SafeShowDialog();
			}

		public static DialogResult YesNo(String fmt,params object[] args)
			{
			ZMsgBox mb = new ZMsgBox() { textBox1 = { Text = String.Format(fmt,args) }, Buttons = {
				new Button(){ Text="&Ano", DialogResult = DialogResult.Yes },
				new Button(){ Text="&Ne", DialogResult = DialogResult.No}
				},
				pictureBox1 = { Image = ZRes.Question32 } };
			return mb.SafeShowDialog();
			}

		public static DialogResult YesNoCancel(String fmt, params object[] args)
			{
			ZMsgBox mb = new ZMsgBox() { textBox1 = { Text = String.Format(fmt,args) }, Buttons = {
			 new Button(){ Text="&Ano", DialogResult = DialogResult.Yes },
				new Button(){ Text="&Ne", DialogResult = DialogResult.No},
				new Button(){ Text="&Storno", DialogResult = DialogResult.Cancel }
				},
				pictureBox1 = { Image = ZRes.Question32 } };
			return mb.SafeShowDialog();
			}

		public ZMsgBox()
			{
			InitializeComponent();
			Text = ZProgram.ProgramName;
			}

		public ZMsgBox(String fmt,params object[] args) : this()
			{
			textBox1.Text = String.Format(fmt,args);
			}

		/// <summary>
		/// Must be filled before the form loads. List order gives the left-to-right position and
		/// the tab order, and the first entry becomes AcceptButton.
		/// </summary>
		public List<Button> Buttons = new List<Button>();

		override protected void OnLoad(EventArgs e)
			{
			foreach(Button b in Buttons)
				Controls.Add(b);
			// Adding a default OK keeps Buttons[0] valid for AcceptButton and for the layout that
			// follows.
			if(Buttons.Count==0)
				{
				Button ok = new Button(){ Text="&OK",DialogResult=DialogResult.OK };
				Buttons.Add(ok);
				Controls.Add(ok);
				}
			// Enter triggers the first button and Escape the last one added in OnLoad (the mail
			// button is Controls[0]).
			AcceptButton = Buttons[0];
			CancelButton = Controls[Controls.Count-1] as IButtonControl;
			PrepocitejLayout();
			base.OnLoad(e);
			}
		void PrepocitejLayout()
			{
			panel1.Width = ClientRectangle.Width;
			Rectangle r = Screen.GetWorkingArea(this);
			// Text width is limited to 90% of the working area, then capped by the kind of text:
			// on a 1920 px wide area, 1728 becomes 1500 for multi-line text and 600 for a single
			// line.
			int vmax = r.Width*9/10;
			bool multiline = textBox1.Text.Contains("\n");
			if(multiline)
				{
				if(vmax>1500)vmax = 1500;
				}
			else
				{
				if(vmax>600)vmax = 600;
				}
			Size sz = TextRenderer.MeasureText(textBox1.Text,textBox1.Font,new Size(vmax,r.Height-50));
			// Floor of line count times font height plus 2: three lines at a 16 px font height
			// need at least 50 px.
			int minHeight = textBox1.Text.Split(new char[]{'\n'}).Length*textBox1.Font.Height+2;
			if(minHeight>sz.Height)
				sz.Height = minHeight;
			// The row must be at least wide enough for the icon offset, the mail button, a 30 px
			// gap and every button with its margins.
			int x = pictureBox1.Left+BMail.Width+30;
			foreach(Button b in Buttons)
				x += b.Width+b.Margin.Left+b.Margin.Right;
			int w = Math.Max(sz.Width, x);
			// Form, panel and text box grow by the same amount, so the margins stay put. Nothing
			// shrinks below the designer sizes.
			int dw = w - textBox1.Width;
			if(dw > 0)
				{
				Width += dw;
				panel1.Width += dw;
				textBox1.Width += dw;
				}
			int dh = sz.Height - textBox1.Height;
			if(dh>0)
				{
				Height += dh;
				panel1.Height += dh;
				textBox1.Height += dh;
				}
			x = pictureBox1.Left;
			// Centres the button row vertically in the strip between the panel's bottom and the
			// client bottom, using the first button's height.
			int y =  ((ClientRectangle.Bottom-panel1.Bottom)-Buttons[0].Height) / 2 + panel1.Bottom;
			int n = 1;
			foreach(Button b in Buttons)
				{
				b.Location = new Point(x,y);
				x = b.Right + b.Margin.Left + b.Margin.Right;
				b.TabIndex = n++;
				}
			// The mail button sits 16 px from the right edge on the same row and comes last in tab
			// order.
			BMail.Location = new Point(ClientRectangle.Right-16-BMail.Width,y);
			BMail.TabIndex = n++;
			}

		private void BMail_Click(object sender,EventArgs e)
			{
			try
				{
				Cursor = Cursors.WaitCursor;
				// Runs on the UI thread and blocks until sending ends. Failures show in the
				// tooltip instead of propagating.
				SendError(textBox1.Text);
				BMail.Image = ZRes.Accept16;
				toolTip1.SetToolTip(BMail,"E-mail byl odeslán");
				}
			catch(Exception ee)
				{
				BMail.Image = ZRes.Error16;
				toolTip1.SetToolTip(BMail,"Chyba: "+ee.Message);
				}
			finally{ Cursor = Cursors.Default; }
			}

		/// <summary>
		/// Attachment streams stay open until Send has read them and are disposed in the finally
		/// block, even when sending fails.
		/// </summary>
		public void SendError(String body)
			{
			List<MemoryStream> streams = new List<MemoryStream>();
			try
				{
				// The sender's local part is the executable's name without its extension.
				String from = Path.GetFileNameWithoutExtension(Misc.GetArgv0()) + "@reports.example";
				MailMessage msg = new MailMessage(from,"errors@reports.example","Chyba programu "+ZProgram.ProgramName,body);
				foreach(Form form in Application.OpenForms)
					{
					Bitmap bmp = new Bitmap(form.Width,form.Height);
					try
						{
						// A form owned by another thread is drawn on that thread through Invoke.
						if(form.InvokeRequired)
							form.Invoke((MethodInvoker)delegate{ form.DrawToBitmap(bmp,new Rectangle(Point.Empty,form.Size)); });
						else
							form.DrawToBitmap(bmp,new Rectangle(Point.Empty,form.Size));
						// Encodes at JPEG quality 80 into a temporary stream, then wraps the bytes
						// in a new stream that the attachment can keep.
						byte[] data;
						using(MemoryStream jpeg = new MemoryStream())
							{
							ZImage.SaveJpeg(bmp,jpeg,80);
							data = jpeg.ToArray();
							}
						MemoryStream stream = new MemoryStream(data);
						streams.Add(stream);
						msg.Attachments.Add(new Attachment(stream,form.Name+".jpg","image/jpeg"));
						}
					finally
						{
						bmp.Dispose();
						}
					}
				ZSmtpClient mailClient = new ZSmtpClient("smtp.reports.example",5873);
				mailClient.EnableSsl = true;
				using(msg)
				using(mailClient)
					mailClient.Send(msg);
				}
			finally
				{
				foreach(MemoryStream m in streams)
					m.Dispose();
				}
			}

		override protected void OnShown(EventArgs e)
			{
			base.OnShown(e);
			// Opening TopMost brings the box to the front. Clearing it afterwards stops it staying
			// above other windows.
			TopMost = false;
			}

		protected override void Dispose(bool disposing)
			{
			if(disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
			}

		private void InitializeComponent()
			{
			components = new Container();
			panel1 = new Panel();
			textBox1 = new TextBox();
			pictureBox1 = new PictureBox();
			BMail = new Button();
			panel1.SuspendLayout();
			((ISupportInitialize)pictureBox1).BeginInit();
			SuspendLayout();
			// 
			// panel1
			// 
			panel1.BackColor = Color.White;
			panel1.Controls.Add(textBox1);
			panel1.Controls.Add(pictureBox1);
			panel1.Location = new Point(0, 0);
			panel1.Margin = new Padding(3, 4, 3, 4);
			panel1.Name = "panel1";
			panel1.Size = new Size(255, 90);
			panel1.TabIndex = 0;
			// 
			// textBox1
			// 
			textBox1.BackColor = Color.White;
			textBox1.BorderStyle = BorderStyle.None;
			textBox1.Location = new Point(73, 26);
			textBox1.Margin = new Padding(3, 4, 3, 4);
			textBox1.Multiline = true;
			textBox1.Name = "textBox1";
			textBox1.ReadOnly = true;
			textBox1.Size = new Size(156, 39);
			textBox1.TabIndex = 1;
			textBox1.TabStop = false;
			// 
			// pictureBox1
			// 
			pictureBox1.Location = new Point(26, 26);
			pictureBox1.Margin = new Padding(3, 4, 3, 4);
			pictureBox1.Name = "pictureBox1";
			pictureBox1.Size = new Size(37, 39);
			pictureBox1.TabIndex = 0;
			pictureBox1.TabStop = false;
			// 
			// BMail
			// 
			BMail.Image = ZRes.Email16;
			BMail.Location = new Point(206, 107);
			BMail.Name = "BMail";
			BMail.Size = new Size(23, 23);
			BMail.TabIndex = 1;
			toolTip1.SetToolTip(BMail, "Odeslání informací e-mailem");
			BMail.UseVisualStyleBackColor = true;
			BMail.Click += new EventHandler(BMail_Click);
			// 
			// ZMsgBox
			// 
			AutoScaleDimensions = new SizeF(7F, 16F);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(255, 143);
			Controls.Add(BMail);
			Controls.Add(panel1);
			Font = new Font("Arial", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			FormBorderStyle = FormBorderStyle.FixedDialog;
			Margin = new Padding(3, 4, 3, 4);
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "ZMsgBox";
			ShowIcon = false;
			Text = "ZMsgBox";
			TopMost = true;
			panel1.ResumeLayout(false);
			panel1.PerformLayout();
			((ISupportInitialize)pictureBox1).EndInit();
			ResumeLayout(false);
			}
		}
	}
