/*
 * Shows a ZDataTable in an editable grid and saves it to an XML file. On load it makes sure the
 * file's folder exists, reads the file if present, builds one typed grid column per table column,
 * and then binds the table. New rows get defaults chosen by column type. OK writes the whole table
 * back to the same file, and Storno closes without writing. Table must be assigned before the form
 * loads.
 */
using System;
using System.Windows.Forms;
using BrivaNor.Data;
using System.IO;
using System.Collections.Generic;
using System.Data;
using BrivaNor.Knihovny;

namespace BrivaNor.Formulare
{
    public class DataForm : Form
    {
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Must be set before the form is shown, because OnLoad reads its XmlFileName and Columns
        /// and binds it to the grid without a null check.
        /// </summary>
        public ZDataTable Table { get; set; }
        /// <summary>
        /// Optional. It is indexed by grid column position, so when given it needs at least one
        /// entry per table column, in the table's column order.
        /// </summary>
        public string[] HeaderTexts { get; set; }

        public DataForm()
        {
            InitializeComponent();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Vytvoření složky, pokud neexistuje
            Misc.MkdirForFile(Table.XmlFileName);

            // Načtení tabulky
            if (File.Exists(Table.XmlFileName)) Table.ReadXml(Table.XmlFileName);

            // Vytvoření sloupců; Mono's grid sizes an AllCells column over its new row before
            // that row has the column's cell, so the new row waits until the columns are in.
            bool addRows = Grid.AllowUserToAddRows;
            Grid.AllowUserToAddRows = false;
            foreach (DataColumn c in Table.Columns)
            {
                DataGridViewColumn col = null;
                if (c.DataType.IsEnum)
                {
                    var combo = new DataGridViewComboBoxColumn();
                    var values = Enum.GetValues(c.DataType);
                    combo.DataSource = values;

                    // Zjištění šířky nejdelšího textu
                    var dict = new Dictionary<string, int>();
                    int width = 0;
                    foreach (var v in values)
                    {
                        // Each enum name maps to its integer value. The combo shows the name (Key)
                        // and stores the integer (Value) in the bound cell.
                        dict.Add(Enum.GetName(c.DataType, v), (int)v);
                        int w = TextRenderer.MeasureText(v.ToString(), Grid.Font).Width;
                        if (w > width) width = w;
                    }
                    // The extra 40 px leaves room for the drop-down button. For example, a widest
                    // name of 70 px gives a column 110 px wide.
                    combo.Width = width + 40;
                    // Set to the number of enum values, so the whole list opens without scrolling.
                    combo.MaxDropDownItems = values.Length;

                    // Datový zdroj
                    combo.DisplayMember = "Key";
                    combo.ValueMember = "Value";
                    combo.DataSource = new BindingSource(dict, null);
                    col = combo;
                }
                else if (c.DataType == typeof(bool))
                {
                    col = new DataGridViewCheckBoxColumn()
                    {
                        AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells
                    };
                }
                else
                {
                    var txt = new DataGridViewTextBoxColumn();
                    txt.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
                    if (c.DataType == typeof(int) || c.DataType == typeof(decimal) || c.DataType == typeof(double))
                        txt.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                    col = txt;
                }

                // Jméno sloupce
                col.Name = c.ColumnName;
                col.DataPropertyName = c.ColumnName;
                // Grid_DefaultValuesNeeded reads ValueType again to pick each new row's default.
                col.ValueType = c.DataType;

                // Přidání
                Grid.Columns.Add(col);
                if (HeaderTexts != null) col.HeaderText = HeaderTexts[col.Index];
            }

            // Turned off before DataSource is assigned so the grid does not generate its own
            // columns next to the ones built above.
            Grid.AutoGenerateColumns = false;
            Grid.AllowUserToAddRows = addRows;
            Grid.DataSource = Table;
            Grid.DefaultValuesNeeded += Grid_DefaultValuesNeeded;
        }

        private void Grid_DefaultValuesNeeded(object sender, DataGridViewRowEventArgs e)
        {
            // Columns whose type is not listed below keep whatever value the grid gives them. Enum
            // columns get the first value that Enum.GetValues returns.
            foreach (DataGridViewColumn column in Grid.Columns)
            {
                var t = column.ValueType;
                if (t.IsEnum)
                {
                    e.Row.Cells[column.DataPropertyName].Value = Enum.GetValues(t).GetValue(0);
                }
                else if (t == typeof(bool))
                {
                    e.Row.Cells[column.DataPropertyName].Value = false;
                }
                else if (t == typeof(int))
                {
                    e.Row.Cells[column.DataPropertyName].Value = 0;
                }
                else if (t == typeof(decimal))
                {
                    e.Row.Cells[column.DataPropertyName].Value = 0M;
                }
                else if (t == typeof(double))
                {
                    e.Row.Cells[column.DataPropertyName].Value = 0F;
                }
                else if (t == typeof(string))
                {
                    e.Row.Cells[column.DataPropertyName].Value = string.Empty;
                }
            }
        }

        private void BOk_Click(object sender, EventArgs e)
        {
            // Writing happens only on OK and replaces the file's content with the table's current
            // rows.
            Table.WriteXml(Table.XmlFileName);
            DialogResult = DialogResult.OK;
            Close();
        }

        private void BStorno_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void Grid_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            // Every grid conversion or validation failure shows this same message, with no detail
            // taken from the event arguments.
            ZMsgBox.Error(ZRes.GridDataError);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private DataGridView Grid;
        private Button BOk;
        private Button BStorno;

        private void InitializeComponent()
        {
            this.Grid = new System.Windows.Forms.DataGridView();
            this.BOk = new System.Windows.Forms.Button();
            this.BStorno = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.Grid)).BeginInit();
            this.SuspendLayout();
            // 
            // Grid
            // 
            this.Grid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.Grid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.Grid.Location = new System.Drawing.Point(0, 0);
            this.Grid.Name = "Grid";
            this.Grid.Size = new System.Drawing.Size(1000, 671);
            this.Grid.TabIndex = 0;
            this.Grid.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.Grid_DataError);
            // 
            // BOk
            // 
            this.BOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.BOk.Location = new System.Drawing.Point(12, 677);
            this.BOk.Name = "BOk";
            this.BOk.Size = new System.Drawing.Size(75, 23);
            this.BOk.TabIndex = 1;
            this.BOk.Text = "&OK";
            this.BOk.UseVisualStyleBackColor = true;
            this.BOk.Click += new System.EventHandler(this.BOk_Click);
            // 
            // BStorno
            // 
            this.BStorno.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.BStorno.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.BStorno.Location = new System.Drawing.Point(93, 677);
            this.BStorno.Name = "BStorno";
            this.BStorno.Size = new System.Drawing.Size(75, 23);
            this.BStorno.TabIndex = 2;
            this.BStorno.Text = "&Storno";
            this.BStorno.UseVisualStyleBackColor = true;
            this.BStorno.Click += new System.EventHandler(this.BStorno_Click);
            // 
            // DataForm
            // 
            this.AcceptButton = this.BOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.BStorno;
            this.ClientSize = new System.Drawing.Size(1000, 712);
            this.Controls.Add(this.BStorno);
            this.Controls.Add(this.BOk);
            this.Controls.Add(this.Grid);
            this.Name = "DataForm";
            this.Text = "DataForm";
            ((System.ComponentModel.ISupportInitialize)(this.Grid)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
