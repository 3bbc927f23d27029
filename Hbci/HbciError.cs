using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;


namespace Mibelix.Syleno.Hbci
{
    /// <summary>
    /// Speichert die Fehler des Auftrags.
    /// </summary>
    public class HbciError
    {
        public class Error
        {
            public int Code { get; set; }

            public string Message { get; set; }

            public MibelixZugang Zugang { get; set; }
        }

        /// <summary>
        /// Errors stay in the order they were added; the last entry is the one GetLastError
        /// returns.
        /// </summary>
        private List<Error> _errors = new List<Error>();

        public MibelixZugang Zugang { get; set; } = null;

        public HbciError()
        {
        }

        /// <summary>
        /// daten eines einzelne Fehlers hinzufügen
        /// </summary>
        public void AddError(string errorMessage, int errorCode)
        {
            _errors.Add(new Error() { Message = errorMessage, Code = errorCode });
        }

        /// <summary>
        /// anzahl der bisher aufgetretenen Fehler
        /// </summary>
        public int Count
        {
            get { return _errors.Count; }
        }

        /// <summary>
        ///genaue Fehlerliste mit Code und Meldung
        /// </summary>
        public List<Error> Items
        {
            get { return _errors; }
        }

        /// <summary>
        /// wurde code bereits eingetragen ?
        /// </summary>
        public bool Contains(int code)
        {
            foreach (Error error in _errors)
            {
                if (error.Code == code)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// wurde code bereits eingetragen ?
        /// </summary>
        public bool Contains(string errorMessage, int errorCode)
        {
            foreach (Error error in _errors)
            {
                if (error.Code == errorCode && error.Message == errorMessage)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// wegen des Elements PIN, zwischen Benutzerkennung und Kundenid unterscheiden
        /// </summary>
        public HbElementTyp ErrorElement { get; set; }

        /// <summary>
        /// holt den zuletzt eingetragenen Fehler
        /// </summary>
        public Error GetLastError()
        {
            if (_errors.Count > 0)
            {
                return _errors[_errors.Count - 1];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Nach Bearbeitung der HBCI-Antwort: zeige Fehler
        /// </summary>
        public void Show(string title)
        {
            string institute = "";
            // The institute line is shown only when a bank name is set.
            if (this.Zugang != null && this.Zugang.BankName != null && this.Zugang.BankName.Length > 0)
            {
                institute = "Institut: " + this.Zugang.BankName + Environment.NewLine + Environment.NewLine;
            }
            MessageBox.Show(institute + title + Environment.NewLine + Environment.NewLine + this.Message, "MIBELIX-SyleNo HBCI/FinTS-Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Nach Bearbeitung der HBCI-Antwort: zeige Fehler
        /// </summary>
        public void ShowDlgCancel()
        {
            MessageBox.Show("Der Dialog wurde abgebrochen." + Environment.NewLine + "Rückmeldungen des Instituts:" +
                Environment.NewLine + Environment.NewLine + this.Message, "MIBELIX-SyleNo HBCI/FinTS-Fehler");
        }

        /// <summary>
        /// One line per error as "text (code)"; with no errors this is empty, and the dialog shows
        /// only its title text.
        /// </summary>
        private string Message
        {
            get
            {
                StringBuilder sb = new StringBuilder();

                foreach (Error item in _errors)
                {
                    if (sb.Length > 0)
                    {
                        sb.AppendLine();
                    }
                    sb.Append(item.Message + " (" + item.Code.ToString() + ")");
                }

                return sb.ToString();
            }
        }

    }
}
