using System;

namespace Mibelix.Syleno.Hbci.Network
{
    /// <summary>
    ///  Holds the information used for sending and receiving operations.
    /// </summary>
    public class SocketEventArgs : EventArgs
    {
        /// <summary>
        /// Only the first Length bytes of Buffer are valid.
        /// </summary>
        public byte[] Buffer;

        public int Length;
    }
}
