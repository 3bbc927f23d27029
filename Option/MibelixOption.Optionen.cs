namespace Mibelix.Syleno.Option
{
    public static partial class MibelixOption
    {
        /// <summary>
        /// Zeigt die Optionen mit der genannten Seite (z.B. "Datensicherung"); true, wenn der
        /// Benutzer gespeichert hat.
        /// </summary>
        public static bool ShowOptions(string page)
        {
            frmOptionen frm = new frmOptionen(page);
            if (Owner != null && Owner.IsVisible) frm.Owner = Owner;
            return frm.ShowDialog() == true;
        }
    }
}
