using System;
using System.Windows.Forms;

namespace BrivaNor.Formulare
{
	/// <summary>
	/// Výběr data; čas dne zůstává z hodnoty, která byla zadána.
	/// </summary>
	public class ZMonthCalendarForm : ZForm
	{
		MonthCalendar monthCalendar1;
		Button BOk;
		Button BStorno;
		DateTime _value = DateTime.Now;

		public ZMonthCalendarForm()
		{
			InitializeComponent();
		}

		public DateTime Value
		{
			// The calendar supplies only the date; the time comes from the last value set, or from
			// construction time if none was.
			get { return monthCalendar1.SelectionStart.Date + _value.TimeOfDay; }
			set
			{
				_value = value;
				monthCalendar1.SetDate(value.Date);
			}
		}

		void InitializeComponent()
		{
			this.monthCalendar1 = new System.Windows.Forms.MonthCalendar();
			this.BOk = new System.Windows.Forms.Button();
			this.BStorno = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// monthCalendar1
			// 
			this.monthCalendar1.Location = new System.Drawing.Point(9, 9);
			this.monthCalendar1.MaxSelectionCount = 1;
			this.monthCalendar1.Name = "monthCalendar1";
			this.monthCalendar1.TabIndex = 0;
			// 
			// BOk
			// 
			this.BOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.BOk.Location = new System.Drawing.Point(9, 180);
			this.BOk.Name = "BOk";
			this.BOk.Size = new System.Drawing.Size(75, 23);
			this.BOk.TabIndex = 1;
			this.BOk.Text = "&OK";
			this.BOk.UseVisualStyleBackColor = true;
			// 
			// BStorno
			// 
			this.BStorno.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.BStorno.Location = new System.Drawing.Point(90, 180);
			this.BStorno.Name = "BStorno";
			this.BStorno.Size = new System.Drawing.Size(75, 23);
			this.BStorno.TabIndex = 2;
			this.BStorno.Text = "&Storno";
			this.BStorno.UseVisualStyleBackColor = true;
			// 
			// ZMonthCalendarForm
			// 
			this.AcceptButton = this.BOk;
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 16F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.BStorno;
			this.ClientSize = new System.Drawing.Size(246, 212);
			this.Controls.Add(this.monthCalendar1);
			this.Controls.Add(this.BOk);
			this.Controls.Add(this.BStorno);
			this.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ZMonthCalendarForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Datum";
			this.ResumeLayout(false);
		}
	}
}
