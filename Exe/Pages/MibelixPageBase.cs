using System;
using System.Windows.Controls;
using Mibelix.Syleno.Option;

namespace Mibelix.Syleno.Exe.Pages
{
    /// <summary>
    /// Basis der Seiten, die das Hauptfenster in seinem Rahmen zeigt (Übersicht, Konten, Umsätze,
    /// Zahlungsverkehr, Aufträge, Auswertungen).
    /// </summary>
    public class MibelixPageBase : System.Windows.Controls.Page
    {
        /// <summary>
        /// Welche Seite es ist (für Titel, Farbe und die zuletzt gezeigte Seite).
        /// </summary>
        public MibelixOption.mibelixPages Page { get; set; } = MibelixOption.mibelixPages.UNBEKANNT;

        /// <summary>
        /// Die Daten der Seite neu lesen und zeigen.
        /// </summary>
        public virtual void Aktualisiere()
        {
        }

        /// <summary>
        /// Die Seite drucken (Datei > Drucken); Seiten ohne Druck tun nichts.
        /// </summary>
        public virtual void Drucken()
        {
        }

        /// <summary>
        /// Das aktive Konto hat sich geändert.
        /// </summary>
        public virtual void KontoChanged()
        {
        }

        /// <summary>
        /// Das Layout (Farben, Schriftgröße) hat sich geändert.
        /// </summary>
        public virtual void RefreshLayout()
        {
        }

        /// <summary>
        /// Vor dem Verlassen der Seite; false behält sie (z.B. wegen ungespeicherter Eingaben).
        /// </summary>
        public virtual bool PageClosing()
        {
            return true;
        }
    }
}
