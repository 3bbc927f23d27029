/*
 * Static wrapper that routes text through one shared MibelixConvert instance, calling ConvertEbics
 * with a fixed numeric code for each operation.
 */
using System;
using System.Windows;

using System.Security.Cryptography;



public static class abCrypt {

    private static MibelixConvert9.MibelixConvert ac = new MibelixConvert9.MibelixConvert();

    public static string DeCrypt(string Text, bool stdKey) {
        try {
            return ac.ConvertEbics(94172, ref Text, stdKey);
        }
        catch (Exception exc) {
            // Any exception is shown in a message box and an empty string is returned.
            MessageBox.Show(exc.ToString(), "Convert.DeCrypt");
            return "";
        }
    }

    public static bool ExtractAndSetKey(string Text) {

         ac.ConvertEbics(718293, ref Text, false);

        // Returns true whenever ConvertEbics does not throw; its exceptions are not caught here.
        return true;
    }
}
