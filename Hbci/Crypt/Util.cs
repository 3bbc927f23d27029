/*
 * Computes SHA-1 digests as 20 raw bytes or as lowercase hex text; the string overload encodes its
 * input as UTF-8 before hashing.
 */
namespace Mibelix.Syleno.Hbci.Crypt
{
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;

    public class Util
    {
        #region Public Methods and Operators

        public static string HexToString(byte[] buf)
        {
            var sb = new StringBuilder();

            foreach (var b in buf)
            {
                // Format "x2" gives two lowercase digits per byte, so 0x0A becomes "0a" and a
                // 20-byte digest yields 40 characters.
                sb.Append(b.ToString("x2"));
            }

            return sb.ToString();
        }

        public static string Sha1HashHex(string pass)
        {
            var buf = Sha1HashBytes(pass);
            return HexToString(buf);
        }

        public static byte[] Sha1HashBytes(string pass)
        {
            byte[] buf = Encoding.UTF8.GetBytes(pass);
            return Sha1HashBytes(buf);
        }

        public static byte[] Sha1HashBytes(byte[] pass)
        {
            using (var prov = new SHA1Managed())
            {
                return prov.ComputeHash(pass);
            }
        }

        #endregion
    }
}
