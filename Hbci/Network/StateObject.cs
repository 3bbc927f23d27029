/*
 * Carries an HttpWebRequest together with a byte array of post data.
 */
namespace Mibelix.Syleno.Hbci.Network
{
    using System.Net;
    using System.Net.Sockets;

    public class StateObject
    {
        public HttpWebRequest HttpWebRequest { get; set; }

        public byte[] PostData { get; set; }
    }
}
