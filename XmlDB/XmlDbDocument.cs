using System;
using System.IO;
using System.Xml;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Secure;

namespace Mibelix.Syleno.XmlDB
{
    /// <summary>
    /// Die Benutzerliste als Folge von Datensätzen mit Textwerten, Feld und Nummer (ab 0). Sie
    /// steht in der Tabelle UserDaten der Datei Userdat9.udb (SQLite), die auch Datensicherung,
    /// Support und Konvertierung lesen; eine fehlende Datei wird aus FixData\Userdat9.new
    /// angelegt. Das Feld ID ist die Spalte UserId, PwdReset ist "True"/"False" (gespeichert
    /// 1/0). Eine *.xml-Datei (der eingeschränkte Benutzer) ist ein einziger Datensatz und wird
    /// nur gelesen: die Wurzel heißt wie Tag, ihre Elemente sind die Felder.
    /// </summary>
    public class XmlDbDocument
    {
        private const string TABELLE = "UserDaten";

        private readonly string mPfad;
        private Connection mDb;
        private RecordSet mRs;
        private XmlDocument mXml;
        private int mPos;

        public XmlDbDocument(string sPfad)
        {
            mPfad = sPfad;
            if (Path.GetExtension(sPfad).Equals(".xml", StringComparison.OrdinalIgnoreCase))
            {
                mXml = new XmlDocument();
                mXml.XmlResolver = null;
                mXml.Load(sPfad);
                Tag = mXml.DocumentElement.Name;
                return;
            }

            if (!File.Exists(sPfad))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(sPfad)));
                File.Copy(MibelixOption.Paths.FixData + "Userdat9.new", sPfad);
            }
            mDb = clsSecure.OpenUserDb(sPfad);
            if (mDb.State() != Connection.ConnectionStates.odbcOpen)
                throw new IOException("Die Benutzerliste " + sPfad + " lässt sich nicht öffnen");
            // Das RecordSet hält alle Zeilen; die Datei ist bis Save wieder frei.
            mRs = new RecordSet("SELECT * FROM " + TABELLE + " ORDER BY UserId", mDb);
            OldId = mDb.GetMax("UserId", TABELLE);
            mDb.Close();
            Tag = TABELLE;
        }

        /// <summary>
        /// Der Name der Wurzel (der Tabelle).
        /// </summary>
        public string Tag { get; private set; }

        /// <summary>
        /// Die zuletzt vergebene ID (die höchste der Liste); ein neuer Datensatz bekommt ++OldId.
        /// </summary>
        public int OldId { get; set; }

        public int RecordCount
        {
            get { return mXml != null ? 1 : mRs.RecordCount; }
        }

        /// <summary>
        /// Der Wert im aktuellen Datensatz (nach Add dem neuen, sonst dem zuletzt benutzten).
        /// </summary>
        public string GetValue(string sFeld)
        {
            return GetValue(sFeld, mPos);
        }

        /// <summary>
        /// Der Wert des Felds im Datensatz i; "" wenn er leer ist.
        /// </summary>
        public string GetValue(string sFeld, int i)
        {
            if (mXml != null)
            {
                XmlElement e = mXml.DocumentElement[sFeld];
                return e == null ? "" : e.InnerText;
            }
            Gehe(i);
            if (sFeld == "PwdReset") return mRs.GetBool(sFeld).ToString();
            return mRs.GetValue(Spalte(sFeld));
        }

        public void SetValue(string sFeld, string sWert)
        {
            SetValue(sFeld, sWert, mPos);
        }

        /// <summary>
        /// Setzt den Wert im Datensatz i; Save schreibt ihn.
        /// </summary>
        public void SetValue(string sFeld, string sWert, int i)
        {
            Gehe(i);
            if (sFeld == "PwdReset") mRs.SetBool(sFeld, Convert.ToBoolean(sWert));
            else mRs.SetValue(Spalte(sFeld), sWert);
        }

        /// <summary>
        /// Hängt einen leeren Datensatz an; er wird der aktuelle.
        /// </summary>
        public void Add()
        {
            mRs.AddNew();
            mPos = mRs.RecordCount - 1;
        }

        /// <summary>
        /// Entfernt den Datensatz i; die folgenden rücken auf.
        /// </summary>
        public void Delete(int i)
        {
            Gehe(i);
            mRs.Delete(false);
            mPos = 0;
        }

        /// <summary>
        /// Schreibt neue, geänderte und entfernte Datensätze in die Datei.
        /// </summary>
        public void Save()
        {
            mDb.Open(mPfad, "", false);
            try
            {
                mRs.Update();
            }
            finally
            {
                mDb.Close();
            }
        }

        private void Gehe(int i)
        {
            mRs.MoveFirst();
            for (int k = 0; k < i; k++) mRs.MoveNext();
            mPos = i;
        }

        private static string Spalte(string sFeld)
        {
            return sFeld == "ID" ? "UserId" : sFeld;
        }
    }
}
