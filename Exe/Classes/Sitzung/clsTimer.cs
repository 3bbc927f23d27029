using System;
using System.Windows.Threading;
using Mibelix.Syleno.Exe.Classes;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Exe
{
    /// <summary>
    /// Der Zeitgeber des Hauptfensters, jede Minute: wechselt der Tag, bekommt der Titel das neue
    /// Datum; ist ein Turnus für den automatischen Abruf eingestellt (AutoAbrufTurnus, Minuten),
    /// ruft er nach Ablauf clsSend.AutoAbruf auf und aktualisiert die Anzeige. Lange Arbeiten
    /// halten ihn mit Stop an.
    /// </summary>
    public static class clsTimer
    {
        private static DispatcherTimer mTimer;
        private static DateTime mTag;
        private static DateTime mLetzterAbruf;

        /// <summary>
        /// Richtet den Zeitgeber für die neue Anmeldung ein (angehalten).
        /// </summary>
        public static void Init()
        {
            if (mTimer == null)
            {
                mTimer = new DispatcherTimer();
                mTimer.Interval = TimeSpan.FromMinutes(1);
                mTimer.Tick += Timer_Tick;
            }
            mTimer.Stop();
            mTag = DateTime.Today;
            mLetzterAbruf = DateTime.Now;
        }

        public static void Start()
        {
            if (mTimer != null) mTimer.Start();
        }

        public static void Stop()
        {
            if (mTimer != null) mTimer.Stop();
        }

        private static void Timer_Tick(object sender, EventArgs e)
        {
            if (DateTime.Today != mTag)
            {
                mTag = DateTime.Today;
                User.SetMainWinTitle();
            }
            int iTurnus = MibelixProcs.StringToInt(MibelixOption.Setting.AutoAbrufTurnus);
            if (iTurnus > 0 && !User.Archiv && !User.IsDemoDaten && (DateTime.Now - mLetzterAbruf).TotalMinutes >= iTurnus)
            {
                Log.Add("clsTimer: AutoAbruf");
                Stop();
                clsSend.AutoAbruf();
                mLetzterAbruf = DateTime.Now;
                clsAnzeige.AktualisiereAnzeige(true);
                Start();
            }
        }
    }
}
