using System;
using System.Collections.Generic;
using System.Windows.Threading;
using Mibelix.Syleno.Procs;
using ImportGlobal = Mibelix.Syleno.Import.Global;
using Log = Mibelix.Syleno.Procs.Log;

namespace Mibelix.Syleno.Exe
{
    /// <summary>
    /// Führt gespeicherte Importe ohne Fenster aus: beim Start der Sitzung und danach jede Minute
    /// die Zahlungsimporte, deren Datei da ist und nach dem Import gelöscht wird
    /// (clsImport.AutoImporte), etwa Zahlungsdateien einer Warenwirtschaft. Stop beim Abmelden.
    /// </summary>
    internal static class clsAutoImport
    {
        private static DispatcherTimer mTimer;

        public static void CheckAutoImportAtStart()
        {
            Ausfuehren();
            if (mTimer == null)
            {
                mTimer = new DispatcherTimer();
                mTimer.Interval = TimeSpan.FromMinutes(1);
                mTimer.Tick += (sender, e) => Ausfuehren();
            }
            mTimer.Start();
        }

        public static void Stop()
        {
            if (mTimer != null) mTimer.Stop();
        }

        /// <summary>
        /// Nicht, solange der Import-Assistent offen ist; Meldungen gehen ins Protokoll.
        /// </summary>
        private static void Ausfuehren()
        {
            if (User.Db == null) return;
            if (ImportGlobal.gfrmImport != null && ImportGlobal.gfrmImport.IsVisible) return;
            List<int> lIDs = Import.clsImport.AutoImporte(User.Db);
            if (lIDs.Count == 0) return;
            Import.Import frm = new Import.Import(User.Db);
            ImportGlobal.IsAutoImport = true;
            try
            {
                foreach (int id in lIDs)
                {
                    bool bOk = frm.g.DoImport(id);
                    if (bOk) User.DataChanged = true;
                    Log.Add("AutoImport " + id.ToString() + ": " + (bOk ? ImportGlobal.gsInfo : "fehlgeschlagen"));
                }
            }
            catch (Exception ex)
            {
                Log.Add("AutoImport: " + ex.ToString());
            }
            finally
            {
                ImportGlobal.IsAutoImport = false;
                frm.Close();
            }
        }
    }
}
