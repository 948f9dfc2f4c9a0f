/*
 * Fetches a page's HTML and tries XPath queries on it, listing each matched node's tag, ID and
 * class attributes, inner text and inner HTML. Load downloads the URL through the modal
 * background-worker dialog into the HTML box, and every edit of the XPath box reparses that text
 * and runs the query again. Double-clicking a match opens a nested copy of the form bound to that
 * node, where queries run relative to the node and the URL field and button are disabled. Only the
 * top-level form restores and saves the URL and XPath text.
 */
using HtmlAgilityPack;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using BrivaNor.Knihovny;
using BrivaNor.Knihovny.Web;
using BrivaNor.Prvky;
using BrivaNor.Formulare.Background;

namespace BrivaNor.Formulare
{
    public class AgilityHelperForm : ZForm
    {
        /// <summary>
        /// Null for the top-level form. The parent sets it on a drill-down copy before ShowDialog,
        /// which makes queries run on this node instead of the HTML box and skips the stored
        /// settings.
        /// </summary>
        HtmlNode Node;

        #region windowscontrols
        private System.ComponentModel.IContainer components = null;
        private Label label1;
        private TextBox Url;
        private Button BLoad;
        private ZSplitContainer splitContainer1;
        private TextBox XPath;
        private Label label2;
        private TextBox Html;
        private ListView Nodes;
        private ColumnHeader TagName;
        private ColumnHeader ID;
        private ColumnHeader Class;
        private ColumnHeader InnerText;
        private ColumnHeader InnerHtml;
        #endregion

        public AgilityHelperForm()
        {
            InitializeComponent();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Checked here and on close, so nested node forms neither load nor overwrite the
            // stored URL and XPath.
            if (Node == null)
            {
                ZReg.Nacti(Url, "");
                ZReg.Nacti(XPath, "");
            }
        }
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            if (Node == null)
            {
                ZReg.Uloz(Url);
                ZReg.Uloz(XPath);
            }
        }

        private void BLoad_Click(object sender, EventArgs e)
        {
            // Blocks in a modal progress dialog while the download runs on a worker thread. A
            // cancelled run yields null, which leaves the box empty, and a failure is thrown again
            // wrapped.
            Html.Text = BackgroundWorkerForm<string, string>.DoWork(null, Url.Text, (worker, arg) =>
            {
                ZWebClient client = new ZWebClient();
                return client.ZDownloadString(arg, 30 * 1000);
            });
        }

        private void XPath_TextChanged(object sender, EventArgs e)
        {
            try
            {
                Nodes.Items.Clear();
                HtmlNodeCollection nodes;
                if (Node == null)
                {
                    HtmlAgilityPack.HtmlDocument doc = new HtmlAgilityPack.HtmlDocument();
                    doc.LoadHtml(Html.Text);
                    nodes = doc.DocumentNode.SelectNodes(XPath.Text);
                }
                else
                {
                    nodes = Node.SelectNodes(XPath.Text);
                }
                // SelectNodes gives null, not an empty collection, when nothing matches. A
                // half-typed, invalid XPath throws instead and is swallowed below, which leaves
                // the list cleared.
                if (nodes == null) return;
                foreach (HtmlNode node in nodes)
                {
                    ListViewItem lvi = new ListViewItem(node.Name);
                    // The node kept in Tag is what a double-click hands to the nested form.
                    lvi.Tag = node;
                    lvi.SubItems.Add(node.GetAttributeValue("ID", ""));
                    lvi.SubItems.Add(node.GetAttributeValue("Class", ""));
                    lvi.SubItems.Add(node.InnerText);
                    lvi.SubItems.Add(node.InnerHtml);
                    Nodes.Items.Add(lvi);
                }
            }
            catch
            {
                // /ignored
            }
        }

        private void Nodes_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (Nodes.SelectedItems.Count == 0) return;

            ListViewItem lvi = Nodes.SelectedItems[0];
            AgilityHelperForm form = new AgilityHelperForm();
            form.Url.Enabled = false;
            form.BLoad.Enabled = false;

