using System;
using System.Windows;

namespace Mibelix.Syleno.Option
{
    public static partial class MibelixOption
    {
        /// <summary>
        /// Besitzer der Meldungs- und Eingabefenster (das Hauptfenster).
        /// </summary>
        public static Window Owner
        {
            get { return frmMeldung.Besitzer; }
            set { frmMeldung.Besitzer = value; }
        }

        /// <summary>
        /// Wird beim Start des Programms gesetzt. Ohne Oberfläche (z.B. in den Tests) gehen
        /// Warnungen nur ins Protokoll.
        /// </summary>
        public static bool Oberflaeche;

        /// <summary>
        /// Eine Warnung, die den Ablauf nicht aufhält (z.B. eine ersetzte Optionendatei).
        /// </summary>
        public static void Warnung(string sText, string sTitel)
        {
            Mibelix.Syleno.Procs.Log.Add(sTitel + ": " + sText);
            if (Oberflaeche) ZeigeWarnung(sText, sTitel);
        }

        private static void ZeigeWarnung(string sText, string sTitel)
        {
            MsgBox(sText, sTitel, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public static MessageBoxResult MsgBox(string sText)
        {
            return MsgBox(sText, PROGRAMMNAME, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public static MessageBoxResult MsgBox(string sText, string sTitel)
        {
            return MsgBox(sText, sTitel, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public static MessageBoxResult MsgBox(string sText, string sTitel, MessageBoxButton button)
        {
            return MsgBox(sText, sTitel, button, MessageBoxImage.Information);
        }

        public static MessageBoxResult MsgBox(string sText, MessageBoxButton button)
        {
            return MsgBox(sText, PROGRAMMNAME, button, MessageBoxImage.Information);
        }

        public static MessageBoxResult MsgBox(string sText, MessageBoxButton button, MessageBoxImage image)
        {
            return MsgBox(sText, PROGRAMMNAME, button, image);
        }

        public static MessageBoxResult MsgBox(string sText, string sTitel, MessageBoxButton button, MessageBoxImage image)
        {
            return MsgBox(sText, sTitel, button, image, MessageBoxResult.None);
        }

        public static MessageBoxResult MsgBox(string sText, string sTitel, MessageBoxButton button, MessageBoxImage image, MessageBoxResult standard)
        {
            if (Owner != null && Owner.IsVisible)
                return MessageBox.Show(Owner, sText, sTitel, button, image, standard);
            return MessageBox.Show(sText, sTitel, button, image, standard);
        }

        /// <summary>
        /// Mit einem gespeicherten Schalter bietet das Fenster "Diese Meldung nicht mehr anzeigen"
        /// an; wird es angehakt, wird der Schalter ausgeschaltet. Sonst bestimmen die MB-Werte
        /// nur die Darstellung.
        /// </summary>
        public static MessageBoxResult MsgBox(string sText, string sTitel, MessageBoxButton button, mibelixFlags flags)
        {
            MessageBoxImage image = (flags & mibelixFlags.MB_USEICONINFORMATION) != 0 ? MessageBoxImage.Information : MessageBoxImage.None;
            return MsgBox(sText, sTitel, button, image, flags);
        }

        public static MessageBoxResult MsgBox(string sText, string sTitel, MessageBoxButton button, MessageBoxImage image, mibelixFlags flag)
        {
            if (!IstGespeichert(flag)) return MsgBox(sText, sTitel, button, image);
            frmMeldung frm = new frmMeldung(sText, sTitel, button, "Diese Meldung nicht mehr anzeigen");
            frm.ShowDialog();
            if (frm.Angehakt) SetFlag(flag, false);
            return frm.Ergebnis;
        }

        /// <summary>
        /// Leer, wenn abgebrochen wird.
        /// </summary>
        public static string InputBox(string sPrompt, string sTitel, string sStandard = "")
        {
            frmMeldung frm = new frmMeldung(sPrompt, sTitel, sStandard, false);
            return frm.ShowDialog() == true ? frm.Eingabe : "";
        }

        /// <summary>
        /// bPasswort verdeckt die Eingabe.
        /// </summary>
        public static string InputBox(string sPrompt, string sTitel, bool bPasswort)
        {
            frmMeldung frm = new frmMeldung(sPrompt, sTitel, "", bPasswort);
            return frm.ShowDialog() == true ? frm.Eingabe : "";
        }
    }
}
