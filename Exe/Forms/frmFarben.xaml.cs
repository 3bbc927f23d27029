/*
 * Manages the marking colours in the Farben table. The user can list them, edit their name and
 * colour, add new ones with a free Ref value, and delete them together with their marks on
 * transactions. After each change to the database, Lade rereads MibelixOption.Farben and rebuilds
 * the list, restoring the selection by ID. mColor holds the colour shown in the preview until Neu
 * or Speichern writes it. MibelixOption.Farben is reread on opening, after each change and on
 * closing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Option;

namespace Mibelix.Syleno.Exe.Forms
{
    /// <summary>
    /// Die Farben, mit denen der Benutzer Umsätze markiert (Tabelle Farben, Typ 1). Ref ist der
    /// Wert in Umsätze.Flags; eine neue Farbe bekommt einen Wert über denen der festen
    /// Markierungen (1 Lastschrift, 4-6 rot/grün/gelb).
    /// </summary>
    public partial class frmFarben : Window
    {
        /// <summary>
        /// This is the lowest Ref a new colour can get; see btnNeu_Click.
        /// </summary>
        private const int REF_MIN = 7;

        public class Zeile
        {
            public clsFarbe Farbe { get; set; }
            public string Name { get { return Farbe.Name; } }
            /// <summary>
            /// The brush is built anew on each read from the stored colour value.
            /// </summary>
            public Brush Pinsel { get { return ZuPinsel(Farbe.Color); } }
        }

        private readonly Connection mDB = User.Db;
        private int mColor;

        public frmFarben()
        {
            InitializeComponent();
            Closing += frmFarben_Closing;
            LeseFarben();
            // Ohne eigene Farben gelten die Standardfarben; sie werden hier zu Zeilen der Tabelle,
            // damit sie sich ändern lassen.
            using (RecordSet rs = new RecordSet("SELECT ID FROM Farben WHERE Typ = @p0", mDB, (int)clsFarben.eFarbTyp.enMarkieren))
            {
                // Each insert asks for the highest ID again, so the copied colours get consecutive
                // IDs. They keep their Ref, colour and name.
                if (rs.EOF)
                {
                    clsFarbTyp t = MibelixOption.Farben.Typ(clsFarben.eFarbTyp.enMarkieren);
                    for (int i = 0; i < t.Count; i++)
                    {
                        mDB.Execute("INSERT INTO Farben (ID, Typ, Ref, Farbe, Name) VALUES (@p0, @p1, @p2, @p3, @p4)",
                            mDB.GetMax("ID", "Farben") + 1, (int)clsFarben.eFarbTyp.enMarkieren, t.Farbe(i).Ref, t.Farbe(i).Color, t.Farbe(i).Name);
                    }
                }
            }
            Lade(0);
        }

        /// <summary>
        /// Liest die Farben des angemeldeten Benutzers (MibelixOption.Farben).
        /// </summary>
        public static void LeseFarben()
        {
            MibelixOption.Farben = new clsFarben(User.Db);
        }

        /// <summary>
        /// Ein Windows-Farbwert 0x00BBGGRR als Pinsel.
        /// </summary>
        private static Brush ZuPinsel(int iColor)
        {
            // GetBytes returns the bytes in the machine's byte order. On little-endian systems,
            // c[0] is red, c[1] green and c[2] blue, and the fourth byte is not used.
            byte[] c = BitConverter.GetBytes(iColor);
            return new SolidColorBrush(Color.FromRgb(c[0], c[1], c[2]));
        }

        private void Lade(int iSelect)
        {
            LeseFarben();
            List<Zeile> l = new List<Zeile>();
            clsFarbTyp t = MibelixOption.Farben.Typ(clsFarben.eFarbTyp.enMarkieren);
            for (int i = 0; i < t.Count; i++) l.Add(new Zeile { Farbe = t.Farbe(i) });
            lstFarben.ItemsSource = l;
            // Selecting by ID triggers Zeige through SelectionChanged. With no match, the fields
            // are cleared directly.
            lstFarben.SelectedItem = l.Find(z => z.Farbe.ID == iSelect);
            if (lstFarben.SelectedItem == null) Zeige(null);
        }

        private void Zeige(clsFarbe f)
        {
            txtName.Text = f == null ? "" : f.Name;
            // With nothing selected, the preview is white and only Neu can be used.
            mColor = f == null ? 0xFFFFFF : f.Color;
            bdFarbe.Background = ZuPinsel(mColor);
            btnSpeichern.IsEnabled = f != null;
            btnLoeschen.IsEnabled = f != null;
        }

        private void lstFarben_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Zeile z = lstFarben.SelectedItem as Zeile;
            Zeige(z == null ? null : z.Farbe);
        }

        private void btnFarbe_Click(object sender, RoutedEventArgs e)
        {
            using (System.Windows.Forms.ColorDialog dlg = new System.Windows.Forms.ColorDialog())
            {
                // The dialog starts with the current colour. ColorTranslator converts using the
                // same 0x00BBGGRR layout that ZuPinsel reads.
                dlg.Color = System.Drawing.ColorTranslator.FromWin32(mColor);
                if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
                mColor = System.Drawing.ColorTranslator.ToWin32(dlg.Color);
                bdFarbe.Background = ZuPinsel(mColor);
            }
        }

        private bool NamePruefen()
        {
            if (txtName.Text.Trim().Length > 0) return true;
            MibelixOption.MsgBox("Bitte geben Sie einen Namen für die Farbe ein.", Title);
            return false;
        }

        private void btnNeu_Click(object sender, RoutedEventArgs e)
        {
            // Neu adds a colour from the typed name and the preview colour, whether or not a row
            // is selected.
            if (!NamePruefen()) return;
            int iTyp = (int)clsFarben.eFarbTyp.enMarkieren;
            // The new Ref is the highest Ref over all rows of the table plus one, but at least 7.
            // Example: a highest Ref of 5 gives 7, and a highest Ref of 9 gives 10.
            int iRef = Math.Max(REF_MIN - 1, mDB.GetMax("Ref", "Farben")) + 1;
            int iID = mDB.GetMax("ID", "Farben") + 1;
            mDB.Execute("INSERT INTO Farben (ID, Typ, Ref, Farbe, Name) VALUES (@p0, @p1, @p2, @p3, @p4)", iID, iTyp, iRef, mColor, txtName.Text.Trim());
            Lade(iID);
        }

        private void btnSpeichern_Click(object sender, RoutedEventArgs e)
        {
            Zeile z = lstFarben.SelectedItem as Zeile;
            if (z == null || !NamePruefen()) return;
            mDB.Execute("UPDATE Farben SET Name = @p0, Farbe = @p1 WHERE ID = @p2", txtName.Text.Trim(), mColor, z.Farbe.ID);
            Lade(z.Farbe.ID);
        }

        /// <summary>
        /// Umsätze mit dieser Markierung sind danach nicht mehr markiert.
        /// </summary>
        private void btnLoeschen_Click(object sender, RoutedEventArgs e)
        {
            Zeile z = lstFarben.SelectedItem as Zeile;
            if (z == null) return;
            if (MibelixOption.MsgBox("Möchten Sie die Farbe '" + z.Name + "' löschen? Umsätze mit dieser Markierung sind danach nicht mehr markiert.",
                Title, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;
            mDB.Execute("DELETE FROM Farben WHERE ID = @p0", z.Farbe.ID);
            // Transactions whose Flags equal this Ref lose their mark. Other Flags values are not
            // touched.
            mDB.Execute("UPDATE Umsätze SET Flags = 0 WHERE Flags = @p0", z.Farbe.Ref);
            Lade(0);
        }

        private void frmFarben_Closing(object sender, CancelEventArgs e)
        {
            LeseFarben();
        }
    }
}
