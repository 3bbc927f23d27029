/*
 * Keeps one instance of each main-window page in static fields (the evaluation page in
 * Global.pageAusw) and switches the main frame between them. Zeige lets the current page refuse
 * the switch, has Seite create the target on first use, makes it current, puts it in the frame,
 * tells the main window and then refreshes it. Refresh reloads a page only when it is the one on
 * screen. SeiteZumTitel maps a stored title back to a page.
 */
using System;
using Mibelix.Syleno.Exe.Pages;
using Mibelix.Syleno.Option;

namespace Mibelix.Syleno.Exe
{
    /// <summary>
    /// Die Seiten des Hauptfensters: jede wird beim ersten Zeigen angelegt und dann behalten,
    /// bis ein Benutzerwechsel sie verwirft.
    /// </summary>
    internal static class clsPages
    {
        /// <summary>
        /// Each field stays null until its page is first shown.
        /// </summary>
        public static pageUebersicht pgUebersicht;
        public static pageUmsaetze pgUmsaetze;
        public static pageZahlung pgZahlung;
        public static pageAuftraege pgAuftraege;

        /// <summary>
        /// Zeigt die Seite im Rahmen des Hauptfensters; die bisherige Seite kann das verweigern
        /// (PageClosing).
        /// </summary>
        public static bool Zeige(MibelixOption.mibelixPages page)
        {
            // PageClosing is asked only when switching to a different page; showing the same page
            // again skips the check. On the first call there is no current page, so there is
            // nothing to ask.
            if (Global.CurrentPage != null && Global.CurrentPage.Page != page && !Global.CurrentPage.PageClosing()) return false;
            MibelixPageBase pg = Seite(page);
            // The page becomes current before it enters the frame and before it is refreshed.
            Global.CurrentPage = pg;
            Global.MainWin.fraMain.Content = pg;
            Global.MainWin.SeiteGezeigt(page);
            // Every show reloads the page, including showing the same page again.
            pg.Aktualisiere();
            return true;
        }

        /// <summary>
        /// Liest eine schon angelegte Seite neu (z.B. nach geänderten Konten).
        /// </summary>
        public static void Refresh(MibelixOption.mibelixPages page)
        {
            MibelixPageBase pg = null;
            switch (page)
            {
                // START belongs to the overview page; a page that was never created is still null
                // and is skipped.
                case MibelixOption.mibelixPages.START: pg = pgUebersicht; break;
                case MibelixOption.mibelixPages.pgUmsaetze: pg = pgUmsaetze; break;
                case MibelixOption.mibelixPages.ZAHLUNG: pg = pgZahlung; break;
                case MibelixOption.mibelixPages.AUFTRAG: pg = pgAuftraege; break;
                case MibelixOption.mibelixPages.pgAusw: pg = Global.pageAusw; break;
            }
            // A page that is not on screen is left alone, because the next Zeige refreshes it
            // anyway.
            if (pg != null && pg == Global.CurrentPage) pg.Aktualisiere();
        }

        /// <summary>
        /// Die Seite zu einem gespeicherten Titel (GetPageTitle), sonst die Übersicht.
        /// </summary>
        public static MibelixOption.mibelixPages SeiteZumTitel(string sTitel)
        {
            // START is not in the list, so both an unknown title and the overview's own title
            // return START.
            foreach (MibelixOption.mibelixPages page in new[] { MibelixOption.mibelixPages.pgUmsaetze, MibelixOption.mibelixPages.ZAHLUNG,
                MibelixOption.mibelixPages.AUFTRAG, MibelixOption.mibelixPages.pgAusw })
            {
                if (MibelixOption.GetPageTitle(page) == sTitel) return page;
            }
            return MibelixOption.mibelixPages.START;
        }

        private static MibelixPageBase Seite(MibelixOption.mibelixPages page)
        {
            switch (page)
            {
                case MibelixOption.mibelixPages.pgUmsaetze:
                    if (pgUmsaetze == null) pgUmsaetze = new pageUmsaetze();
                    return pgUmsaetze;
                case MibelixOption.mibelixPages.ZAHLUNG:
                    if (pgZahlung == null) pgZahlung = new pageZahlung();
                    return pgZahlung;
                case MibelixOption.mibelixPages.AUFTRAG:
                    if (pgAuftraege == null) pgAuftraege = new pageAuftraege();
                    return pgAuftraege;
                case MibelixOption.mibelixPages.pgAusw:
                    if (Global.pageAusw == null) Global.pageAusw = new pageAuswertung();
                    return Global.pageAusw;
            }
            // Every page value without its own case, including START, gets the overview.
            if (pgUebersicht == null) pgUebersicht = new pageUebersicht();
            return pgUebersicht;
        }
    }
}
