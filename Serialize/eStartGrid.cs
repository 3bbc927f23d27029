namespace Mibelix.Syleno.Serialize
{
    /// <summary>
    /// Inhalt der Tabellen Daten1/Daten2 der Übersicht, gespeichert als Zahl in
    /// Settings.StartGrid1/StartGrid2 (die Überschriften wählt MibelixStartVorschau.SetzeGrid).
    /// </summary>
    public enum eStartGrid
    {
        gridUmsätze = 0,
        gridNeueUmsätze = 1,
        gridVorgemerkteUmsätze = 2,
        gridAufträge = 3,
        gridLastschrift = 4,
        gridUmsätzeNMonate = 5
    }
}
