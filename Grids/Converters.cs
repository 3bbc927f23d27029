using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Grids
{
    /// <summary>
    /// Gemeinsames der Anzeige-Umwandlungen: nur in eine Richtung, der Wert als Text.
    /// </summary>
    public abstract class GridConverter : IValueConverter
    {
        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        protected static string Text(object value)
        {
            return value == null || value == DBNull.Value ? "" : value.ToString();
        }

        /// <summary>Der Betrag einer Zelle (Zahl oder Text wie "1234,56").</summary>
        protected static double Wert(object value)
        {
            if (value is decimal) return (double)(decimal)value;
            if (value is double) return (double)value;
            if (value is int || value is long) return System.Convert.ToDouble(value);
            return MibelixProcs.BetragWert(Text(value));
        }

        protected static bool IstLeer(object value)
        {
            return Text(value).Trim() == "";
        }
    }

    /// <summary>HBCI-Datum "yyyyMMdd" als "dd.MM.yyyy".</summary>
    public class DateTimeFormatConverter : GridConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string s = Text(value).Trim();
            if (value is DateTime) return ((DateTime)value).ToString("dd.MM.yyyy");
            return s.Length == 8 ? MibelixProcs.ConvHbci2DateString(s) : s;
        }
    }

    /// <summary>Datum eines Auftrags; mit Uhrzeit ("yyyyMMddHHmmss") als "dd.MM.yyyy HH:mm".</summary>
    public class AuftragDateTimeFormatConverter : GridConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string s = Text(value).Trim();
            if (s.Length >= 12 && long.TryParse(s, out _))
                return MibelixProcs.ConvHbci2DateString(s.Substring(0, 8)) + " " + s.Substring(8, 2) + ":" + s.Substring(10, 2);
            return s.Length == 8 ? MibelixProcs.ConvHbci2DateString(s) : s;
        }
    }

    /// <summary>Betrag "1.234,56"; leere Zellen bleiben leer.</summary>
    public class BetragFormatConverter : GridConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (IstLeer(value)) return "";
            string s = Text(value);
            if (s == Global.BETRAG_NO_SHOW) return s;
            return MibelixProcs.FormatBetragOut(Wert(value));
        }
    }

    /// <summary>Nur Ausgaben (negative Beträge), ohne Vorzeichen.</summary>
    public class SollFormatConverter : GridConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (IstLeer(value)) return "";
            double d = Wert(value);
            return d < 0 ? MibelixProcs.FormatBetragOut(Math.Abs(d)) : "";
        }
    }

    /// <summary>Nur Einnahmen (Beträge ab 0).</summary>
    public class HabenFormatConverter : GridConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (IstLeer(value)) return "";
            double d = Wert(value);
            return d >= 0 ? MibelixProcs.FormatBetragOut(d) : "";
        }
    }

    /// <summary>Wertentwicklung in Prozent, z.B. "+3,25 %".</summary>
    public class PerformanceFormatConverter : GridConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (IstLeer(value)) return "";
            double d = Wert(value);
            return (d > 0 ? "+" : "") + d.ToString("#,##0.00", CultureInfo.GetCultureInfo("de-DE")) + " %";
        }
    }

    /// <summary>Beträge und Stückzahlen im Depot: bis zu vier Nachkommastellen.</summary>
    public class DepotBetragFormatConverter : GridConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (IstLeer(value)) return "";
            return Wert(value).ToString("#,##0.00##", CultureInfo.GetCultureInfo("de-DE"));
        }
    }

    /// <summary>Orderbuch: wie im Depot, ein Betrag 0 (z.B. ohne Limit) bleibt leer.</summary>
    public class DepotOrderBetragFormatConverter : GridConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (IstLeer(value)) return "";
            double d = Wert(value);
            return d == 0 ? "" : d.ToString("#,##0.00##", CultureInfo.GetCultureInfo("de-DE"));
        }
    }

    /// <summary>IBAN in Vierergruppen.</summary>
    public class IBANFormatConverter : GridConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string s = Text(value).Replace(" ", "");
            if (s.Length < 15 || !char.IsLetter(s[0]) || !char.IsLetter(s[1])) return Text(value);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (i > 0 && i % 4 == 0) sb.Append(' ');
                sb.Append(s[i]);
            }
            return sb.ToString();
        }
    }

    /// <summary>Kategorie-ID als voller Name ("Auto:Benzin").</summary>
    public class KategorieConverter : GridConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string s = Text(value);
            int id;
            if (Global.gKat == null || !int.TryParse(s, out id)) return s;
            return Global.gKat.FullName(id);
        }
    }

    /// <summary>Konto-ID als Name des Kontos.</summary>
    public class KontoIDToNameConverter : GridConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int id;
            if (!int.TryParse(Text(value), out id)) return Text(value);
            foreach (KontoDaten k in Global.Konten)
            {
                if (k.KontoID == id) return string.IsNullOrEmpty(k.KontoName) ? k.KontoNummer : k.KontoName;
            }
            return id == 0 ? "" : id.ToString();
        }
    }

    /// <summary>Kennung eines Sammelauftrags als seine Art.</summary>
    public class SammelKennungToTypConverter : GridConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (Text(value).Trim())
            {
                case "HKCCM":
                case "HKCME":
                case "HKSUB": return "Sammelüberweisung";
                case "HKDME":
                case "HKDMB":
                case "HKSLA": return "Sammellastschrift";
                case "HKBME":
                case "HKBMB": return "Sammel-Firmenlastschrift";
                default: return Text(value);
            }
        }
    }

    /// <summary>Turnus in Monaten (01, 02, 03, 06, 12) bzw. "Wnn" in Wochen als Text.</summary>
    public class TurnusConverter : GridConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string s = Text(value).Trim();
            if (s.StartsWith("W", StringComparison.OrdinalIgnoreCase))
            {
                int w = MibelixProcs.StringToInt(s.Substring(1));
                return w <= 1 ? "wöchentlich" : "alle " + w + " Wochen";
            }
            switch (MibelixProcs.StringToInt(s))
            {
                case 0: return s;
                case 1: return "monatlich";
                case 2: return "jeden 2. Monat";
                case 3: return "vierteljährlich";
                case 6: return "halbjährlich";
                case 12: return "jährlich";
                default: return "alle " + MibelixProcs.StringToInt(s) + " Monate";
            }
        }
    }

    /// <summary>SEPA-Sequenz einer Lastschrift als Text.</summary>
    public class SequenzConverter : GridConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (Text(value).Trim().ToUpper())
            {
                case "FRST": return "Erstlastschrift";
                case "RCUR": return "Folgelastschrift";
                case "OOFF": return "Einmallastschrift";
                case "FNAL": return "letzte Lastschrift";
                default: return Text(value);
            }
        }
    }

    /// <summary>True für negative Beträge (für die Farbe der Zelle).</summary>
    public class NegativConverter : GridConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !IstLeer(value) && Wert(value) < 0;
        }
    }

    /// <summary>
    /// Farbwert einer Markierung (BGR als Zahl, 0xBBGGRR) als Pinsel; 0 oder leer durchsichtig.
    /// </summary>
    public class MarkierungFarbeConverter : GridConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int c = MibelixProcs.StringToInt(Text(value));
            if (c == 0) return Brushes.Transparent;
            byte[] b = BitConverter.GetBytes(c);
            return new SolidColorBrush(Color.FromRgb(b[0], b[1], b[2]));
        }
    }

    /// <summary>
    /// Markierung eines Umsatzes (Umsätze.Flags = Ref einer Farbe) als Pinsel der Farbe.
    /// </summary>
    public class FlagsFarbeConverter : GridConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int iRef = MibelixProcs.StringToInt(Text(value));
            if (iRef == 0 || Global.gFarben == null) return Brushes.Transparent;
            Mibelix.Syleno.Option.clsFarbe f = Global.gFarben.Typ(Mibelix.Syleno.Option.clsFarben.eFarbTyp.enMarkieren).FarbeByRef(iRef);
            if (f == null) return Brushes.Transparent;
            byte[] b = BitConverter.GetBytes(f.Color);
            return new SolidColorBrush(Color.FromRgb(b[0], b[1], b[2]));
        }
    }

    /// <summary>Kostenstelle (ID) als Name.</summary>
    public class KostenstelleConverter : GridConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int id = MibelixProcs.StringToInt(Text(value));
            if (id == 0) return "";
            MibelixKostenstelle k = Global.gKostenstelle.Find(x => x.ID == id);
            return k == null ? id.ToString() : k.Name;
        }
    }

    /// <summary>Text vorhanden: sichtbar, sonst zusammengeklappt (z.B. Büroklammer bei Datei).</summary>
    public class TextToVisibilityConverter : GridConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return IstLeer(value) ? Visibility.Collapsed : Visibility.Visible;
        }
    }

    /// <summary>Eine Breite; ohne Platz (0 oder weniger) automatisch.</summary>
    public class BreiteConverter : GridConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double d = Wert(value);
            return d > 0 ? d : double.NaN;
        }
    }
}
