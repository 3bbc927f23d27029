// Plain stand-in for the EBICS library Subsembly.EBICS, not the library itself: the transport,
// an HTTP POST of the request to the bank's URL (here the stand-in bank on 127.0.0.1).
using System;
using System.Net.Http;
using System.Net.Http.Headers;

namespace Subsembly.EBICS
{
    public class EbicsTransportWin32
    {
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };

        /// <summary>Posts the request and returns the answer's body; throws when the bank answers with an HTTP error.</summary>
        public byte[] Post(string url, byte[] daten)
        {
            using HttpRequestMessage anfrage = new HttpRequestMessage(HttpMethod.Post, url);
            anfrage.Content = new ByteArrayContent(daten);
            anfrage.Content.Headers.ContentType = new MediaTypeHeaderValue("text/xml");
            using HttpResponseMessage antwort = Client.Send(anfrage);
            antwort.EnsureSuccessStatusCode();
            using System.IO.MemoryStream ms = new System.IO.MemoryStream();
            antwort.Content.ReadAsStream().CopyTo(ms);
            return ms.ToArray();
        }
    }
}
