/*
 * Opens the application's modal dialogs from one place. Several methods gate a dialog with
 * MibelixOption.IsAllowed, record a usage count with clsCounter and show the form with ShowDialog.
 * After the form closes, they read results back from it, or refresh the main window or current
 * page through Global. User supplies the database, accounts, categories and active account that
 * the forms work on.
 */
using System;
using Mibelix.Syleno.Exe.Forms;
using Mibelix.Syleno.Exe.Layout;
using Mibelix.Syleno.Exe.Pages;
using Mibelix.Syleno.Exe.Tabs.KontoEdit;
using Mibelix.Syleno.Login;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Send;
using Mibelix.Syleno.WpfControls;

namespace Mibelix.Syleno.Exe
{
    /// <summary>
    /// Formulare aufrufen
    /// </summary>
    internal static class clsForms
    {
        /// <summary>
        /// Empfängerliste anzeigen
        /// </summary>
        public static void ShowEmpfWindow()
        {
            // Opens the list without search mode and with no preselected recipient.
            frmEmpfListe frm = new frmEmpfListe(User.Db, User.Kategorien, User.Konten,false,0);
            clsCounter.AddFuncCount("EMP");
            frm.ShowDialog();
        }

        /// <summary>
        /// Empfängerliste anzeigen
        /// </summary>
        public static void ShowEmpfWindow(int EmpfID)
        {
            // Opens in search mode on EmpfID; the selection is not returned.
            frmEmpfListe frm = new frmEmpfListe(User.Db, User.Kategorien, User.Konten, true, EmpfID);
            clsCounter.AddFuncCount("EMP");
            frm.ShowDialog();
        }

        public static void ShowEmpfWindow(bool bSuche, ref int EmpfID, ref int ZahlID)
        {
            // Passes bSuche and the incoming EmpfID in, and after the dialog closes overwrites
            // both ref arguments with the form's EmpfId and ZahlId.
            frmEmpfListe frm = new frmEmpfListe(User.Db, User.Kategorien, User.Konten, bSuche, EmpfID);
            clsCounter.AddFuncCount("EMP");
            frm.ShowDialog();
            EmpfID = frm.EmpfId;
            ZahlID = frm.ZahlId;
        }

