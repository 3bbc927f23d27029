/*
 * Collects run-time messages into three in-memory buffers and mirrors the written text to a file
 * whenever Global.LogFileName is set. Window calls reach the connection window only when a UI is
 * active. Add, AddWithoutDate, AddNewLine, AddParserLog and NextBank all go through Append into
 * the send buffer mSnd, while Out and SetTextLastRow put timestamped lines into the screen buffer
 * mOut. HbciLogAdd moves the send buffer, together with the HBCI log, into the main buffer mLog
 * and restarts it with a fresh header. GetLog joins the system name, mLog, mSnd and mOut into one
 * report, and Clear resets all three buffers.
 */
using System;
using System.IO;

using System.Text;
using Mibelix.Syleno.Option;

namespace Mibelix.Syleno.Send
   {
   static class Log
      {
      public static string Titel = null;

      /// <summary>
      /// Main buffer: it receives the HBCI log and the moved send-buffer contents from HbciLogAdd,
      /// and only Clear empties it.
      /// </summary>
      static private StringBuilder mLog = new StringBuilder();
      static private StringBuilder mOut = new StringBuilder(); // für Bildschirm-Ausgaben
      static private StringBuilder mSnd = new StringBuilder(); // für Versand-Protokolle (internes Protokoll)


		/// <summary>
		/// Every failure, including a file write error, is swallowed, so logging never interrupts
		/// the caller; the text goes into mSnd before the file write, so it stays in memory even
		/// when the file cannot be written.
		/// </summary>
		private static void Append(string text )
         {
         try
            {
            mSnd.Append(text);
            if (!string.IsNullOrEmpty(Global.LogFileName)) 
               {
               File.AppendAllText(Global.LogFileName,text);
               }
            }
         catch(Exception)
            {

            }
         }


      public static void Add(string text )
         {
         // Prefixes the local date and time in the current culture's default format and ends the
         // entry with the platform newline.
         Append(DateTime.Now.ToString() + ": " + text + Environment.NewLine);
         }

      public static void AddWithoutDate(string text)
      {
         Append(text + Environment.NewLine);
      }


      public static void AddNewLine()
      {
         Append(Environment.NewLine);
      }



      public static void AddParserLog()
         {
         // The HasError state is always logged; the full parser log follows only when the option
         // flag asks for it or the parser reported an error.
         Add("Parser.HasError = " + Parser.Logger.HasError.ToString());
         if( MibelixOption.Flag.ParserLog || Parser.Logger.HasError )
            {
            Append(Environment.NewLine + "_________________Parser-Protokoll______________" + Environment.NewLine);
            Append(Parser.Logger.Log);
            Append(Environment.NewLine);
            }
         }
      // ___________________________________________________________++ Log.Clear ++__|

      public static void Clear( )
         {
         mLog.Clear();
         mOut.Clear();
         // Restarts the screen buffer with a heading, so GetLog output shows where the send
         // messages begin.
         mOut.Append(Environment.NewLine + Environment.NewLine);
         mOut.Append("___________________Sendemeldungen_________________________" + Environment.NewLine + Environment.NewLine);
         // SendClear writes its header through Append, so the header also reaches the log file
         // when one is set.
         SendClear();
         }
      // ___________________________________________________________++ Log.GetLog ++__|

      public static string GetLog( )
         {
         // Reading the system name may throw; the exception text is then used as the system line,
         // so GetLog still returns a report.
         string sys = "";
         try
            {
            sys = clsWinVersion.Name;
            }
         catch(Exception e)
            {
            sys = e.ToString();
            }

         if(MibelixOption.IsUSBVersion)
            sys += Environment.NewLine + "USB-Version";

         // Report order: system line, main buffer, current send buffer, screen buffer, separated
         // by blank lines.
         return sys + Environment.NewLine + Environment.NewLine + mLog + Environment.NewLine + Environment.NewLine + mSnd + Environment.NewLine + mOut;
         }
      // ___________________________________________________________++ Log.Out ++__|

      public static void Out(string text)
         {
         // Without a UI only the buffer and the file are written, so the same call works in runs
         // without a window.
         if(MibelixOption.Oberflaeche)
            Fenster.AppendText(text);
         mOut.Append(DateTime.Now.ToString() + ": " + text + Environment.NewLine);
         if (!string.IsNullOrEmpty(Global.LogFileName)) 
            {
            try
               {
               // In the file, screen lines carry the prefix "Out: " and no timestamp, which sets
               // them apart from entries written by Append.
               File.AppendAllText(Global.LogFileName, "Out: " + text + Environment.NewLine);
               }
            catch(Exception)
               {
               // A failed file write is only noted in the screen buffer and not rethrown.
               mOut.Append("Fehler beim Beschreiben des dauerhaften Protokolls");
               }
            }
         }
      // ___________________________________________________________++ Log.Refresh ++__|

      public static void Refresh()
         {
         if(MibelixOption.Oberflaeche)
            Fenster.Refresh();
         }
      // ___________________________________________________________++ Log.Aktion ++__|

      public static void Aktion(string text)
         {
         if(MibelixOption.Oberflaeche)
            Fenster.SetAktionText(text);
         }
      // ___________________________________________________________++ Log.NextBank ++__|

      public static void NextBank(clsBank bank)
         {
         // Writes a section header with the bank name and its account list into the send buffer,
         // ahead of that bank's messages.
         Append(Environment.NewLine + Environment.NewLine);
         Append("__________________________________________________________" + Environment.NewLine + Environment.NewLine);
         Append(" Internes Sende-Log für" + Environment.NewLine);
         Append(" " + bank.BankName + Environment.NewLine);
         Append(" Konten: " + bank.KontoListe + Environment.NewLine);
         Append("__________________________________________________________" + Environment.NewLine + Environment.NewLine);
         }
      // ___________________________________________________________++ Log.SetTextLastRow ++__|

      public static void SetTextLastRow(string text)
         {
         if(MibelixOption.Oberflaeche)
            Fenster.SetTextLastRow(text);
         mOut.Append(DateTime.Now.ToString() + ": " + text + Environment.NewLine);
         }
      // ___________________________________________________________++ Log.Status ++__|

      public static void Status(string text)
         {
         if(MibelixOption.Oberflaeche)
            Fenster.SetStatusText(text);
         }
      // ___________________________________________________________++ Log.HbciLogAdd ++__|

      public static void HbciLogAdd()
         {
         try
            {
            // With no HBCI object, a note is inserted at the very start of the main buffer instead
            // of appended, and the send buffer is left as it is.
            if(Global.Hb == null)
               mLog.Insert(0, "### Global.Hb = null ###" + Environment.NewLine + Environment.NewLine + "####### Sende-Log #######");
            else
               {
               mLog.Append(Global.Hb.GetLog() + Environment.NewLine + Environment.NewLine);
               if(MibelixOption.Flag.ParserLog)
                  mLog.Append(Global.Hb.Parser.GetLog() + Environment.NewLine + Environment.NewLine);
               // The send buffer is copied into the main buffer first and then reset by SendClear,
               // so its entries appear only once in GetLog.
               mLog.Append(mSnd + Environment.NewLine + Environment.NewLine);
               SendClear();
               }
            }
         catch(Exception e)
            {
            mLog.Append(" Exception bei Log.HbciLogAdd: " + e.ToString());
            }
         }
      //// ___________________________________________________________++ Log.HbciLogAdd ++__|

      public static void HbciLogAdd(string log)
         {
         try
            {
            // Works like the parameterless overload, but the caller supplies the log text and no
            // parser log is added.
            mLog.Append(log + Environment.NewLine + Environment.NewLine);
            mLog.Append(mSnd + Environment.NewLine + Environment.NewLine);
            SendClear();
            }
         catch(Exception e)
            {
            mLog.Append(" Exception bei Log.HbciLogAdd: " + e.ToString());
            }
         }
      // ___________________________________________________________++ Log.CommAktion ++__|

      public static void CommAktion(string text = "")
         {
         // The separator line is always written; the text is shown only when it is non-empty, both
         // as screen output and as the window's action text.
         Out("_______________________________________________________");
         if(!string.IsNullOrEmpty(text))
            {
            Out(text);
            Aktion(text);
            }
         }
      // ___________________________________________________________++ Log.Clear ++__|

      static private void SendClear()
         {
         // Empties the send buffer and writes a fresh header through Append, so the buffer never
         // starts empty after a reset.
         mSnd.Clear();
         Append(Environment.NewLine + Environment.NewLine);
         Append("__________________________________________________________" + Environment.NewLine + Environment.NewLine);
         Append(" Internes Sende-Log" + Environment.NewLine);
         Append("__________________________________________________________" + Environment.NewLine + Environment.NewLine);
         }

      // ___________________________________________________________++ zeigeBankAktion ++__|

      public static void zeigeBankAktion(string BankName)
         {
         string sStr = BankName.Trim();
         // Trimmed names longer than 39 characters are cut to 38 plus "..", so a 45-character name
         // becomes 40 characters; a 39-character name is kept whole.
         if(sStr.Length > 39) sStr = sStr.Substring(0, 38) + "..";
         Aktion("Aufträge an " + sStr + " senden");
         Out("_______________________________________________________");
         Out("Aufträge an " + sStr + " senden");
         }
      }
   
   /// <summary>
   /// Die Ausgaben ins Verbindungsfenster (WPF). Log ruft sie nur mit Oberfläche auf
   /// (MibelixOption.Oberflaeche), so nennen Log und seine Aufrufer den Fenstertyp nicht und laufen
   /// ohne WPF (Tests).
   /// </summary>
   static class Fenster
      {
      /// <summary>
      /// Each forwarding method does nothing while Global.frmConn is null.
      /// </summary>
      public static void AppendText(string text)
         {
         if(Global.frmConn != null) Global.frmConn.AppendText(text);
         }

      public static void Refresh()
         {
         if(Global.frmConn != null) Global.frmConn.Refresh();
         }

      public static void SetAktionText(string text)
         {
         if(Global.frmConn != null) Global.frmConn.SetAktionText(text);
         }

      public static void SetTextLastRow(string text)
         {
         if(Global.frmConn != null) Global.frmConn.SetTextLastRow(text);
         }

      public static void SetStatusText(string text)
         {
         if(Global.frmConn != null) Global.frmConn.SetStatusText(text);
         }
      }
}
