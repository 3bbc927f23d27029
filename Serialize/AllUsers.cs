using System;
using System.Collections.Generic;

namespace Mibelix.Syleno.Serialize
{
    /// <summary>
    /// Inhalt der gemeinsamen Optionendatei aller Benutzer (AllUsers.au9): Chipkartenleser,
    /// programmweite Einstellungen und die Umrechnungskurse.
    /// </summary>
    public class AllUsers
    {
        public CardReaders Reader = new CardReaders();
        public AllUserSettings Setting = new AllUserSettings();
        public AllUserFlags Flag = new AllUserFlags();
        public UmrechnungKurse UmrechnungKurse = new UmrechnungKurse();
    }

    public class CardReaders
    {
        public CardReader StandardReader = new CardReader();

        /// <summary>
        /// Die PIN wird am Leser eingegeben, wenn er eine Tastatur hat und sie benutzt werden soll.
        /// </summary>
        public bool UseSecurePIN()
        {
            return StandardReader.UseSPE && (StandardReader.UsePCSC ? StandardReader.PCSCSPE : StandardReader.SPE);
        }
    }

    public class CardReader
    {
        public string Driver = "";
        public string Reader = "";
        public int Port;
        public bool SPE;
        public bool PCSCSPE;
        public bool UseSPE;
        public bool UsePCSC;
        public int Timeout1;
        public int Timeout2;
        public bool IsSecoder;
        public string Manufacturer = "";
    }

    public class AllUserSettings
    {
        public bool ChipcardLog;
        /// <summary>
        /// Abstand der Upgrade-Hinweise in Wochen.
        /// </summary>
        public int ShowUpgrade = 2;
        public string UpgradeLastShow = "";
    }

    public class AllUserFlags
    {
        public bool UpdateBeimBeenden;
        public bool LoginAfter10Sec;
    }

    public class UmrechnungKurse
    {
        public List<MibelixUmKurs> Kurs = new List<MibelixUmKurs>();
    }

    public class MibelixUmKurs
    {
        public string Währung = "";
        public double Kurs;
    }
}
