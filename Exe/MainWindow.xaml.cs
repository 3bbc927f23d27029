/*
 * Runs the main window's lifecycle and routes the ribbon menu. The constructor sets Global.MainWin
 * and creates Global.Comm before calling Global.Init, which hands MainWin and Comm on to the other
 * modules. Window_Loaded logs the user in through User.Init, and Window_Closing calls
 * Global.Programmende; the mbAngemeldet flag links the two. mainMenu_Click turns menu keys into
 * calls on pages, users, forms, sending, EBICS and the help links in Global. Backup and archive
 * work switch the user's database around modal dialogs.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using Mibelix.Syleno.Backup;
using Mibelix.Syleno.Comm;
using Mibelix.Syleno.Exe.Classes;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Send;
using Log = Mibelix.Syleno.Procs.Log;

namespace Mibelix.Syleno.Exe
{
    /// <summary>
    /// Hauptfenster von MIBELIX-SyleNo: Menüband, Dockleiste links und die Seiten rechts
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Schließen ohne Rückfragen (nach einem abgebrochenen Benutzerwechsel oder Update).
        /// </summary>
        public bool CloseSilently = false;
        /// <summary>
        /// Set from the result of User.Init. While it is false, Window_Closing runs no shutdown
        /// routine; it is reset after a successful shutdown, so a later Closing event returns at
        /// once.
        /// </summary>
        private bool mbAngemeldet = false;

        public MainWindow()
        {
            InitializeComponent();
            Log.Add("Programmstart");
            clsFramework.Check();
            // This order is required: Global.Init reads MainWin and sets Comm.Owner, so both must
            // exist before Init runs, or Init would hit a null Comm.
            Global.MainWin = this;
            Global.Comm = new MibelixComm();
            Comm.Global.Lizenz = Global.Comm;
            Global.Init();
            clsUpdate.StartCheckAutoUpdate();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The left column width is cast to int, which truncates it, so a width of 180.6 is
            // passed as 180.
            mbAngemeldet = User.Init(mainMenu, mainDock, spDock, (int)colLeft.Width.Value);
            if (!mbAngemeldet)
            {
                // Closing then returns at the mbAngemeldet check, so neither Programmende nor the
                // update check runs after a failed login.
                CloseSilently = true;
                Close();
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!mbAngemeldet) return;
            // With CloseSilently set, Programmende skips the open-orders question and the card
            // check; a false result keeps the window open.
            if (!Global.Programmende(CloseSilently))
            {
                e.Cancel = true;
                return;
            }
            mbAngemeldet = false;
            // The update check runs only on an interactive close, not after CloseByUpdate or a
            // failed login.
            if (!CloseSilently) clsUpdate.UpdateCheck(true);
        }

        /// <summary>
        /// Beendet das Programm, weil ein Update installiert wird.
        /// </summary>
        public void CloseByUpdate()
        {
            // Programmende still runs, because the user is logged in, but it asks no questions.
            CloseSilently = true;
            Close();
        }

        /// <summary>
        /// Die erste Seite nach der Anmeldung: die zuletzt gezeigte.
        /// </summary>
        public void FirstPage()
        {
            // The current page is cleared first, and the page to show is looked up from the title
            // stored in the LastPage setting.
            Global.CurrentPage = null;
            clsPages.Zeige(clsPages.SeiteZumTitel(MibelixOption.Setting.LastPage));
        }

        /// <summary>
        /// Nach dem Wechsel der Seite: die Kontenliste links für diese Seite.
        /// </summary>
        public void SeiteGezeigt(MibelixOption.mibelixPages page)
        {
            User.FillKontoListe(ktoListe, page, User.AlleKonten);
        }

        /// <summary>
        /// Übernimmt Farben und Schriftgröße des Benutzers; bLayout nach einem neuen Layout.
        /// </summary>
        public void RefreshLayout(bool bLayout)
        {
            Background = MibelixOption.Serializer.Colors.Farben.GetColor(Serialize.SyleNoColors.eColors.WindowBackground);
            if (bLayout && Global.CurrentPage != null) Global.CurrentPage.RefreshLayout();
        }

        /// <summary>
        /// Fortschritt beim Anmelden in Prozent; 0 blendet ihn aus.
        /// </summary>
        public void Progress(int prozent)
        {
            // For example, 0 collapses the bar and 40 shows it filled to 40.
            pbProgress.Visibility = prozent > 0 ? Visibility.Visible : Visibility.Collapsed;
            pbProgress.Value = prozent;
            // Invoke waits until this empty action runs at Background priority, which is after
            // queued work of higher priority such as rendering. This lets the bar redraw while
            // login blocks the UI thread.
            Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
        }

        /// <summary>
        /// Die Datensicherung; die Datenbank wird dafür geschlossen und danach wieder geöffnet.
        /// </summary>
        public void DoBackup(eModus modus)
        {
            // bOpenDB starts as false, so the database is reopened afterwards only if the backup
            // dialog sets the flag to true.
            Backup.Global.Db = User.Db;
            Backup.Global.bOpenDB = false;
            MibelixBackup bu = new MibelixBackup(modus) { Owner = this };
            bu.ShowDialog();
            if (Backup.Global.bOpenDB) User.OpenDb();
        }

        public void StarteImport()
        {
            new Import.Import(User.Db) { Owner = this }.ShowDialog();
            // The data is marked changed and the display refreshed after every import dialog, even
            // if it imported nothing.
            User.DataChanged = true;
            clsAnzeige.AktualisiereAnzeige(true);
        }

        private void ktoListe_KontoClick(int kontoId)
        {
            // An id of 0 means all accounts; in that case the active account is left as it was.
            User.AlleKonten = kontoId == 0;
            if (kontoId != 0) User.SetzeAktivesKonto(kontoId);
            if (Global.CurrentPage != null) Global.CurrentPage.KontoChanged();
        }

        private void ktoListe_MenuClick(string key, int kontoId)
        {
            // Any key other than the new-account key or "Kontenverwaltung" is passed to
            // clsSend.Abruf as a retrieval for that account.
            if (key == DockControls.MibelixKontoListe.KEY_NEU) clsHbSubs.NeuesKonto();
            else if (key == "Kontenverwaltung") clsForms.ShowKontoAbfrage(kontoId);
            else clsSend.Abruf(key, kontoId);
        }

        private void btnDemoEnde_Click(object sender, RoutedEventArgs e)
        {
            User.Change(mainMenu);
        }

        private void btnArchivClose_Click(object sender, RoutedEventArgs e)
        {
            User.Logout(false);
            User.Archiv = false;
            User.ArchivPfad = "";
            User.InitArchiv(mainMenu);
        }

        private void mainMenu_Click(string key)
        {
            // Keys not listed here do nothing. Both "Uebersicht" and "Konten" show the START page.
            switch (key)
            {
                case "Uebersicht": clsPages.Zeige(MibelixOption.mibelixPages.START); break;
                case "Umsaetze": clsPages.Zeige(MibelixOption.mibelixPages.pgUmsaetze); break;
                case "Zahlung": clsPages.Zeige(MibelixOption.mibelixPages.ZAHLUNG); break;
                case "Auftraege": clsPages.Zeige(MibelixOption.mibelixPages.AUFTRAG); break;
                case "Auswertungen": clsPages.Zeige(MibelixOption.mibelixPages.pgAusw); break;
                case "Konten": clsPages.Zeige(MibelixOption.mibelixPages.START); break;
                case "Senden": clsSend.HbDoSend(); break;

                case "UserChange": User.Change(mainMenu); break;
                case "UserAdd": User.Add(mainMenu); break;
                case "UserEdit": User.Edit(); break;
                case "UserDelete": User.Delete(); break;
                case "DemoDaten": User.StartDemoDaten(mainMenu, true); break;
                case "Backup": DoBackup(eModus.Manuell); break;
                case "Archiv": ZeigeArchiv(); break;
                case "Import": StarteImport(); break;
                case "Drucken": if (Global.CurrentPage != null) Global.CurrentPage.Drucken(); break;
                case "Beenden": Close(); break;

                case "Konto": clsForms.ShowKontoAbfrage(User.AktivKontoId); break;
                case "Empfaenger": clsForms.ShowEmpfWindow(); break;
                case "Kategorien": clsForms.ShowKatWindow(); break;
                case "Kostenstellen": clsForms.ShowKostenWindow(); break;
                case "Regeln": clsForms.ShowRegelWindow(); break;
                case "Farben": clsForms.ShowFarbenWindow(); break;
                case "Layout": clsForms.ShowLayout(); break;

                case "Sendebericht": clsForms.ShowSendebericht(); break;
                case "Sendeprotokolle": clsForms.ShowSendeprotokolle(this); break;
                case "Zugang": clsHbSubs.NeuesKonto(); break;
                case "KontoZugang": clsForms.ShowKontoZugang(); break;
                // All of these HBCI keys, plus LastWiderspruch, reach clsSend.Admin with the key
                // itself and the active account.
                case "HbciSync":
                case "HbciTanMedien":
                case "HbciTSY":
                case "HbciPIN":
                case "HbciBPD":
                case "HbciMediumPIN":
                case "HbciIniBrief":
                case "LastWiderspruch": clsSend.Admin(key, User.AktivKonto); break;
                // Setup passes bank id 0 and needs no active account. The other EBICS keys do
                // nothing without an active account, and some refresh the display only when
                // EbicsAdmin returns true.
                case "EbicsEinrichtung": if (clsEbics.EbicsAdmin(EbicsAdm.Einrichtung, 0)) clsAnzeige.AktualisiereAnzeige(true); break;
                case "EbicsKeysSync": if (User.AktivKonto != null && clsEbics.EbicsAdmin(EbicsAdm.GetKeyAndSync, User.AktivKonto.BankID)) clsAnzeige.AktualisiereAnzeige(true); break;
                case "EbicsBankKeys": if (User.AktivKonto != null) clsEbics.EbicsAdmin(EbicsAdm.BankKeys, User.AktivKonto.BankID); break;
                case "EbicsSync": if (User.AktivKonto != null && clsEbics.EbicsAdmin(EbicsAdm.Sync, User.AktivKonto.BankID)) clsAnzeige.AktualisiereAnzeige(true); break;
                case "EbicsPIN": if (User.AktivKonto != null) clsEbics.ChangePIN(User.AktivKonto.BankID); break;
                case "EbicsIni": if (User.AktivKonto != null) clsEbics.PrintIniBrief(User.AktivKonto.BankID); break;
                case "EbicsKeys": if (User.AktivKonto != null) clsEbics.UpgradeKeys(User.AktivKonto.BankID); break;
                case "EbicsProtokoll": if (User.AktivKonto != null) clsEbics.EbicsAdmin(EbicsAdm.Protokoll, User.AktivKonto.BankID); break;
                case "EbicsVEU": if (User.AktivKonto != null) clsEbics.EbicsVEU(User.AktivKonto.BankID); break;

                case "Optionen": MibelixOption.ShowOptions("Datensicherung"); break;
                case "StartAnpassen": if (clsPages.pgUebersicht != null) clsPages.pgUebersicht.StartAnpassen(); break;
                case "Support": ZeigeSupportBericht(); break;
                case "Update": clsUpdate.ShowUpdate(); break;
                case "Upgrade": clsUpdate.ShowUpgrade(); break;

                case "Willkommen": Global.ZeigeWillkommen(); break;
                case "Handbuch": Global.ZeigeHandbuch(); break;
                case "Neuerungen": Global.ZeigeNeuerungen(); break;
                case "Hinweise": Global.ZeigeAktuelleHinweise(); break;
                case "Faq": Global.ZeigeFaq(); break;
                case "Forum": Global.ZeigeForum(); break;
                case "SupportSeite": Global.ZeigeSupport(); break;
                case "Updates": Global.ZeigeUpdates(); break;
                case "Homepage": Global.ZeigeHP(); break;
                case "Festgeld": Global.ZeigeFestgeld(); break;
                case "Tagesgeld": Global.ZeigeTagesgeld(); break;
                case "Baufi": Global.ZeigeBaufi(); break;
                case "Info": clsForms.ShowInfoWindow(); break;
            }
        }

        /// <summary>
        /// Der Archiv-Assistent; ein geöffnetes Archiv wird statt der Datenbank gezeigt.
        /// </summary>
        private void ZeigeArchiv()
        {
            Archiv.MibelixArchiv frm = new Archiv.MibelixArchiv(User.DbPath) { Owner = this };
            frm.ShowDialog();
            // If the archive dialog removed data, the data is marked changed even when no archive
            // is opened.
            if (Archiv.Global.gEntfernt) User.DataChanged = true;
            // A non-empty Result is the archive path. The current database is logged out, the
            // user's view switches to the archive, and the 30-pixel close-archive row becomes
            // visible.
            if (!String.IsNullOrEmpty(frm.Result))
            {
                User.Logout(true);
                User.Archiv = true;
                User.ArchivPfad = frm.Result;
                User.InitArchiv(mainMenu);
                rowArchivClose.Height = new GridLength(30);
            }
            else clsAnzeige.AktualisiereAnzeige(true);
        }

        private void ZeigeSupportBericht()
        {
            Support.clsCheck check = new Support.clsCheck(true, this);
            // The check report is written to CheckFile and then opened through the shell with the
            // program Windows associates with that file.
            File.WriteAllText(check.CheckFile, check.CheckText);
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(check.CheckFile) { UseShellExecute = true });
        }
    }
}
