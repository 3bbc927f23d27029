using System;
using System.IO;
using System.Runtime.CompilerServices;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Secure;

namespace MibelixSyleno.Tests
{
    /// <summary>
    /// Ein eigener Programmordner für alle Tests: MIBELIX_SYLENO_ROOT zeigt auf einen leeren
    /// Ordner mit Paths.ini und einer Kopie von FixData.
    /// </summary>
    public static class TestUmgebung
    {
        public static readonly string Root;

        static TestUmgebung()
        {
            Root = Path.Combine(Path.GetTempPath(), "SyleNoTest_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(Root + "FixData");
            foreach (string f in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "FixData")))
                File.Copy(f, Path.Combine(Root, "FixData", Path.GetFileName(f)));
            File.WriteAllText(Root + "Paths.ini", "[Paths]\r\nAllUser=AllUser\r\nCurUser=CurUser\r\n");
            Environment.SetEnvironmentVariable(MibelixPaths.ROOT_VARIABLE, Root);
        }

        /// <summary>
        /// Vor jedem Test, damit kein Test die Einstellungen im Programmordner anlegt.
        /// </summary>
        [ModuleInitializer]
        internal static void Init()
        {
            RuntimeHelpers.RunClassConstructor(typeof(TestUmgebung).TypeHandle);
        }
    }

    /// <summary>
    /// Je Test eine eigene Kopie der leeren Datenbank FixData/HbLeer9.new (mDB, im Ordner mDir).
    /// </summary>
    public abstract class TestDatenbank : IDisposable
    {
        protected readonly string mDir = Path.Combine(Path.GetTempPath(), "SyleNoDb_" + Guid.NewGuid().ToString("N"));
        protected readonly Connection mDB;

        protected TestDatenbank()
        {
            Directory.CreateDirectory(mDir);
            string sDb = Path.Combine(mDir, "Test.alfdb9");
            File.Copy(Path.Combine(AppContext.BaseDirectory, "FixData", "HbLeer9.new"), sDb);
            mDB = clsSecure.OpenConnection(sDb);
        }

        public virtual void Dispose()
        {
            mDB.Close();
            Directory.Delete(mDir, true);
        }
    }
}
