using Mibelix.Syleno.Grids;

namespace Mibelix.Syleno.DockControls
{
    public partial class MibelixToolbar
    {
        public delegate void PopupDel(string key, MibelixContextMenu.PopupClickEvent clickEvent);

        /// <summary>
        /// Die Seite baut das Menü mit einem MibelixContextMenu, dessen Klicks über clickEvent als
        /// PopupClick zurückkommen, und öffnet es mit SetContextMenu.
        /// </summary>
        public event PopupDel Popup;

        partial void OnPopup(string key)
        {
            if (Popup != null) Popup(key, new MibelixContextMenu.PopupClickEvent(Popup_Click));
        }
    }
}
