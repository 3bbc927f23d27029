/*
 * Hosts the archive wizard window and sets up the shared state in Global before any archive run.
 * Both constructors start in the new-archive mode; the second takes a database file and flags it
 * as a server database when the name contains ".alfsql" after its first character. Init registers
 * the wizard and error handlers, logs in when no file is known, opens the source connection, reads
 * the path settings and loads the accounts. SetArchive then rebuilds the wizard pages for the
 * current mode, and closing the window closes every page.
 */
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Login;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Secure;
using Mibelix.Syleno.Wizard;
using System;
using System.Windows;
using System.Windows.Threading;

namespace Mibelix.Syleno.Archiv
{
    /// <summary>
    /// Interaction logic for alfnetarchiv.xaml
    /// </summary>
    public partial class MibelixArchiv : Window
    {
        public Archives a = new Archives();
        public Datei    d = new Datei();
        public Datum    dt = new Datum();
        public Passwort p = new Passwort();
        public Start    s = new Start();
        public Vorschau v = new Vorschau();
        private MibelixLogin login;

        public MibelixArchiv()
        {
            InitializeComponent();
            Global.gModus = Global.eModus.Mod_NewArchive;
            Init();
        }

        public MibelixArchiv(string sDBFile)
        {
            InitializeComponent();
            Global.gModus = Global.eModus.Mod_NewArchive;
            Global.gDBName = sDBFile;
            // IndexOf greater than zero: "x.alfsql" counts as a server database, a name that
            // starts with ".alfsql" does not.
            Global.IsSQLServer = sDBFile.IndexOf(".alfsql") > 0;
            Init();
        }

        public string Result
        {
            get { return Global.gResult; }
        }


        private void OnWizardCloseClick(object sender, EventArgs e)
        {
            Close();
        }

        private void OnWizardFinishClick(object sender, EventArgs e)
        {
            Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            a.Close();
            d.Close();
            dt.Close();
            p.Close();
            s.Close();
            v.Close();
            Global.gfrm = null;
        }

        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            string sMsg = "Ein Fehler ist aufgetreten:" + "\n" + e.Exception.ToString();
            MessageBox.Show(sMsg, "Archiv-Assistent", MessageBoxButton.OK, MessageBoxImage.Error);
            // Marking the exception handled keeps the wizard running after the message.
            e.Handled = true;
        }

        private void Init()
        {
            Owner = wiz.Owner;

            wiz.BtnCloseClicked += OnWizardCloseClick;
            wiz.BtnFinishClicked += OnWizardFinishClick;

            Dispatcher.UnhandledException += OnDispatcherUnhandledException;

            Global.gfrm = this;
            Global.gResult = "";
            Global.gEntfernt = false;

            if (Global.gDBName == "")
            {
                login = new MibelixLogin();
                int iErr = 0;
                string sErr = "";
                string sFile = "";
                if (!login.Login(ref iErr, ref sErr, ref sFile))
                {
                    // If the login fails, Init stops here: no connection is opened and no pages
                    // are added.
                    return;
                }
                Global.gDBName = sFile;
            }

            Global.gDB = clsSecure.OpenConnection(Global.gDBName);

            // Datenbanken Pfad
            Global.gsPathAppData = MibelixOption.GetSetting(MibelixOption.mibelixSettings.mibelixSetBackupPath);
            Global.gsPathCommonData = MibelixOption.GetSetting(MibelixOption.mibelixSettings.mibelixSetAppSettingDir);
            Global.gsPathFixData = MibelixOption.GetSetting(MibelixOption.mibelixSettings.mibelixSetInstallDirectory);
            // Mode 2 makes NewArchive copy the source password into the new archive unless the
            // password page changes it.
            Global.gUsePassword = 2;
            Global.gKonten = new MibelixKonten();
            Global.gKontoIDs = new System.Collections.Generic.List<int>();
            Global.gKonten.Fill(Global.gDB);

            wiz.AddPage("Start", s, "");
            SetArchive();
        }

        /// <summary>
        /// Removes every page after the first before adding pages, so it can be called again when
        /// the mode changes; Mod_None adds nothing and the old-archive mode has no password page.
        /// </summary>
        public void SetArchive()
        {
            SetPaths();
            wiz.RemoveAllButFirstPage();
            switch (Global.gModus)
            {
                case Global.eModus.Mod_NewArchive:
                    wiz.AddPage("Datum", dt, "");
                    wiz.AddPage("Datei", d, "");
                    wiz.AddPage("Passwort", p, "");
                    wiz.AddPage("Vorschau", v, "Starten");
                    d.SetFilename();
                    break;

                case Global.eModus.Mod_OldArchive:
                    wiz.AddPage("Datum", dt, "");
                    wiz.AddPage("Datei", d, "");
                    wiz.AddPage("Vorschau", v, "Starten");
                    d.SetFilename();
                    break;

                case Global.eModus.Mod_LoadArchive:
                    wiz.AddPage("Vorschau", a, "Öffnen");
                    a.SetFilename();
                    break;
            }
        }

        public void SetPaths()
        {
            Global.gsBackupPfad = MibelixOption.Serializer.CurUser.Option.Setting.ExPathArchiv;
            // Falls back to the shared settings directory when the user has no archive path set,
            // either null or empty.
            if (string.IsNullOrEmpty(Global.gsBackupPfad)) Global.gsBackupPfad = Global.gsPathCommonData;
        }
    }
}
