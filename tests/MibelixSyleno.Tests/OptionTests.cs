/*
 * Checks MibelixOption and its serializer against files under the test root. The tests cover user
 * options that are written and read back, and a broken options file that is replaced from FixData.
 * They also cover settings and flags reached under two names, paths kept relative to the program
 * folder, and values in SyleNoAll.ini. The class shares a collection with the FinTS tests because
 * both write SyleNoAll.ini, so they never run at the same time.
 */
using System;
using System.IO;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Serialize;
using Xunit;

namespace MibelixSyleno.Tests
{
    // SyleNoAll.ini schreiben auch die FinTS-Tests (Kartenleser): eine Sammlung, nicht parallel
    [Collection("FinTS-Bank")]
    public class OptionTests
    {
        private readonly string mRoot = TestUmgebung.Root;

        [Fact]
        public void Optionen_geschrieben_und_wieder_gelesen()
        {
            string datei = MibelixOption.Paths.CurUser + "Test.aop9";
            // Overwriting lets the test copy over a file left by an earlier run; the template has
            // the Standard layout and six dock bars on Uebersicht.
            File.Copy(MibelixOption.Paths.FixData + "Options.aop9", datei, true);
            MibelixSerializer ser = new MibelixSerializer(datei);
            Assert.Equal("Standard", ser.CurUser.Option.Setting.Layout);
            Assert.Equal(6, ser.DockBars("Uebersicht").Count);
            ser.CurUser.Option.Setting.PathBackup = "Sicherung";
            ser.CurUser.Option.Flag.BackupAuto = false;
            ser.DockBar("Uebersicht", "Grafik").Pos = 5;
            // Write saves all three changes, and a second serializer in ReadFile mode reads them
            // from disk rather than from the first instance.
            ser.Write();

            MibelixSerializer neu = new MibelixSerializer(datei, eSerializeModus.ReadFile);
            Assert.Equal("Sicherung", neu.CurUser.Option.Setting.PathBackup);
            Assert.False(neu.CurUser.Option.Flag.BackupAuto);
            Assert.Equal(5, neu.DockBar("Uebersicht", "Grafik").Pos);
        }

        [Fact]
        public void Beschaedigte_Optionendatei_wird_umbenannt_und_ersetzt()
        {
            string datei = MibelixOption.Paths.CurUser + "Defekt.aop9";
            // A truncated document; LoginUser keeps it as name.defekt, puts a copy of FixData in
            // its place and loads that.
            File.WriteAllText(datei, "<CurrentUser><Option>");
            MibelixSerializer ser = new MibelixSerializer();
            ser.FixData = MibelixOption.Paths.FixData + "Options.aop9";
            ser.LoginUser(datei, MibelixOption.Paths.Layouts);

            Assert.Equal("<CurrentUser><Option>", File.ReadAllText(datei + ".defekt"));
            Assert.Equal(File.ReadAllText(ser.FixData), File.ReadAllText(datei));
            Assert.Equal("Standard", ser.CurUser.Option.Setting.Layout);
        }

        [Fact]
        public void Einstellungen_des_Benutzers_unter_beiden_Namen()
        {
            // gBackupManLast and BackupManLast reach the same value, as do gMakeBackup and
            // Flag.BackupAutoAsk.
            MibelixOption.SetSetting(MibelixOption.mibelixSettings.gBackupManLast, "20261201");
            Assert.Equal("20261201", MibelixOption.GetSetting(MibelixOption.mibelixSettings.BackupManLast));
            MibelixOption.SetFlag(MibelixOption.mibelixFlags.gMakeBackup, false);
            Assert.False(MibelixOption.Flag.BackupAutoAsk);
            // dbppath is the CurUser folder under the test root, with a trailing separator.
            Assert.Equal(mRoot + "CurUser" + Path.DirectorySeparatorChar, MibelixOption.GetSetting(MibelixOption.mibelixSettings.dbppath));
            Assert.True(MibelixOption.IsUSBVersion);
            // AppPath can be read but not set: SetSetting throws ArgumentException.
            Assert.Throws<ArgumentException>(() => MibelixOption.SetSetting(MibelixOption.mibelixSettings.AppPath, "x"));
        }

        [Fact]
        public void Pfade_relativ_zum_Programmordner()
        {
            // A relative path is resolved against the root, and GetRelativePath turns the result
            // back. A path outside the root is returned unchanged, and an empty path stays empty.
            string abs = MibelixOption.GetFullPath("Daten/Test.alfdb9");
            Assert.Equal(Path.Combine(mRoot, "Daten", "Test.alfdb9"), abs);
            Assert.Equal(Path.Combine("Daten", "Test.alfdb9"), MibelixOption.GetRelativePath(abs));
            Assert.Equal("/anderswo/x.alfdb9", MibelixOption.GetRelativePath("/anderswo/x.alfdb9"));
            Assert.Equal("", MibelixOption.GetFullPath(""));
        }

        [Fact]
        public void USB_Ordner_bleiben_in_Paths_ini_relativ()
        {
            // Wie ConvertTo8: die vollen Ordner aus GetSetting zurück in die Paths.ini des Sticks.
            MibelixPaths p = new MibelixPaths();
            // SetPaths is given the absolute folders from GetSetting, yet Paths.ini must store
            // them relative, and a new MibelixPaths must resolve them to the same absolute
            // folders.
            p.SetPaths(MibelixOption.GetSetting(MibelixOption.mibelixSettings.MibelixSettingAllDir), MibelixOption.GetSetting(MibelixOption.mibelixSettings.MibelixSettingCurDir));

            Assert.False(Path.IsPathRooted(clsINIFile.ReadIniValue(p.IniFile, "Paths", "AllUser")));
            Assert.False(Path.IsPathRooted(clsINIFile.ReadIniValue(p.IniFile, "Paths", "CurUser")));
            MibelixPaths neu = new MibelixPaths();
            Assert.Equal(MibelixOption.Paths.AllUser, neu.AllUser);
            Assert.Equal(MibelixOption.Paths.CurUser, neu.CurUser);
        }

        [Fact]
        public void Ini_Wert_geschrieben_und_gelesen()
        {
            // The third write replaces the first value under the same key rather than adding a
            // second Driver line; the split count checks this, since one occurrence splits into
            // two parts.
            MibelixOption.WriteIni("CT-StandardReader", "Driver", "ctpcsc32", true);
            MibelixOption.WriteIni("Update", "Version", "9.1", true);
            MibelixOption.WriteIni("CT-StandardReader", "Driver", "ctrsct", true);
            Assert.Equal("ctrsct", MibelixOption.ReadIni("CT-StandardReader", "Driver", true));
            // Section and key match regardless of case, and a missing key gives an empty string.
            Assert.Equal("9.1", MibelixOption.ReadIni("update", "VERSION", true));
            Assert.Equal("", MibelixOption.ReadIni("Update", "Fehlt", true));
            Assert.Equal(2, File.ReadAllText(MibelixOption.Paths.AllUser + "SyleNoAll.ini").Split("Driver").Length);
        }
    }
}
