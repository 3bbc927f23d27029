using Mibelix.Syleno.Db;

namespace Mibelix.Syleno.Exe.Classes
{
    /// <summary>
    /// Die eigene Gläubiger-ID der Datenbank für SEPA-Lastschriften (Daten-Eintrag
    /// clsDb.mibelixTabelleID.tbDatenGID).
    /// </summary>
    public class clsGlaeubigerID
    {
        /// <summary>Die Gläubiger-ID, "" ohne.</summary>
        public string ID { get; private set; } = "";

        /// <summary>
        /// Liest die Gläubiger-ID aus db.
        /// </summary>
        public void Load(Connection db)
        {
            ID = "";
            using (RecordSet rs = new RecordSet("SELECT Daten FROM Daten WHERE Typ = @p0", db, (int)clsDb.mibelixTabelleID.tbDatenGID))
            {
                if (!rs.EOF) ID = rs.GetValue("Daten").Trim();
            }
        }
    }
}
