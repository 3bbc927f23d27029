using System.Collections.ObjectModel;

namespace Mibelix.Syleno.Reminder
{
    /// <summary>
    /// A reminder as the reminder wizard builds it; the preview page lists Vorschau.
    /// </summary>
    public class clsReminder
    {
        /// <summary>
        /// The lines of the preview, one per reminder to be shown; an observable list, so the
        /// preview page follows when the wizard fills it after binding.
        /// </summary>
        public ObservableCollection<string> Vorschau { get; } = new ObservableCollection<string>();
    }
}
