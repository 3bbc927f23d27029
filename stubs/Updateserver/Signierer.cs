// Part of the plain stand-in update server: signs a file for the program's signature check
// (clsCheckSignature) the way the stand-in's installers are signed: an ECDSA P-256 signature
// (SHA-256, 64 bytes r|s) of the file's bytes is appended to it. The key is a test key made for
// the stand-in; its public half is FixData/Update.pub. No real installer is signed with it.
using System.IO;
using System.Security.Cryptography;

namespace Updateserver
{
    public static class Signierer
    {
        public static void Signiere(string sDatei, string sSchluessel)
        {
            using (ECDsa key = ECDsa.Create())
            {
                key.ImportFromPem(File.ReadAllText(sSchluessel));
                byte[] sig = key.SignData(File.ReadAllBytes(sDatei), HashAlgorithmName.SHA256);
                using (FileStream f = new FileStream(sDatei, FileMode.Append))
                {
                    f.Write(sig, 0, sig.Length);
                }
            }
        }
    }
}
