/*
 * A process-wide cancel hook: code assigns the static Cancel delegate, and CancelDialog invokes
 * it, doing nothing while none is set.
 */
namespace Mibelix.Syleno.Hbci
{
    //------------------------------------------------------------------------
    //
    // Klasse / Modul: PublicEvents
    //
    //------------------------------------------------------------------------
    public static class PublicEvents
    {
        public delegate void CancelDelegate();
        public static CancelDelegate Cancel;

        public static void RegisterDialog()
        {
        }

        public static void CancelDialog()
        {
            if (Cancel != null) Cancel();
        }
    }
}
