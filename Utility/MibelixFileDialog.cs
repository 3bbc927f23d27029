using System;
using System.IO;

// ReSharper disable All

namespace Mibelix.Syleno.Utility
{
    #region Class Definition
    /// <summary>
    /// 	This class wraps the Save and Open file dialogs, creating a dialog
    /// 	for each call with a suitable initial folder and file name.
    /// </summary>
    public static class MibelixFileDialog
    {
        /// <summary>
        /// Shows a save dialog and returns true only when the user confirms. Filename is written
        /// only on confirmation and keeps its incoming value otherwise.
        /// </summary>
        public static Boolean SaveFileDialog(String StartFile, string DefaultName, String Extension, String Filter, String DefaultInitialDir, ref String Filename, Boolean Overwrite = true, Boolean ValidateNames = true)
        {
            Microsoft.Win32.SaveFileDialog DiagLoad = new Microsoft.Win32.SaveFileDialog();

            // Set filter for file extension and default directory
            DiagLoad.DefaultExt = Extension;
            DiagLoad.Filter = Filter;

            // Prompt before overwriting an existing file, if requested.
            DiagLoad.OverwritePrompt = Overwrite;
            DiagLoad.ValidateNames = ValidateNames;

            if (!String.IsNullOrEmpty(StartFile))
            {
                string directoryName = "";
                try
                {
                    // Path.GetDirectoryName throws on a path with invalid characters. In that case
                    // the application data folder is checked instead.
                    directoryName = Path.GetDirectoryName(StartFile).Trim('\\');
                }
                catch
                {
                    directoryName = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                }

                // When the suggested folder does not exist, the dialog opens in the parent of
                // DefaultInitialDir. For example, "C:\Data\Out" opens "C:\Data".
                if (!Directory.Exists(directoryName))
                    // Use the default initial folder
                    DiagLoad.InitialDirectory = Path.GetDirectoryName(DefaultInitialDir);
                else
                {
                    // A path containing "..\" is joined to the process's current directory and
                    // expanded to an absolute path, so the result depends on that directory at
                    // call time.
                    if (StartFile.IndexOf(@"..\") > -1)
                    {
                        var fn = Path.Combine(Directory.GetCurrentDirectory(), StartFile.Trim());
                        DiagLoad.InitialDirectory = Path.GetFullPath(fn);
                    }
                    else
                        DiagLoad.InitialDirectory = Path.GetDirectoryName(StartFile);
                }
                // The file name part of StartFile is kept even when the folder came from the
                // default.
                DiagLoad.FileName = Path.GetFileName(StartFile);
            }
            else
                // else use the default name (no extensions since already specified above)
                DiagLoad.FileName = DefaultName + Extension;
            var result = DiagLoad.ShowDialog();
            if (result == true)
            {
                // Get full filename with extension AND full path.
                Filename = DiagLoad.FileName;
            }

            // Only true or false is returned here, and false covers both cancel and close.
            return result.Value;
        }
        /// <summary>
        /// Shows an open dialog. It uses the same starting-folder rules as SaveFileDialog and
        /// returns true only when the user confirms.
        /// </summary>
        public static Boolean OpenFileDialog(String StartFile, string DefaultName, String Extension, String Filter, String DefaultInitialDir, ref String Filename, ref String[] FileNames, Boolean MultiSelect = false)
        {
            Microsoft.Win32.OpenFileDialog DiagLoad = new Microsoft.Win32.OpenFileDialog();

            // Set filter for file extension and default directory
            DiagLoad.DefaultExt = Extension;
            DiagLoad.Filter = Filter;

            // Allow Multiselect ?
            DiagLoad.Multiselect = MultiSelect;

            if (!String.IsNullOrEmpty(StartFile))
            {
                string directoryName = "";
                try
                {
                    directoryName = Path.GetDirectoryName(StartFile).Trim('\\');
                }
                catch
                {
                    directoryName = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                }

                if (!Directory.Exists(directoryName))
                    // Use the default initial folder
                    DiagLoad.InitialDirectory = Path.GetDirectoryName(DefaultInitialDir);
                else
                {
                    // As in SaveFileDialog, "..\" paths are resolved against the current
                    // directory.
                    if (StartFile.IndexOf(@"..\") > -1)
                    {
                        var fn = Path.Combine(Directory.GetCurrentDirectory(), StartFile.Trim());
                        DiagLoad.InitialDirectory = Path.GetFullPath(fn);
                    }
                    else
                        DiagLoad.InitialDirectory = Path.GetDirectoryName(StartFile);
                }
                DiagLoad.FileName = Path.GetFileName(StartFile);
            }
            else
                // else use the default name (no extensions since already specified above)
                DiagLoad.FileName = DefaultName + Extension;
            var result = DiagLoad.ShowDialog();
            // Only one output is written. FileNames is set when MultiSelect is true and Filename
            // otherwise, and the other keeps its incoming value.
            if (result == true)
            {
                // Get full filename with extension AND full path.
                if (MultiSelect) 
                    FileNames = DiagLoad.FileNames;
                else
                    Filename = DiagLoad.FileName;
            }

            return result.Value;
        }
 
    }
    #endregion
}
