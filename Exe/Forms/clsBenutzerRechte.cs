using System;
using System.Collections.Generic;
using System.Linq;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Option;

namespace Mibelix.Syleno.Exe.Forms
{
    /// <summary>
    /// Der Eintrag eines eingeschränkten Benutzers in der Tabelle Benutzer (Name, Pwd, Rechte)
    /// für frmRechte. Rechte hat je Recht eine Zeile "Recht=KontoID,KontoID…" (0 = alle Konten),
    /// wie sie clsRechte.Laden liest.
    /// </summary>
    public static class clsBenutzerRechte
    {
        public static Dictionary<MibelixOption.mibelixRights, HashSet<int>> Lesen(string sRechte)
        {
            Dictionary<MibelixOption.mibelixRights, HashSet<int>> d = new Dictionary<MibelixOption.mibelixRights, HashSet<int>>();
            foreach (string zeile in (sRechte ?? "").Split(new[] { '\r', '\n', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] t = zeile.Split('=');
                MibelixOption.mibelixRights recht;
                if (t.Length != 2 || !Enum.TryParse(t[0].Trim(), out recht)) continue;
                HashSet<int> konten = new HashSet<int>();
                foreach (string id in t[1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)) konten.Add(Procs.MibelixProcs.StringToInt(id));
                d[recht] = konten;
            }
            return d;
        }

        /// <summary>
        /// Die Rechte als Text; ein Recht ohne Konto entfällt, eines für alle Konten steht als 0.
        /// </summary>
        public static string Text(Dictionary<MibelixOption.mibelixRights, HashSet<int>> rechte)
        {
            List<string> l = new List<string>();
            foreach (MibelixOption.mibelixRights recht in Enum.GetValues(typeof(MibelixOption.mibelixRights)))
            {
                HashSet<int> konten;
                if (!rechte.TryGetValue(recht, out konten) || konten.Count == 0) continue;
                IEnumerable<int> ids = konten.Contains(0) ? new[] { 0 } : konten.OrderBy(i => i).AsEnumerable();
                l.Add(recht.ToString() + "=" + string.Join(",", ids));
            }
            return string.Join("\r\n", l);
        }

        /// <summary>
        /// Liest Passwort und Rechte des Benutzers; falsch, wenn er keinen Eintrag hat.
        /// </summary>
        public static bool Laden(Connection db, string sName, out string sPwd, out string sRechte)
        {
            using (RecordSet rs = new RecordSet("SELECT * FROM Benutzer WHERE Name = @p0", db, sName))
            {
                sPwd = rs.EOF ? "" : rs.GetValue("Pwd");
                sRechte = rs.EOF ? "" : rs.GetValue("Rechte");
                return !rs.EOF;
            }
        }

        /// <summary>
        /// Schreibt Passwort und Rechte in den Eintrag des Benutzers, ohne Eintrag in einen neuen.
        /// </summary>
        public static void Speichern(Connection db, string sName, string sPwd, string sRechte)
        {
            string s1, s2;
            if (Laden(db, sName, out s1, out s2))
            {
                db.Execute("UPDATE Benutzer SET Pwd = @p0, Rechte = @p1 WHERE Name = @p2", sPwd, sRechte, sName);
            }
            else
            {
                db.Execute("INSERT INTO Benutzer (ID, Name, Pwd, Rechte) VALUES (@p0, @p1, @p2, @p3)", db.GetMax("ID", "Benutzer") + 1, sName, sPwd, sRechte);
            }
        }
    }
}
