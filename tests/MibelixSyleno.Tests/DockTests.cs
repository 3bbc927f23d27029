using System.IO;
using Mibelix.Syleno.DockControls;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Serialize;
using Xunit;

namespace MibelixSyleno.Tests
{
    public class DockTests
    {
        /// <summary>
        /// Die Dockleisten der Vorlage, wie die Dockflächen sie lesen: die Übersicht in der
        /// Anordnung der Vorlage "standard" (MibelixStartVorschau.SetLayoutStandard), die
        /// Auswertungsseite mit ihrer Kopfzeile "header"; die eigene Vorlage gilt erst mit einem
        /// Titel als gespeichert (MibelixStartVorschau.EigeneVorlage).
        /// </summary>
        [Fact]
        public void Vorlage_der_Dockleisten()
        {
            string datei = MibelixOption.Paths.CurUser + "Dock.aop9";
            File.Copy(MibelixOption.Paths.FixData + "Options.aop9", datei, true);
            MibelixSerializer ser = new MibelixSerializer(datei);

            string[] links = { "Konten", "Grafik" };
            string[] rechts = { "Zahlung", "Daten1" };
            string[] zu = { "Daten2", "Hinweise" };
            foreach (string k in links) Assert.Equal(DockAlign.Left, (DockAlign)ser.DockBar("Uebersicht", k).Align);
            foreach (string k in rechts) Assert.Equal(DockAlign.Right, (DockAlign)ser.DockBar("Uebersicht", k).Align);
            foreach (string k in links) Assert.Equal(DockState.Open, (DockState)ser.DockBar("Uebersicht", k).State);
            foreach (string k in zu) Assert.Equal(DockState.Hidden, (DockState)ser.DockBar("Uebersicht", k).State);

            Assert.Equal("", ser.DockBars("UebersichtEigeneVorlage")[0].Titel);

            DockBar kopf = ser.DockBar("auswertung", "header");
            Assert.Equal(DockAlign.Top, (DockAlign)kopf.Align);
            Assert.True(kopf.ShowOption);
            Assert.Equal(3, ser.DockBars("auswertung").IndexOf(kopf) + 1);
        }
    }
}
