using Mibelix.Syleno.Db;

namespace Mibelix.Syleno.Exe.Classes
{
    public static partial class clsUmsVorschau
    {
        /// <summary>
        /// Liest die Einstellungen der Umsatzvorschau aus der geöffneten Datenbank (Daten-Eintrag
        /// tbDatenUmsVorschau: "Name~Wert", durch Tab getrennt); ohne Eintrag gelten die
        /// Standardwerte.
        /// </summary>
        public static void LoadSettings()
        {
            Settings = new VorschauSettings();
            string sDaten = "";
            using (RecordSet rs = new RecordSet("SELECT Daten FROM Daten WHERE Typ = @p0", User.Db, (int)clsDb.mibelixTabelleID.tbDatenUmsVorschau))
            {
                if (!rs.EOF) sDaten = rs.GetValue("Daten");
            }
            foreach (string sEintrag in sDaten.Split('\t'))
            {
                string[] a = sEintrag.Split('~');
                if (a.Length == 2 && a[0] == "AlleKontenStandard") Settings.AlleKontenStandard = a[1] == "1";
            }
        }
    }
}
