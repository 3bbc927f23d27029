namespace Mibelix.Syleno.DockControls
{
    /// <summary>
    /// Lage eines Elements der Dockfläche. Die Zahlwerte stehen in den gespeicherten Layouts
    /// (DockBar.Align); Left und Right sind die beiden Spalten, Column3 die dritte, Top und Bottom
    /// gehen über alle Spalten.
    /// </summary>
    public enum DockAlign
    {
        Left = 0,
        Top = 1,
        Right = 2,
        Bottom = 3,
        Column3 = 4
    }

    /// <summary>
    /// Zustand eines Elements der Dockfläche (DockBar.State): offen, nur die Kopfzeile, geschlossen.
    /// </summary>
    public enum DockState
    {
        Open = 0,
        Minimized = 1,
        Hidden = 2
    }
}
