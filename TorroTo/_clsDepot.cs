/*
 * Declares the COM interface through which managed code drives a depot object. Its string and
 * integer properties are read and written across the COM boundary, with strings marshalled as
 * BSTR. The Set methods each take a request id by reference plus request-specific values, and
 * return an int. ResultWPD and ResultWPO take an id by value and return a bool. Every member is
 * implemented by the COM object, so no logic runs in managed code.
 */
namespace TorroTo {
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    using System;

    /// <summary>
    /// ComImport with this Guid binds the interface to the COM object by IID; calls go through
    /// vtable slots, so members must keep this order and count or each call reaches the wrong
    /// method.
    /// </summary>
    [ComImport()]
    [Guid("BBAA1BF1-EFF9-4CD7-9347-640A070A54AD")]
    [TypeIdentifier()]
    public interface _clsDepot {

        /// <summary>
        /// The property's DispId is repeated on each accessor, and both must match the id the COM
        /// object expects from late-bound IDispatch callers.
        /// </summary>
        [DispId(1073938433)]
        string AuftragsID {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1073938433)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1073938433)]
            [param: In()]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(1073938434)]
        string Ordernummer {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1073938434)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1073938434)]
            [param: In()]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(1073938435)]
        int Status {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1073938435)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1073938435)]
            [param: In()]
            set;
        }

        /// <summary>
        /// Has no setter, and the value comes back as a COM interface pointer typed from the
        /// MibelixHbParser9 namespace.
        /// </summary>
        [DispId(1745027073)]
        MibelixHbParser9.clsAuftragsDaten Daten {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1745027073)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// Takes the id by value; the two Result methods are the only members here that report a
        /// bool rather than an int.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610809348)]
        bool ResultWPD([In()] int id);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610809349)]
        bool ResultWPO([In()] int id);

        /// <summary>
        /// RequestId and the strings pass in and out, so the COM object may overwrite the caller's
        /// variables; UnterKonto may be omitted, and an empty string is passed instead.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610809351)]
        int SetWPD(
                    [In(), Out()] ref int RequestId, 
                    [In(), Out()] [MarshalAs(UnmanagedType.BStr)] ref string KontoNummer, 
                    [In(), Out()] [MarshalAs(UnmanagedType.BStr)] ref string BLZ, 
                    [In(), Out(), Optional(), DefaultParameterValue("")] [MarshalAs(UnmanagedType.BStr)] ref string UnterKonto
                    );

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610809352)]
        int SetWPO(
                    [In(), Out()] ref int RequestId, 
                    [In(), Out()] [MarshalAs(UnmanagedType.BStr)] ref string MT502
                    );

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610809353)]
        int SetWPK(
                    [In(), Out()] ref int RequestId, 
                    [In(), Out()] [MarshalAs(UnmanagedType.BStr)] ref string WKN
                    );

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610809354)]
        int SetWPR(
                    [In(), Out()] ref int RequestId, 
                    [In(), Out()] [MarshalAs(UnmanagedType.BStr)] ref string SuchText
                    );

        /// <summary>
        /// Takes only the request id, as SetOAN and SetWSO do.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610809355)]
        int SetWPS(
                    [In(), Out()] ref int RequestId
                    );

        /// <summary>
        /// Unlike the other Set methods, Art is input only and passed by value, so the COM object
        /// cannot hand a changed value back through it.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610809356)]
        int SetWSD(
                    [In(), Out()] ref int RequestId, 
                    [In()] int Art, 
                    [In(), Out()] [MarshalAs(UnmanagedType.BStr)] ref string WKN
                    );

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610809357)]
        int SetOAN(
                    [In(), Out()] ref int RequestId
                    );

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610809358)]
        int SetWSO(
                    [In(), Out()] ref int RequestId
                    );

        /// <summary>
        /// Like AuftragsID and Ordernummer, read and written as a BSTR string.
        /// </summary>
        [DispId(1073938448)]
        string MT535 {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1073938448)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1073938448)]
            [param: In()]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(1073938449)]
        string MT571 {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1073938449)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1073938449)]
            [param: In()]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
    }
}
