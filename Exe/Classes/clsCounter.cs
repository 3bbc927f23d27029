using Mibelix.Syleno.Option;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Exe
{
    /// <summary>
    /// Zählt, wie oft eine Funktion benutzt wurde: je Kürzel ("EMP", "KAT" …) ein Zähler im
    /// Abschnitt [Zaehler] der INI-Datei des Benutzers (SyleNo.ini).
    /// </summary>
    public static class clsCounter
    {
        private const string ABSCHNITT = "Zaehler";

        public static void AddFuncCount(string sFunktion)
        {
            int iAnzahl = MibelixProcs.StringToInt(MibelixOption.ReadIni(ABSCHNITT, sFunktion, false));
            MibelixOption.WriteIni(ABSCHNITT, sFunktion, (iAnzahl + 1).ToString(), false);
        }
    }
}
