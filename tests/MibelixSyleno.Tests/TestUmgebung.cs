using System;
using System.IO;
using System.Runtime.CompilerServices;
using Mibelix.Syleno.Option;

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
}
