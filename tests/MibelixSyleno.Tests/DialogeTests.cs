/*
 * Drives the logic behind the main program's dialogs directly on a fresh database copy: user
 * rights saved and reloaded, categories created, renamed and deleted, and rule conditions turned
 * to text and back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Exe.Forms;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Secure;
using Xunit;

namespace MibelixSyleno.Tests
{
    /// <summary>
    /// Die Logik unter den Dialogen des Hauptprogramms (Rechte, Kategorien, Regeln), jeder Test
    /// auf einer Kopie von FixData/HbLeer9.new.
    /// </summary>
    public class DialogeTests : TestDatenbank
    {

        [Fact]
        public void Rechte_aus_frmRechte_gelten_nach_dem_Laden()
        {
            // Rights map to sets of account IDs; the knSaldo set contains 0, and HasRightAll
            // reports true for it below, while the empty set grants no account.
            var rechte = new Dictionary<MibelixOption.mibelixRights, HashSet<int>>
            {
                { MibelixOption.mibelixRights.KONTOUMSATZ, new HashSet<int> { 7, 3 } },
                { MibelixOption.mibelixRights.knSaldo, new HashSet<int> { 3, 0 } },
                { MibelixOption.mibelixRights.knAuftrNeu, new HashSet<int>() }
            };
            // Text turns the map into the stored rights string, which is saved with the user name
            // and password.
            clsBenutzerRechte.Speichern(mDB, "Anna", "geheim", clsBenutzerRechte.Text(rechte));

            clsRechte r = new clsRechte();
            r.Laden(mDB, "Anna");
            Assert.True(r.HasRight(MibelixOption.mibelixRights.KONTOUMSATZ, 3));
            Assert.False(r.HasRight(MibelixOption.mibelixRights.KONTOUMSATZ, 4));
            Assert.True(r.HasRightAll(MibelixOption.mibelixRights.knSaldo));
            Assert.False(r.HasRight(MibelixOption.mibelixRights.knAuftrNeu, 3));

            // Ein zweites Speichern ändert den Eintrag, statt einen weiteren anzulegen.
            clsBenutzerRechte.Speichern(mDB, "Anna", "neu", "");
            string sPwd, sRechte;
            Assert.True(clsBenutzerRechte.Laden(mDB, "Anna", out sPwd, out sRechte));
            Assert.Equal("neu", sPwd);
            Assert.Equal(1, new RecordSet("SELECT * FROM Benutzer", mDB).RecordCount);
        }

        [Fact]
        public void Kategorie_umbenennen_und_loeschen_nimmt_Unterkategorien_mit()
        {
            int iAuto = clsKategorienEdit.Neu(mDB, "Auto", 0, false);
            int iBenzin = clsKategorienEdit.Neu(mDB, "Benzin", iAuto, false);
            int iGehalt = clsKategorienEdit.Neu(mDB, "Gehalt", 0, true);
            // The same name again under the same parent is refused with 0 instead of a new ID.
            Assert.Equal(0, clsKategorienEdit.Neu(mDB, "Benzin", iAuto, false));

            Assert.True(clsKategorienEdit.Aendern(mDB, iAuto, "KFZ", 0, false));
            // The child's full name follows the parent's new name.
            Assert.Equal("KFZ:Benzin", new MibelixKategorien(mDB).FullName(iBenzin));
            // Renaming to a top-level name that already exists returns false.
            Assert.False(clsKategorienEdit.Aendern(mDB, iGehalt, "KFZ", 0, true));

            mDB.Execute("INSERT INTO Umsätze (ID, Kategorie, Einnahme) VALUES (1, @p0, 0)", iBenzin);
            mDB.Execute("INSERT INTO Umsätze (ID, Kategorie, Einnahme) VALUES (2, @p0, 1)", iAuto);
            mDB.Execute("INSERT INTO Umsätze (ID, Kategorie, Einnahme) VALUES (3, @p0, 1)", iGehalt);
            // Deleting the parent takes its child along; only the income category is left.
            clsKategorienEdit.Loeschen(mDB, iAuto);

            MibelixKategorien kat = new MibelixKategorien(mDB, false, false);
            Assert.Single(kat.Items);
            RecordSet rs = new RecordSet("SELECT Kategorie FROM Umsätze ORDER BY ID", mDB);
            // The transaction of the deleted child gets -1, the one of the deleted category itself
            // gets 0; the third keeps its category.
            Assert.Equal(-1, rs.GetLong("Kategorie"));
            rs.MoveNext();
            Assert.Equal(0, rs.GetLong("Kategorie"));
            rs.MoveNext();
            Assert.Equal(iGehalt, rs.GetLong("Kategorie"));
        }

        [Fact]
        public void Regelbedingungen_im_Format_der_Standardregeln()
        {
            // Conditions are separated by tabs, each written as code~selection~text.
            var l = clsRegelText.Lesen("V~0~Gehalt\tB<~1~100,00");
            Assert.Equal(2, l.Count);
            Assert.Equal("B<", l[1].RegelKurz);
            Assert.Equal(1, l[1].cbo);
            Assert.Equal("100,00", l[1].Text);

            l[0].Checked = false;
            l.Add(new Mibelix.Syleno.Controls.MibelixRegel { RegelKurz = "E", Text = "Stadtwerke~Nord", Checked = true });
            // The unchecked first condition is not written, and the new one's text keeps its own
            // tilde.
            Assert.Equal("B<~1~100,00\tE~0~Stadtwerke~Nord", clsRegelText.Text(l));
            // Reading splits only at the first two tildes, so the text comes back whole.
            Assert.Equal("Stadtwerke~Nord", clsRegelText.Lesen(clsRegelText.Text(l))[1].Text);
        }
    }
}
