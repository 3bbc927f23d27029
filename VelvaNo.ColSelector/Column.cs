/*
 * Holds one selectable output column's settings and converts them to and from XML. toXml emits
 * only the child elements, with no enclosing element and no identifier. The caller wraps them in a
 * column element that carries the column_identifier attribute. fromXml reads that attribute back
 * together with the same children.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
namespace VelvaNo.ColSelector
{
	public class Column
	{
		public int MinWidth { get; set; }
		public bool ReadOnly { get; set; }
		public string Text { get; set; }
		public bool FixedButCanExtend { get; set; }
		public string ColumnIdentifier { get; set; }
		public int Width { get; set; } = int.MinValue;
		public bool IsPreselected { get; set; } = true;
		public int FixedWidth { get; set; } = int.MinValue;

		public override string ToString()
		{
			return Text;
		}

		public string toXml()
		{
			String pocket = "";
			pocket = "<min_width>" + MinWidth.ToString() + "</min_width>" + Environment.NewLine;
			pocket += "<readonly>" + ReadOnly.ToString() + "</readonly>" + Environment.NewLine;
			// Text is escaped because the fragment is later assigned as inner XML; fromXml reads
			// it back unescaped through InnerText.
			pocket += "<text>" + System.Security.SecurityElement.Escape(Text.ToString()) + "</text>" + Environment.NewLine;
			pocket += "<is_preselected>" + IsPreselected.ToString() + "</is_preselected>" + Environment.NewLine;
			pocket += "<fixed_width>" + FixedWidth.ToString() + "</fixed_width>" + Environment.NewLine;
			pocket += "<fixed_but_can_extend>" + FixedButCanExtend.ToString() + "</fixed_but_can_extend>" + Environment.NewLine;
			return pocket;
		}

		/// <summary>
		/// Width is neither written nor read here, so it keeps its current value. A missing child
		/// element or attribute makes its lookup return null and the read throw.
		/// </summary>
		public void fromXml(XmlNode n)
		{
			ColumnIdentifier = n.Attributes["column_identifier"].Value;
			MinWidth = int.Parse(n.SelectSingleNode("./min_width").InnerText);
			ReadOnly = bool.Parse(n.SelectSingleNode("./readonly").InnerText);
			Text = n.SelectSingleNode("./text").InnerText;
			IsPreselected = bool.Parse(n.SelectSingleNode("./is_preselected").InnerText);
			FixedWidth = int.Parse(n.SelectSingleNode("./fixed_width").InnerText);
			FixedButCanExtend = bool.Parse(n.SelectSingleNode("./fixed_but_can_extend").InnerText);
		}
	}
}
