// Stand-in for the maker's old conversion library MibelixConvert9 that ConvertTo8 (part 024) calls
// to decode what versions 5 to 7 stored (encrypted user names and paths, the version 7 licence).
// Its scheme is not part of this program, so this stand-in decodes nothing: every call returns an
// empty text and leaves its argument as it is. A version 7 licence therefore stays unconverted.
namespace MibelixConvert9
{
    public class MibelixConvert
    {
        public string ConvertEbics(int iModus, ref string sText, bool bStdKey)
        {
            return "";
        }
    }
}
