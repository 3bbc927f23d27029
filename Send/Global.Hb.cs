using Mibelix.Syleno.Db;
using TorroTo;

namespace Mibelix.Syleno.Send
{
    static partial class Global
    {
        /// <summary>Aufträge.Typ der offenen (noch nicht gesendeten) Aufträge.</summary>
        public const DbDataType TypeAuftrag = DbDataType.Auftrag;

        /// <summary>Daten.Typ des Stammordners der Kontoauszüge.</summary>
        public const int TypeDaten = 42;

        /// <summary>OffeneUmsätze.Typ der vorgemerkten Umsätze der Bank (0: eigene gesendete Aufträge).</summary>
        public const int TypeOpenUmsatz = 1;

        /// <summary>Legt den Kern (Hb) neu an und hängt Callback an seine Rückrufe.</summary>
        public static void InitHb()
        {
            if (Hb != null) Hb.Callback -= Callback;
            Hb = new MibelixHbci();
            Hb.Callback += Callback;
            Hb.User.LogFileName = LogFileName ?? "";
        }
    }
}
