/*
 * Maps the image files of a skin folder and of its "Konten" subfolder to names, then decodes each
 * bitmap only when it is first requested and caches it by full path. Fill must run before any
 * lookup, and each call to it empties both name maps and the cache. Both public lookups resolve
 * through Bild, which falls back to one shared 16×16 transparent image when the name is unknown or
 * the file cannot be decoded. Every image handed out is frozen, so a WPF Freezable made read-only
 * this way can be used from any thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Mibelix.Syleno.Procs
{
    /// <summary>
    /// Die Bilder des Skin-Ordners, nach Dateinamen ohne Endung (Groß-/Kleinschreibung egal); die
    /// Kontosymbole liegen im Unterordner "Konten". Ein Bild wird erst beim ersten Abruf geladen.
    /// Fehlt ein Bild oder lässt es sich nicht lesen, kommt ein leeres (durchsichtiges) Bild.
    /// </summary>
    public class MibelixImages
    {
        /// <summary>
        /// Width and height in pixels of the transparent placeholder.
        /// </summary>
        private const int LEER_GROESSE = 16;
        /// <summary>
        /// A file is registered only if its extension, lower-cased, appears here, so "LOGO.PNG"
        /// counts.
        /// </summary>
        private static readonly string[] ENDUNGEN = { ".png", ".ico", ".jpg", ".jpeg", ".bmp", ".gif" };

        /// <summary>
        /// Name without extension to full path; if "logo.png" and "logo.ico" both exist, whichever
        /// Directory.GetFiles lists later wins.
        /// </summary>
        private readonly Dictionary<string, string> mIcons = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> mKontoIcons = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Keyed by full file path, so a skin name and an account name that reach the same file
        /// share one item; a failed load is stored as the placeholder and is not retried until the
        /// next Fill.
        /// </summary>
        private readonly Dictionary<string, MibelixImageItem> mGeladen = new Dictionary<string, MibelixImageItem>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Built once on demand and kept across Fill calls.
        /// </summary>
        private MibelixImageItem mLeer;

        /// <summary>
        /// Liest die Namen der Bilder des Ordners und seines Unterordners "Konten".
        /// </summary>
        public void Fill(string sFolder)
        {
            mIcons.Clear();
            mKontoIcons.Clear();
            mGeladen.Clear();
            // With no usable folder all maps stay empty, so every lookup returns the placeholder.
            if (String.IsNullOrEmpty(sFolder) || !Directory.Exists(sFolder)) return;
            Lies(sFolder, mIcons);
            string konten = Path.Combine(sFolder, "Konten");
            if (Directory.Exists(konten)) Lies(konten, mKontoIcons);
        }

        public MibelixImageItem IconByName(string sName)
        {
            return Bild(mIcons, sName);
        }

        /// <summary>
        /// Ein Kontosymbol aus "Konten", sonst ein Bild gleichen Namens aus dem Skin-Ordner.
        /// </summary>
        public MibelixImageItem KontoIconByName(string sName)
        {
            if (!String.IsNullOrEmpty(sName) && mKontoIcons.ContainsKey(sName)) return Bild(mKontoIcons, sName);
            return Bild(mIcons, sName);
        }

        private static void Lies(string sFolder, Dictionary<string, string> ziel)
        {
            foreach (string datei in Directory.GetFiles(sFolder))
            {
                if (Array.IndexOf(ENDUNGEN, Path.GetExtension(datei).ToLowerInvariant()) < 0) continue;
                ziel[Path.GetFileNameWithoutExtension(datei)] = datei;
            }
        }

        private MibelixImageItem Bild(Dictionary<string, string> quelle, string sName)
        {
            string datei;
            if (String.IsNullOrEmpty(sName) || !quelle.TryGetValue(sName, out datei)) return Leer();
            MibelixImageItem item;
            if (mGeladen.TryGetValue(datei, out item)) return item;
            try
            {
                BitmapImage bmp = new BitmapImage();
                bmp.BeginInit();
                bmp.UriSource = new Uri(datei, UriKind.Absolute);
                // OnLoad reads the whole file during EndInit, so the file is not kept open and
                // decode errors are raised inside this try.
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                bmp.EndInit();
                bmp.Freeze();
                item = new MibelixImageItem(bmp);
            }
            catch (Exception ex)
            {
                Log.Error("MibelixImages", datei + ": " + ex.Message);
                item = Leer();
            }
            mGeladen[datei] = item;
            return item;
        }

        private MibelixImageItem Leer()
        {
            if (mLeer == null)
            {
                // Zeroed Bgra32 pixels have alpha 0, so the image is fully transparent; 16·16·4 =
                // 1024 bytes with a stride of 64.
                byte[] pixel = new byte[LEER_GROESSE * LEER_GROESSE * 4];
                BitmapSource bmp = BitmapSource.Create(LEER_GROESSE, LEER_GROESSE, 96, 96, PixelFormats.Bgra32, null, pixel, LEER_GROESSE * 4);
                bmp.Freeze();
                mLeer = new MibelixImageItem(bmp);
            }
            return mLeer;
        }
    }

    /// <summary>
    /// Ein Bild aus MibelixImages.
    /// </summary>
    public class MibelixImageItem
    {
        public MibelixImageItem(ImageSource img)
        {
            Image = img;
        }

        public ImageSource Image { get; private set; }
    }
}
