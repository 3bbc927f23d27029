/*
 * Node of a checkable tree of categories or recipients that WPF can bind to. Name, SubText,
 * Einnahme and the colour are read from dKat, so dKat must be set before these are read. Setting
 * isChecked or isExpandeded raises PropertyChanged and can pass the node to the form's chkClick.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Runtime;
using Mibelix.Syleno.Controls;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Auswertung
{
    public class clsCheckView : INotifyPropertyChanged
    {
        public bool Empfaenger { set; get; }
        private List<clsCheckView> mChildren = new List<clsCheckView>();
        private bool _isChecked = false;
        private bool _isExpanded = false;

        public bool isChecked
        {
            get { return _isChecked; }
            set { _isChecked = value; OnChanged("isChecked"); }
        }
        public bool isExpandeded
        {
            get { return _isExpanded; }
            set { _isExpanded = value; OnChanged("isExpandeded"); }
        }

        public KategorieDaten dKat { get; set; }

        public List<clsCheckView> Children { get { return mChildren; } }
        public string Name { get { return dKat.Name; } }
        public int OutlineLevel { set; get; }
        /// <summary>
        /// Recipients show no subtext.
        /// </summary>
        public string SubText { get { if (Empfaenger) return ""; return dKat.SubText; } }
        public bool Einnahme { get { return dKat.Einnahme; } }
        /// <summary>
        /// Recipients and category IDs below -1, such as -2, use the default foreground; any other
        /// category is green for income and red otherwise.
        /// </summary>
        public Brush GetColor { get { if (Empfaenger || dKat.ID < -1) return MibelixControlSettings.Foreground; if (Einnahme) return Brushes.Green; else return Brushes.Red; } }

        #region Notify
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnChanged(string prop)
        {
            // While gbLoad is false, neither the notification nor chkClick runs.
            if (!Global.gbLoad) return;
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(prop));

            // This runs for expanding as well as checking whenever chkUnterkat is ticked.
            if (Global.gfrmAusw.a.chkUnterkat.IsChecked.Value)
            {
                Global.gfrmAusw.a.chkClick(this);
            }
        }
        #endregion
    }
}