            form.Node = lvi.Tag as HtmlNode;
            form.Html.Text = form.Node.InnerHtml;
            form.Html.ReadOnly = true;
            form.ShowDialog();
            form.Dispose();
        }

        #region windowscode
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.Url = new System.Windows.Forms.TextBox();
            this.BLoad = new System.Windows.Forms.Button();
            this.splitContainer1 = new BrivaNor.Prvky.ZSplitContainer();
            this.XPath = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.Html = new System.Windows.Forms.TextBox();
            this.Nodes = new System.Windows.Forms.ListView();
            this.TagName = new System.Windows.Forms.ColumnHeader();
            this.ID = new System.Windows.Forms.ColumnHeader();
            this.Class = new System.Windows.Forms.ColumnHeader();
            this.InnerText = new System.Windows.Forms.ColumnHeader();
            this.InnerHtml = new System.Windows.Forms.ColumnHeader();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(57, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(37, 16);
            this.label1.TabIndex = 0;
            this.label1.Text = "URL:";
            // 
            // Url
            // 
            this.Url.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.Url.Location = new System.Drawing.Point(98, 12);
            this.Url.Name = "Url";
            this.Url.Size = new System.Drawing.Size(958, 22);
            this.Url.TabIndex = 1;
            // 
            // BLoad
            // 
            this.BLoad.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.BLoad.Location = new System.Drawing.Point(1062, 10);
            this.BLoad.Name = "BLoad";
            this.BLoad.Size = new System.Drawing.Size(75, 23);
            this.BLoad.TabIndex = 2;
            this.BLoad.Text = "Load";
            this.BLoad.UseVisualStyleBackColor = true;
            this.BLoad.Click += new System.EventHandler(this.BLoad_Click);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.splitContainer1.Location = new System.Drawing.Point(12, 38);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.XPath);
            this.splitContainer1.Panel1.Controls.Add(this.label2);
            this.splitContainer1.Panel1.Controls.Add(this.Html);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.Nodes);
            this.splitContainer1.Size = new System.Drawing.Size(1125, 611);
            this.splitContainer1.SplitterDistance = 305;
            this.splitContainer1.TabIndex = 3;
            // 
            // XPath
            // 
            this.XPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.XPath.Location = new System.Drawing.Point(83, 280);
            this.XPath.Name = "XPath";
            this.XPath.Size = new System.Drawing.Size(1039, 22);
            this.XPath.TabIndex = 2;
            this.XPath.TextChanged += new System.EventHandler(this.XPath_TextChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(38, 283);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(46, 16);
            this.label2.TabIndex = 1;
            this.label2.Text = "XPath:";
            // 
            // Html
            // 
            this.Html.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.Html.Font = new System.Drawing.Font("Consolas", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.Html.Location = new System.Drawing.Point(3, 3);
            this.Html.Multiline = true;
            this.Html.Name = "Html";
            this.Html.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.Html.Size = new System.Drawing.Size(1119, 271);
            this.Html.TabIndex = 0;
            // 
            // Nodes
            // 
            this.Nodes.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.TagName,
            this.ID,
            this.Class,
            this.InnerText,
            this.InnerHtml});
            this.Nodes.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Nodes.FullRowSelect = true;
            this.Nodes.Location = new System.Drawing.Point(0, 0);
            this.Nodes.Name = "Nodes";
            this.Nodes.Size = new System.Drawing.Size(1125, 302);
            this.Nodes.TabIndex = 0;
            this.Nodes.UseCompatibleStateImageBehavior = false;
            this.Nodes.View = System.Windows.Forms.View.Details;
            this.Nodes.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.Nodes_MouseDoubleClick);
            // 
            // TagName
            // 
            this.TagName.Text = "Tag name";
            this.TagName.Width = 118;
            // 
            // ID
            // 
            this.ID.Text = "ID";
            this.ID.Width = 106;
            // 
            // Class
            // 
            this.Class.Text = "Class";
            this.Class.Width = 172;
            // 
            // InnerText
            // 
            this.InnerText.Text = "InnerText";
            this.InnerText.Width = 350;
            // 
            // InnerHtml
            // 
            this.InnerHtml.Text = "InnerHtml";
            this.InnerHtml.Width = 350;
            // 
            // AgilityHelperForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1149, 675);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.BLoad);
            this.Controls.Add(this.Url);
            this.Controls.Add(this.label1);
            this.Name = "AgilityHelperForm";
            this.Text = "AgilityHelperForm";
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
