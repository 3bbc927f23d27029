/*
 * Keeps one static progress event that any code can raise through CallProgressEvent, so listeners
 * get a percentage without the sender knowing them.
 */
using Mibelix.Syleno.Exe;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Procs;
using System.Windows;
using System.Windows.Forms;
using Mibelix.Syleno.Db;

namespace Mibelix.Syleno.Send
{
    static class clsEvents
    {
        public delegate void ProgressEventDel(int prozent);

        /// <summary>
        /// Reports progress in percent. Raising it without subscribers does nothing.
        /// </summary>
        public static event ProgressEventDel ProgressEvent;
        /// <summary>
        /// The value is passed on as given, without clamping or checking.
        /// </summary>
        public static void CallProgressEvent(int prozent)
        {
            if (ProgressEvent != null)
            {
                // Handlers run synchronously on the caller's thread, in subscription order.
                ProgressEvent(prozent);
            }
        }
    }
}
