/*
 * Checks how ColumnHandler spreads widths over columns read from XML, and its lookups by column
 * identifier.
 */
using System;
using VelvaNo.ColSelector;
using Xunit;

namespace MibelixSyleno.Tests
{
    public class ColumnHandlerTests
    {
        /// <summary>
        /// Builds one column element; the tests pass int.MinValue as fixed_width for columns
        /// without a fixed width, and the bool is written as True or False.
        /// </summary>
        private static string Spalte(string id, int minWidth, int fixedWidth, bool canExtend)
        {
            return "<column column_identifier=\"" + id + "\"><min_width>" + minWidth + "</min_width><readonly>False</readonly>"
                + "<text>" + id + "</text><is_preselected>True</is_preselected><fixed_width>" + fixedWidth + "</fixed_width>"
                + "<fixed_but_can_extend>" + canExtend + "</fixed_but_can_extend></column>";
        }

        [Fact]
        public void Breiten_fest_dann_erweiterbar_dann_Rest_mit_Mindestbreite()
        {
            var h = new ColumnHandler();
            h.fromXml("<umsaetze>" + Spalte("datum", 0, 300, false) + Spalte("name", 0, 600, true)
                + Spalte("betrag", 200, int.MinValue, false) + Spalte("vwz", 900, int.MinValue, false) + "</umsaetze>");

            Assert.Equal(4, h.getColCount());
            Assert.Equal(300, h.getColWidth("datum"));
            Assert.Equal(600, h.getColWidth("name"));
            // The two columns without a fixed width differ: the one with minimum 200 is raised to
            // 450, while the one with minimum 900 keeps 900.
            Assert.Equal(450, h.getColWidth("betrag"));
            Assert.Equal(900, h.getColWidth("vwz"));
            Assert.Equal(2, h.getColPos("betrag"));
            // Positions count from zero; an unknown identifier yields int.MinValue as position and
            // false from IsColumnChecked.
            Assert.Equal(int.MinValue, h.getColPos("fehlt"));
            Assert.True(h.IsColumnChecked("vwz"));
            Assert.False(h.IsColumnChecked("fehlt"));
        }

        [Fact]
        public void Querformat_Rest_geht_an_letzte_Spalte()
        {
            var h = new ColumnHandler { IsLandscape = true };
            h.fromXml("<umsaetze>" + Spalte("datum", 0, 301, false) + Spalte("name", 0, int.MinValue, false)
                + Spalte("vwz", 0, int.MinValue, false) + "</umsaetze>");

            // In landscape the two free columns get 2399 units together, an odd number: 1199 goes
            // to the first and the extra unit to the last, 1200.
            Assert.Equal(1199, h.getColWidth("name"));
            Assert.Equal(1200, h.getColWidth("vwz"));
        }
    }
}
