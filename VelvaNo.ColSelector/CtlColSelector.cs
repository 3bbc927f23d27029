/*
 * Shows a checkbox list of Column entries from which the user picks the columns to output. Every
 * user toggle is held to two rules. The MinWidth sum of the checked columns may not exceed the
 * ColumnHandler page width for the current orientation. No fewer than AtLeastColumnsVisible
 * columns may stay checked. Each row keeps its Column in Tag and shows its Text in the second list
 * column. The _noItemCheckEvent flag lets addColumn, fromXml and setCheckedValue change check
 * states without these rules. toXml and fromXml save and restore the checked set as XML keyed by
 * column identifier.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace VelvaNo.ColSelector
{
	public class CtlColSelector : System.Windows.Forms.UserControl
	{
		public bool IsLandscape { get; set; } = false;
		public int AtLeastColumnsVisible { get; set; } = 3;
		/// <summary>
		/// True while code changes check states itself; lvw_ItemCheck then skips every rule.
		/// </summary>
		private bool _noItemCheckEvent = false;
		private string _tableIdentifier = "";
		private System.Windows.Forms.ListView lvw;
		private System.Windows.Forms.ColumnHeader header1;
		private System.Windows.Forms.ColumnHeader header2;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		public CtlColSelector()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			init();
		}
		private void init()
		{
		}
		/// <summary>
		/// Gives the second column whatever client width the first leaves, e.g. 500 minus 30 gives
		/// 470, so the name column fills the control after each resize.
		/// </summary>
		private void makeLastColumnFit()
		{
			int width2nd = lvw.ClientRectangle.Width - lvw.Columns[0].Width;
			lvw.Columns[1].Width = width2nd;
		}
		public void addColumn(Column col)
		{
			System.Windows.Forms.ListViewItem lvItem1 = new System.Windows.Forms.ListViewItem();
			lvItem1.Text = "";
			// Column 0 holds only the checkbox, so the column name goes into subitem 1, which
			// setText relies on.
			lvItem1.SubItems.Add(new ListViewItem.ListViewSubItem() { Text = col.Text });
			lvItem1.Checked = col.IsPreselected;
			if (col.ReadOnly)
				lvItem1.ForeColor = Color.Gray;
			lvItem1.Tag = col;
			// Any ItemCheck raised while the item is added bypasses the rules, so a preselected
			// column stays checked even if it breaks the width or count limit.
			_noItemCheckEvent = true;
			lvw.Items.Add(lvItem1);
			_noItemCheckEvent = false;
		}
		public void clear()
		{
			lvw.Items.Clear();
		}
		public void setTableIdentifier(String tableIdentifier)
		{
			this._tableIdentifier = tableIdentifier;
		}
		public void removeItem(String columnIdentifier)
		{
			lvw.Items.Remove(findItem(columnIdentifier));
		}
		/// <summary>
		/// Returns null when no row carries the identifier.
		/// </summary>
		private System.Windows.Forms.ListViewItem findItem(String columnIdentifier)
		{
			foreach (ListViewItem lvi in lvw.Items)
			{
				if (((Column)lvi.Tag).ColumnIdentifier == columnIdentifier)
				{
					return lvi;
				}
			}
			return null;
		}
		/// <summary>
		/// Rechecks the width rule for the current checked set, e.g. after fromXml, which skips it;
		/// returns false when the MinWidth sum exceeds the page width.
		/// </summary>
		public bool plausi(bool withMessage)
		{
			if (collectCheckedItemsMinWidth() > (IsLandscape ? ColumnHandler.PAGE_WIDTH_LANDSCAPE : ColumnHandler.PAGE_WIDTH_PORTRAIT))
			{
				if (withMessage)
				{
					showPlausiMessage();
				}
				return false;
			}
			else
				return true;
		}
		private int collectCheckedItemsMinWidth()
		{
			int result = 0;
			foreach (System.Windows.Forms.ListViewItem lvi in lvw.CheckedItems)
			{
				result += ((Column)lvi.Tag).MinWidth;
			}
			return result;
		}
		private void showPlausiMessage()
		{
			string text = "Auf Grund der Platzverhältnisse können nicht alle Spalten ausgegeben werden." + Environment.NewLine;
			text += "Bitte wählen Sie zuerst eine andere Spalte ab, um diese Spalte Ihrer Auswertung hinzuzufügen.";
			MessageBox.Show(text, "MIBELIX-SyleNo", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
		}
		private void showAtLeastMessage()
		{
			string text = "Es müssen mindestens " + this.AtLeastColumnsVisible.ToString() + " Spalten ausgegeben werden.";
			MessageBox.Show(text, "MIBELIX-SyleNo", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
		}
		public string toXml()
		{
			XmlDocument xml = new XmlDocument();
			// The table identifier becomes the root element name, so it must be a valid XML name
			// before this is called.
			XmlNode root = xml.CreateElement(this._tableIdentifier);
			xml.AppendChild(root);
			XmlDeclaration dec = xml.CreateXmlDeclaration("1.0", "UTF-8", null);
			xml.InsertBefore(dec, root);
			// Only checked rows are written; unchecked ones are simply absent.
			foreach (System.Windows.Forms.ListViewItem lvi in lvw.CheckedItems)
			{
				XmlNode n = xml.CreateElement("column");
				XmlAttribute attr = xml.CreateAttribute("column_identifier");
				attr.Value = ((Column)lvi.Tag).ColumnIdentifier;
				n.Attributes.Append(attr);
				n.InnerXml = ((Column)lvi.Tag).toXml();
				root.AppendChild(n);
			}
			return xml.InnerXml;
		}
		public void fromXml(String xml)
		{
			this._noItemCheckEvent = true;
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			// Every row is first unchecked and then checked only if some column element carries
			// its identifier, so rows missing from the XML end up unchecked.
			foreach (System.Windows.Forms.ListViewItem lvi in lvw.Items)
			{
				lvi.Checked = false;
				foreach (XmlNode colNode in doc.DocumentElement.SelectNodes("./column"))
				{
					XmlAttribute idAttr = colNode.Attributes["column_identifier"];
					if (idAttr != null && idAttr.Value == ((Column)lvi.Tag).ColumnIdentifier)
					{
						lvi.Checked = true;
					}
				}
			}
			this._noItemCheckEvent = false;
		}
		public void setCheckedValue(String columnIdentifier, bool value)
		{
			this._noItemCheckEvent = true;
			findItem(columnIdentifier).Checked = value;
			this._noItemCheckEvent = false;
		}
		public void setText(String columnIdentifier, String text)
		{
			findItem(columnIdentifier).SubItems[1].Text = text;
		}
		private void lvw_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
		{
			if (!_noItemCheckEvent)
			{
				// Gray text marks a read-only column (set in addColumn); restoring CurrentValue
				// cancels the user's toggle.
				if (lvw.Items[e.Index].ForeColor == Color.Gray)
				{
					e.NewValue = e.CurrentValue;
				}
				else
				{
					if (e.NewValue == CheckState.Checked)
					{
						// ItemCheck fires before the state changes, so CheckedItems does not yet
						// include this row and its MinWidth is added by hand.
						int minWidthCheckedItems = collectCheckedItemsMinWidth();
						minWidthCheckedItems += ((Column)lvw.Items[e.Index].Tag).MinWidth;
						if (minWidthCheckedItems > (IsLandscape ? ColumnHandler.PAGE_WIDTH_LANDSCAPE : ColumnHandler.PAGE_WIDTH_PORTRAIT))
						{
							showPlausiMessage();
							e.NewValue = e.CurrentValue;
						}
					}
					else if (e.NewValue == CheckState.Unchecked)
					{
						// The row being unchecked is still counted. With AtLeastColumnsVisible at
						// 3, unchecking is refused at 3 checked rows and allowed at 4, which
						// leaves 3.
						if (!(lvw.CheckedItems.Count > AtLeastColumnsVisible))
						{
							showAtLeastMessage();
							e.NewValue = e.CurrentValue;
						}
					}
				}
			}
		}
		private void lvw_Resize(object sender, System.EventArgs e)
		{
			makeLastColumnFit();
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lvw = new System.Windows.Forms.ListView();
			this.header1 = new System.Windows.Forms.ColumnHeader();
			this.header2 = new System.Windows.Forms.ColumnHeader();
			this.SuspendLayout();
			// 
			// lvw
			// 
			this.lvw.CheckBoxes = true;
			this.lvw.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.header1,
            this.header2});
			this.lvw.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lvw.FullRowSelect = true;
			this.lvw.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.lvw.HideSelection = false;
			this.lvw.Location = new System.Drawing.Point(0, 0);
			this.lvw.Name = "lvw";
			this.lvw.Size = new System.Drawing.Size(566, 273);
			this.lvw.TabIndex = 0;
			this.lvw.UseCompatibleStateImageBehavior = false;
			this.lvw.View = System.Windows.Forms.View.Details;
			this.lvw.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.lvw_ItemCheck);
			this.lvw.Resize += new System.EventHandler(this.lvw_Resize);
			// 
			// header1
			// 
			this.header1.Text = "";
			this.header1.Width = 30;
			// 
			// header2
			// 
			this.header2.Text = "Spaltenname";
			this.header2.Width = 300;
			// 
			// CtlColSelector
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.Transparent;
			this.Controls.Add(this.lvw);
			this.Name = "CtlColSelector";
			this.Size = new System.Drawing.Size(566, 273);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
