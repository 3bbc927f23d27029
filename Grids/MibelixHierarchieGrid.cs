/*
 * Shows the categories as a WPF tree for picking one and reports the chosen category's row and ID
 * to listeners. Fill builds a node for each category that passes a filter, then hangs each node
 * under its parent's node or puts it at the root. The tree binds to the root collection through a
 * template that reads Name and Children. A container style binds IsSelected and IsExpanded both
 * ways, so code and UI share the node state. SelectKategorie sets those flags by walking the tree,
 * and a mouse-up on an item or the Enter key raises GridClicked from the tree's current selection.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Grids
{
    /// <summary>
    /// Ein Knoten des Kategorienbaums.
    /// </summary>
    public class clsTreeView : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Backing fields for the two-way bound flags; the setters below notify, so changes made
        /// from code show up in the tree.
        /// </summary>
        private bool mIsSelected;
        private bool mIsExpanded;

        public clsTreeView(KategorieDaten kat, int row)
        {
            dKat = kat;
            Row = row;
        }

        public KategorieDaten dKat { get; private set; }
        /// <summary>Position in der Liste der Kategorien.</summary>
        public int Row { get; private set; }
        /// <summary>
        /// Read from dKat on every call without a change notification, so a renamed category only
        /// shows its new name after the tree is rebuilt.
        /// </summary>
        public string Name { get { return dKat.Name; } }
        public ObservableCollection<clsTreeView> Children { get; } = new ObservableCollection<clsTreeView>();

        public bool IsSelected
        {
            get { return mIsSelected; }
            // Notifies even when the value does not change.
            set { mIsSelected = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSelected")); }
        }

        public bool IsExpanded
        {
            get { return mIsExpanded; }
            set { mIsExpanded = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsExpanded")); }
        }
    }

    /// <summary>
    /// Die Kategorien als Baum (Ober- und Unterkategorien) zum Auswählen: ein Klick auf eine
    /// Kategorie (oder Eingabe) meldet ihre ID mit GridClicked.
    /// </summary>
    public class MibelixHierarchieGrid : UserControl
    {
        public delegate void GridClickEventHandler(int Row, int ID);
        public event GridClickEventHandler GridClicked;

        private readonly TreeView tv = new TreeView();
        private readonly ObservableCollection<clsTreeView> mRoot = new ObservableCollection<clsTreeView>();
        private MibelixGridBase.eKategorieModus mModus;

        public MibelixHierarchieGrid()
        {
            HierarchicalDataTemplate t = new HierarchicalDataTemplate(typeof(clsTreeView));
            // Binding ItemsSource to Children makes the template recurse, so nodes nest to any
            // depth.
            t.ItemsSource = new Binding("Children");
            FrameworkElementFactory txt = new FrameworkElementFactory(typeof(TextBlock));
            txt.SetBinding(TextBlock.TextProperty, new Binding("Name"));
            t.VisualTree = txt;
            tv.ItemTemplate = t;

            Style s = new Style(typeof(TreeViewItem));
            // TwoWay lets a click write back into the node, and lets Select's assignment mark the
            // item in the tree.
            s.Setters.Add(new Setter(TreeViewItem.IsSelectedProperty, new Binding("IsSelected") { Mode = BindingMode.TwoWay }));
            s.Setters.Add(new Setter(TreeViewItem.IsExpandedProperty, new Binding("IsExpanded") { Mode = BindingMode.TwoWay }));
            tv.ItemContainerStyle = s;
            tv.ItemsSource = mRoot;
            tv.MouseLeftButtonUp += Tree_MouseLeftButtonUp;
            tv.KeyDown += Tree_KeyDown;

            Content = new Border
            {
                Child = tv,
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
                Background = Brushes.White,
                MaxHeight = 300
            };
        }

        public MibelixGridBase.eKategorieModus Modus
        {
            get { return mModus; }
        }

        /// <summary>
        /// Baut den Baum aus kats auf; mit bAufgeklappt sind alle Oberkategorien offen, mit
        /// bNurAktive fehlen die nicht aktiven Kategorien.
        /// </summary>
        public void Init(MibelixKategorien kats, MibelixGridBase.eKategorieModus modus, bool bAufgeklappt, bool bNurAktive)
        {
            // Entries with ID <= 0 are always kept; with bNurAktive false every category passes.
            Fill(kats, modus, bAufgeklappt, k => !bNurAktive || k.Aktiv || k.ID <= 0);
        }

        /// <summary>
        /// Wie Init, aber nur die Kategorien für Einnahmen (bEinnahme) bzw. Ausgaben, dazu die
        /// festen Einträge.
        /// </summary>
        public void InitEinAus(MibelixKategorien kats, MibelixGridBase.eKategorieModus modus, bool bAufgeklappt, bool bEinnahme)
        {
            // For example, with bEinnahme true, income categories and all entries with ID <= 0 are
            // kept.
            Fill(kats, modus, bAufgeklappt, k => k.ID <= 0 || k.Einnahme == bEinnahme);
        }

        private void Fill(MibelixKategorien kats, MibelixGridBase.eKategorieModus modus, bool bAufgeklappt, System.Predicate<KategorieDaten> filter)
        {
            mModus = modus;
            // Cleared before the null check, so a null kats leaves an empty tree.
            mRoot.Clear();
            if (kats == null) return;
            Dictionary<int, clsTreeView> knoten = new Dictionary<int, clsTreeView>();
            int row = 0;
            foreach (KategorieDaten k in kats.Items)
            {
                if (!filter(k)) continue;
                // First pass. For a duplicate ID, only the first category gets a node. row counts
                // only kept nodes: if items 0 and 2 pass and item 1 does not, they get rows 0 and
                // 1.
                if (!knoten.ContainsKey(k.ID)) knoten[k.ID] = new clsTreeView(k, row++);
            }
            // Second pass runs after all nodes exist, so a parent listed after its child is still
            // found.
            foreach (KategorieDaten k in kats.Items)
            {
                if (!knoten.ContainsKey(k.ID)) continue;
                clsTreeView c = knoten[k.ID];
                clsTreeView parent;
                // A node goes to the root if its ParentID is not positive, points to itself, or
                // names a parent that the filter dropped.
                if (k.ParentID > 0 && k.ParentID != k.ID && knoten.TryGetValue(k.ParentID, out parent))
                    parent.Children.Add(c);
                else if (!mRoot.Contains(c))
                    mRoot.Add(c);
                // Set on every kept node, leaves included.
                c.IsExpanded = bAufgeklappt;
            }
        }

        /// <summary>
        /// Markiert die Kategorie ID und klappt ihre Oberkategorie auf.
        /// </summary>
        public void SelectKategorie(int ID)
        {
            // Stops at the first match. If no node has the ID, nothing changes.
            foreach (clsTreeView c in mRoot)
            {
                if (Select(c, ID)) return;
            }
        }

        private bool Select(clsTreeView c, int ID)
        {
            if (c.dKat.ID == ID)
            {
                c.IsSelected = true;
                return true;
            }
            foreach (clsTreeView child in c.Children)
            {
                if (Select(child, ID))
                {
                    // Expands each ancestor on the way back out of the recursion, so the selected
                    // node is visible.
                    c.IsExpanded = true;
                    return true;
                }
            }
            return false;
        }

        private void Tree_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            DependencyObject dep = e.OriginalSource as DependencyObject;
            while (dep != null && !(dep is TreeViewItem)) dep = VisualTreeHelper.GetParent(dep);
            if (dep == null) return;
            Melde();
        }

        private void Tree_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter) return;
            Melde();
            // Marked handled so the Enter key goes no further.
            e.Handled = true;
        }

        private void Melde()
        {
            clsTreeView c = tv.SelectedItem as clsTreeView;
            if (c == null) return;
            // Reports the node's Row from Fill, not its position in the tree.
            GridClicked?.Invoke(c.Row, c.dKat.ID);
        }
    }
}