        public static void ShowKatWindow(int KatID = 0, bool SuchModus = false)
        {
            // The dialog and its usage count only happen when KatEditTab is allowed.
            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.KatEditTab, true))
            {
                clsCounter.AddFuncCount("KAT");
                frmKategorien frm = new frmKategorien();
                frm.Owner = Global.MainWin;
                frm.ShowDialog();

                // After the dialog closes, only the transactions page is refreshed; any other
                // current page is left as it is.
                if (Global.CurrentPage is pageUmsaetze)
                {
                    Global.CurrentPage.Aktualisiere();
                }
            }
        }

        /// <summary>
        /// Farbenseite anzeigen
        /// </summary>
        public static void ShowFarbenWindow()
        {
            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.FarbEdit, true))
            {
                clsCounter.AddFuncCount("FAR");
                frmFarben frm = new frmFarben();
                frm.Owner = Global.MainWin;
                frm.ShowDialog();
            }
        }

        /// <summary>
        /// Kostenstelllen anzeigen!
        /// </summary>
        public static void ShowKostenWindow()
        {
            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.KostenEdit, true))
            {
                clsCounter.AddFuncCount("KOS");
                frmKostenstellen frm = new frmKostenstellen();
                frm.Owner = Global.MainWin;
                frm.ShowDialog();
            }
        }

        /// <summary>
        /// Layout-Assistenten aufrufen
        /// </summary>
        public static void ShowLayout()
        {
            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.LayoutWizard, true))
            {
                clsCounter.AddFuncCount("LAY");
                LayoutWizard frmLayout = new LayoutWizard();
                frmLayout.Owner = Global.MainWin;
                frmLayout.ShowDialog();
                // When the wizard reports a change, the menu is rebuilt before the window layout
                // is refreshed.
                if (frmLayout.Result) // Layout geändert
                {
                    Global.MainWin.mainMenu.RefreshMenu();
                    Global.MainWin.RefreshLayout(true);
                }
            }
        }

        /// <summary>
        /// Regeln anzeigen
        /// </summary>
        public static void ShowRegelWindow()
        {
            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.MibelixRegeln, true))
            {
                clsCounter.AddFuncCount("REG");
                frmRegeln frm = new frmRegeln();
                // The same form instance is shown again as long as the dialog sets ReShow;
                // resetting it before each show ends the loop unless the dialog sets it again.
                do
                {
                    frm.ReShow = false;
                    frm.ShowDialog();

                } while (frm.ReShow);
            }
        }

        /// <summary>
        /// Info-Window anzeigen
        /// </summary>
        public static void ShowInfoWindow()
        {
            
            frmInfo frmInfo = new frmInfo();
            frmInfo.Owner = Global.MainWin;
            frmInfo.ShowDialog();
        }

        /// <summary>
        /// Umsatz-Editieren anzeigen
        /// </summary>
        public static bool ShowUmsDetails(frmUmsDetails.DelegateMove move, int ID, int AktuellePos, int Anzahl)
        {
            // Returns the form's RefreshAll flag after it closes; this overload passes no refresh
            // delegate.
            frmUmsDetails frm = new frmUmsDetails(move, ID, AktuellePos, Anzahl, null);
            frm.ShowDialog();
            return frm.RefreshAll;
        }

        public static void ShowUmsDetails(frmUmsDetails.DelegateMove move, int ID, int AktuellePos, int Anzahl,
            frmUmsDetails.DelegateRefresh refresh)
        {
            // This overload hands a refresh delegate to the form and returns nothing.
            frmUmsDetails frm = new frmUmsDetails(move, ID, AktuellePos, Anzahl, refresh);
            frm.ShowDialog();
        }

        public static void ShowUmsOffenDetails(int ID)
        {
            // Passes no move delegate, position 0 and a count of 1, and sets Offene before the
            // dialog is shown.
            frmUmsDetails frm = new frmUmsDetails(null, ID, 0, 1, null);
            frm.Offene = true;
            frm.ShowDialog();
        }

        /// <summary>
        /// Sendebericht
        /// </summary>
        public static void ShowSendebericht()
        {
            frmSendeBericht frm = new frmSendeBericht();
            frm.ShowDialog();
        }

        /// <summary>
        /// Sendeprotokolle anzeigen
        /// </summary>
        /// <param name="owner"></param>
        public static void ShowSendeprotokolle(System.Windows.Window owner)
        {
            // An available update is offered before the protocol window opens; if the user accepts
            // and ShowUpdate returns true, the method returns without opening protocols. An
            // upgrade is only offered when no update exists, and ShowUpgrade follows the same
            // rule.
            if (clsUpdate.UpdateExists)
            {
                // zeige Update-Meldung an
                if (MibelixOption.MsgBox("Sie nutzen nicht die aktuellste Version." +
                                    "\nEs ist ein Update auf Version " + clsUpdate.Version + " verfügbar." +
                                    "\nBitte führen Sie bei Problemen zuerst ein Update durch und versuchen Sie es dann erneut.",
                                    "Update vorhanden",
                                    System.Windows.MessageBoxButton.OKCancel) == System.Windows.MessageBoxResult.OK)
                {
                    if (clsUpdate.ShowUpdate())
                    {
                        return;
                    }
                }
            }
            else if (clsUpdate.UpgradeExists)
            {
                // zeige Upgrade-Meldung an
                if (MibelixOption.MsgBox("Die neue Version " + clsUpdate.UpgradeVersion + " ist verfügbar." +
                                    "\nViele Probleme in älteren Versionen sind durch Installation der neuesten Version behoben." +
                                    "\n\nSie können die Version für 60 Tage kostenlos testen und alle Ihre Daten werden übernommen." +
                                    "\n\nMöchten Sie jetzt Version " + clsUpdate.UpgradeVersion + " herunterladen?", "Neue Version vorhanden",
                                    System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question
                                    ) == System.Windows.MessageBoxResult.Yes)
                {
                    if (clsUpdate.ShowUpgrade())
                    {
                        return;
                    }
                }
            }
            // Reached when nothing was offered, the user declined, or the update or upgrade call
            // returned false.
            frmSendeprotokolle frm = new frmSendeprotokolle();
            frm.Owner = owner;
            frm.ShowDialog();
        }



        /// <summary>
        /// Institut wählen
        /// </summary>
        /// <param name="zugang"></param>
        /// <returns></returns>
        public static int InstitutWaehlen(clsZugangsDaten zugang)
        {
            // Opens in edit mode and returns the bank ID left in the form after the dialog closes.
            frmKontoMedien frm = new frmKontoMedien(zugang);
            frm.Edit = true;
            frm.ShowDialog();
            return frm.ResultBankID;
        }

        /// <summary>
        /// Kontoedit anzeigen
        /// </summary>
        /// <param name="KontoID"></param>
        public static void ShowKontoAbfrage(int KontoID)
        {
            // The account becomes the active account before the dialog opens and stays active
            // afterwards; nothing is shown when AktivKonto is null after the switch.
            User.SetzeAktivesKonto(KontoID);
            KontoDaten konto = User.AktivKonto;
            if (konto != null)
            {
                // Opens the account editor with 4 as the second argument, where ShowKontoZugang
                // passes 1.
                frmKontoEdit frm = new frmKontoEdit(konto, 4);
                frm.ShowDialog();
            }
        }

        /// <summary>
        /// Kontoedit für Zugang anzeigen
        /// </summary>
        public static void ShowKontoZugang()
        {
            // Uses the already active account without changing it.
            KontoDaten konto = User.AktivKonto;
            if (konto!= null)
            {
                frmKontoEdit frm = new frmKontoEdit(konto, 1);
                frm.ShowDialog();
            }
        }
    }
}
