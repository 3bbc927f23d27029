namespace Mibelix.Syleno.Grids
{
    /// <summary>
    /// Die Bits von GridColumn.Flag: 1 sichtbar, 2 editierbar, 8 Breite fest, 32 Position fest.
    /// </summary>
    public class ColumnFlags
    {
        /// <summary>
        /// Bits combine: 11 = 1 | 2 | 8 is visible, editable and fixed in width.
        /// </summary>
        public const int VISIBLE = 1;
        public const int EDIT = 2;
        public const int NORESIZE = 8;
        public const int NOREORDER = 32;

        private readonly int mFlag;

        /// <summary>
        /// Without a value all properties are false.
        /// </summary>
        public ColumnFlags()
        {
        }

        public ColumnFlags(int Flag)
        {
            mFlag = Flag;
        }

        /// <summary>
        /// Each test checks one bit and ignores all others.
        /// </summary>
        public bool Visible { get { return (mFlag & VISIBLE) == VISIBLE; } }
        public bool Edit { get { return (mFlag & EDIT) == EDIT; } }
        public bool CannotResize { get { return (mFlag & NORESIZE) == NORESIZE; } }
        public bool CannotReorder { get { return (mFlag & NOREORDER) == NOREORDER; } }
    }

    /// <summary>
    /// Die Bits von GridColumn.Type: wie eine Spalte angezeigt wird (Datum, Betrag, Kontrollkästchen,
    /// Bild, Auswahlliste, Konto, Art eines Sammelauftrags, Turnus, Sequenz, Markierungsfarbe,
    /// Verknüpfung) oder als Zahl mit Nachkommastellen (Comma).
    /// </summary>
    public class ColumnTypes
    {
        public const int DATE = 1;
        public const int BETRAG = 2;
        public const int CHECKBOX = 4;
        /// <summary>
        /// Only a constant; no property here reads this bit.
        /// </summary>
        public const int Comma = 8;
        public const int IMAGE = 16;
        public const int CMB = 32;
        public const int KONTO = 64;
        public const int SAMMELTYP = 128;
        public const int TURNUS = 256;
        public const int SEQUENZ = 512;
        public const int MARKIERUNG = 1024;
        public const int UNDERLINE = 2048;

        private readonly int mType;

        /// <summary>
        /// Without a value all properties are false.
        /// </summary>
        public ColumnTypes()
        {
        }

        public ColumnTypes(int Type)
        {
            mType = Type;
        }

        public bool Date { get { return Has(DATE); } }
        public bool Betrag { get { return Has(BETRAG); } }
        public bool CHK { get { return Has(CHECKBOX); } }
        public bool Img { get { return Has(IMAGE); } }
        public bool ComboBox { get { return Has(CMB); } }
        public bool Kto { get { return Has(KONTO); } }
        public bool SammelTyp { get { return Has(SAMMELTYP); } }
        public bool Turnus { get { return Has(TURNUS); } }
        public bool Sequenz { get { return Has(SEQUENZ); } }
        public bool Markierung { get { return Has(MARKIERUNG); } }
        public bool Underline { get { return Has(UNDERLINE); } }

        private bool Has(int bit)
        {
            // Example: type 3 is both a date and an amount column.
            return (mType & bit) == bit;
        }
    }
}
