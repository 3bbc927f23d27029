/*
 * Declares a delegate whose three parameters are all passed by reference, so a handler can change
 * Art, iVal and Text and the caller sees them.
 */
namespace TorroTo {
    using System.Runtime.InteropServices;

    [TypeIdentifier("c5b7fae4-b763-40a6-acc3-770996a5b67d", "TorroTo.__MibelixHbci_CallbackEventHandler")]
    public delegate void __MibelixHbci_CallbackEventHandler(
                                                        [In(), Out()] ref int Art, 
                                                        [In(), Out()] ref int iVal, 
                                                        [In(), Out()] [MarshalAs(UnmanagedType.BStr)] ref string Text
                                                        );
}
