using System;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Forms;
using System.Drawing;

namespace VelvaNo.ColSelector
{
    public class ColumnHandler
    {
        public static int PAGE_WIDTH_PORTRAIT = 1800;
        public static int PAGE_WIDTH_LANDSCAPE = 2700;
        private XmlDocument _doc = null;
        private List<Column> _lstCols = null;

        Font _fntBold = null;
        Font _fntPlain = null;
        public Boolean IsLandscape { get; set; } = false;

        /// <summary>
        /// This replaces any previously loaded document and rebuilds the column list and widths.
        /// </summary>
        public void fromXml(String xml)
        {
            _doc = new XmlDocument();
            _doc.LoadXml(xml);
            _lstCols = new List<Column>();
            fillListColumns();
        }

        /// <summary>
        /// determines if given column is checked by invoker.
        /// </summary>
        /// <param name="columnIdentifier"></param>
        /// <returns></returns>
        public Boolean IsColumnChecked(String columnIdentifier)
        {
            // A null identifier is matched as an empty string. The check reads the XML directly
            // rather than the parsed column list.
            String wanted = columnIdentifier ?? "";
            foreach (XmlNode node in _doc.DocumentElement.SelectNodes("./column"))
            {
                XmlAttribute attr = node.Attributes?["column_identifier"];
                if (attr != null && attr.Value == wanted)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// returns width of the column in millimeters
        /// </summary>
        /// <param name="columnIdentifier"></param>
        /// <returns></returns>
        public int getColWidth(String columnIdentifier)
        {
            // An identifier not in the list makes findColumn return null, so reading Width throws.
            return findColumn(columnIdentifier).Width;
        }

        private Column findColumn(String columnIdentifier)
        {
            foreach (Column c in _lstCols)
            {
                if (c.ColumnIdentifier.Equals(columnIdentifier))
                {
                    return c;
                }
            }
            return null;
        }

        /// <summary>
        /// determines how many columns in the report header
        /// </summary>
        /// <returns></returns>
        public int getColCount()
        {
            return _lstCols.Count;
        }

        private void fillListColumns()
        {
            _lstCols.Clear();
            foreach (XmlNode colNode in _doc.DocumentElement.SelectNodes("./column"))
            {
                Column c = new Column();
                c.fromXml(colNode);

                _lstCols.Add(c);
            }

            calculateRealColWidth();
        }

        /// <summary>
        /// goes through columns and calculates real width for them in millimeters
        /// respects page orientation
        /// set Column.width for every possible column
        /// </summary>
        private void calculateRealColWidth()
        {
            int fixedWidthColumns = 0;
            // The starting width depends on IsLandscape, so set orientation before calling
            // fromXml. Widths are computed only there and are not recalculated if the flag changes
            // later.
            int freeWidthMillimeters = IsLandscape ? PAGE_WIDTH_LANDSCAPE : PAGE_WIDTH_PORTRAIT;
            int colWidth;
            // calculate columns with fixed width
            // reduce PAGE_WIDTH by fixed width
            // count that fixed column
            foreach (Column col in _lstCols)
            {
                // Pass one only takes columns with a hard FixedWidth. Int32.MinValue marks an
                // automatically sized column, and extendable columns are left for pass two.
                if (col.FixedWidth != Int32.MinValue && !col.FixedButCanExtend) // minValue means autocalculated column width
                {
                    col.Width = col.FixedWidth;
                    freeWidthMillimeters -= col.FixedWidth;
                    fixedWidthColumns++;
                }
            }

            colWidth = 0;

            if (getColCount() - fixedWidthColumns > 0) // have autocalc
            {
                // calculate other columns: divide what is left for (total columns less fixed columns)
                colWidth = freeWidthMillimeters / (getColCount() - fixedWidthColumns);

                foreach (Column col in _lstCols)
                {
                    // if the calculated width is smaller than the fixed width, use the fixed width
                    if (col.FixedButCanExtend)
                    {
                        if (colWidth < col.FixedWidth)
                        {
                            col.Width = col.FixedWidth;
                            freeWidthMillimeters -= col.FixedWidth;
                            fixedWidthColumns++;
                        }
                    }
                }
            }

            if (getColCount() - fixedWidthColumns > 0) // have autocalc
            {
                // calculate other columns: divide what is left for (total columns less fixed columns)
                colWidth = freeWidthMillimeters / (getColCount() - fixedWidthColumns);
                foreach (Column col in _lstCols)
                {
                    // Only columns still holding the Int32.MinValue marker get the share. Columns
                    // set in earlier passes keep their width.
                    if (col.Width == Int32.MinValue)
                    {

                        int calculatedWidth = colWidth;
                        // MinWidth can exceed the share, so the columns may sum to more than the
                        // page. freeWidthMillimeters can then go negative, and the last column is
                        // not shrunk.
                        if (calculatedWidth > col.MinWidth)
                        {
                            col.Width = calculatedWidth;
                        }
                        else
                        {
                            col.Width = col.MinWidth;
                        }
                        freeWidthMillimeters -= col.Width;
                    }
                }
            }
            // what is left put in last column
            if (freeWidthMillimeters > 0 && _lstCols.Count > 0)
            {
                _lstCols[_lstCols.Count - 1].Width += freeWidthMillimeters;
            }
        }

        /// <summary>
        /// determines width of given bold string
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public int measureBoldString(String s)
        {
            // The font is created once on first use and reused for every later measurement.
            if (_fntBold == null)
            {
                FontFamily family = new FontFamily("Arial");
                _fntBold = new Font(family, 8, FontStyle.Bold, GraphicsUnit.Millimeter);
            }
            return measureStringIntern(s, _fntBold);
        }

        /// <summary>
        /// determines width of given string
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public int measureString(String s)
        {
            if (_fntPlain == null)
            {
                FontFamily family = new FontFamily("Arial");
                _fntPlain = new Font(family, 8, FontStyle.Regular, GraphicsUnit.Millimeter);
            }
            return measureStringIntern(s, _fntPlain);
        }

        /// <summary>
        /// determines if given bold string will fit given column in report width
        /// table header for example is drawn bold
        /// </summary>
        /// <param name="s"></param>
        /// <param name="columnIdentifier"></param>
        /// <returns></returns>
        public Boolean fitBoldInColumn(String s, String columnIdentifier)
        {
            // The bold text may be up to 11 units wider than the column and still count as
            // fitting.
            int margin = 11;
            int colWidth = getColWidth(columnIdentifier);
            int strWidth = measureBoldString(s);
            return strWidth - margin <= colWidth;
        }

        /// <summary>
        /// determines if given plain string will fit given column in report width
        /// </summary>
        /// <param name="s"></param>
        /// <param name="columnIdentifier"></param>
        /// <returns></returns>
        public Boolean fitInColumn(String s, String columnIdentifier)
        {
            int colWidth = getColWidth(columnIdentifier);
            int strWidth = measureString(s);
            return strWidth <= colWidth;
        }

        private int measureStringIntern(String s, Font fnt)
        {
            // TextRenderer measures with the GDI text renderer. The result is compared directly
            // against the column widths computed above.
            return TextRenderer.MeasureText(s, fnt).Width;
        }

        /// <summary>
        /// determines the index of the given column in the list of columns
        /// returns Int32.MinValue if the column is not found
        /// </summary>
        /// <param name="columnIdentifier"></param>
        /// <returns></returns>
        public int getColPos(String columnIdentifier)
        {
            for (int i = 0; i < _lstCols.Count; i++)
            {
                if (_lstCols[i].ColumnIdentifier.Equals(columnIdentifier))
                {
                    return i;
                }
            }
            // Int32.MinValue is returned instead of -1, so callers must test for that value.
            return Int32.MinValue;
        }
    }
}
