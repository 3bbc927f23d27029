using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using Mibelix.Syleno.Option;

namespace Mibelix.Syleno.Comm
{
    /// <summary>
    /// Die Lizenzdatei SyleNo9.dat im Ordner für alle Benutzer. Fehlt sie, beginnt der Test:
    /// sie wird mit dem Status TestStarted angelegt. Eine gespeicherte Freischaltung gilt nur,
    /// wenn der Lizenzserver ihren Code beim Start bestätigt.
    /// </summary>
    public class LicFile
    {
        public const string LICFILE = "SyleNo9.dat";

        public string FileName { get; private set; }
        public UserDaten User { get; private set; }

        public LicFile() : this(MibelixOption.Paths.AllUser + LICFILE)
        {
        }

        public LicFile(string sFile)
        {
            FileName = sFile;
            if (File.Exists(sFile))
            {
                using (StreamReader read = new StreamReader(sFile, Encoding.UTF8))
                {
                    User = (UserDaten)new XmlSerializer(typeof(UserDaten)).Deserialize(read);
                }
            }
            else
            {
                User = new UserDaten();
                SaveUser(true, false);
            }
            User.State = Pruefe(User);
        }

        private static mibelixCommState Pruefe(UserDaten user)
        {
            if (!String.IsNullOrEmpty(user.Freischaltcode)
                && Mibelix.Lizenzserver.Server.PruefeCode(user.Freischaltcode, GetSysCheckSum(user.EMail), (int)user.Version).Erfolg)
                return user.Version;
            return mibelixCommState.TestStarted;
        }

        /// <summary>
        /// bUser speichert die Daten des Lizenznehmers (Name, Test-Version…); bFreischaltung
        /// dazu die Freischaltung. Ohne sie bleibt die gespeicherte Freischaltung, wie sie ist.
        /// </summary>
        public bool SaveUser(bool bUser, bool bFreischaltung)
        {
            if (!bUser && !bFreischaltung) return false;
            UserDaten save = User;
            if (!bFreischaltung && File.Exists(FileName))
            {
                using (StreamReader read = new StreamReader(FileName, Encoding.UTF8))
                {
                    UserDaten alt = (UserDaten)new XmlSerializer(typeof(UserDaten)).Deserialize(read);
                    User.Version = alt.Version;
                    User.Freischaltcode = alt.Freischaltcode;
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(FileName));
            using (StreamWriter write = new StreamWriter(FileName, false, Encoding.UTF8))
            {
                new XmlSerializer(typeof(UserDaten)).Serialize(write, save);
            }
            return true;
        }

        /// <summary>
        /// Prüfsumme über Rechner, Windows-Benutzer und E-Mail-Adresse: der Support erzeugt damit
        /// einen Offline-Code, der nur auf diesem Rechner gilt.
        /// </summary>
        public static string GetSysCheckSum(string sEMail)
        {
            string s = Environment.MachineName + "|" + Environment.UserName + "|" + (sEMail ?? "").Trim().ToLowerInvariant();
            byte[] b = SHA256.HashData(Encoding.UTF8.GetBytes(s));
            return Convert.ToHexString(b, 0, 8);
        }
    }
}
