using System;
using System.IO;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Exe
{
    /// <summary>
    /// Kontoauszüge: die PDF-Dateien, die zum Ansehen der in der Datenbank gespeicherten
    /// Auszüge (Auszüge.InDb) geschrieben werden, liegen in PdfTempPfad und werden beim Beenden
    /// gelöscht. AuszugRootLesen steht in Sitzung/clsAuszug.Sitzung.cs.
    /// </summary>
    public static partial class clsAuszug
    {
        /// <summary>
        /// Der Ordner für die PDF-Dateien zum Ansehen (endet mit dem Trennzeichen).
        /// </summary>
        public static string PdfTempPfad
        {
            get { return MibelixOption.Paths.CurUser + "PdfTemp" + Path.DirectorySeparatorChar; }
        }

        /// <summary>
        /// Löscht die PDF-Dateien in PdfTempPfad; eine Datei, die noch offen ist, bleibt.
        /// </summary>
        public static void DeletePdfFiles()
        {
            if (!Directory.Exists(PdfTempPfad)) return;
            foreach (string sDatei in Directory.GetFiles(PdfTempPfad, "*.pdf"))
            {
                try
                {
                    File.Delete(sDatei);
                }
                catch (Exception ex)
                {
                    Log.Add("DeletePdfFiles: " + sDatei + ": " + ex.Message);
                }
            }
        }
    }
}
