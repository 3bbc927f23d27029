/*
 * Holds six fixed string keys that other code can refer to by constant name.
 */
namespace Mibelix.Syleno.DockControls
{
public static class clsKeys
    {
    /// <summary>
    /// Const values are compiled into callers, so changing one requires rebuilding the code that
    /// uses it.
    /// </summary>
    public const string EL_START_AUSW = "Grafik";
    public const string EL_START_HINW = "Hinweise";
    public const string EL_START_KONT = "Konten";
    public const string EL_START_GRID = "Daten1";
    public const string EL_START_GRD2 = "Daten2";
    public const string EL_START_ZAHL = "Zahlung";
    }
}
