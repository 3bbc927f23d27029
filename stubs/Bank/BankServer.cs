// Plain stand-in bank for tests and runs, not a real bank: an HTTP server on 127.0.0.1 that takes
// base64 FinTS 3.0 PIN/TAN messages by POST on /fints and answers them in base64, as the FinTS
// HTTP transport does; /ebics is its EBICS side, /web its web site (Web.cs). Requests are handled
// one after the other.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace Bank
{
    public class BankServer
    {
        private HttpListener listener;
        private Bankrechner rechner;
        private Task schleife;

        /// <summary>The bank's communication address, e.g. http://127.0.0.1:3000/fints.</summary>
        public string Url { get; private set; }

        /// <summary>Starts the bank on 127.0.0.1:port with the data file, which it also writes back.</summary>
        public void Start(int port, string datei)
        {
            Url = "http://127.0.0.1:" + port + "/fints";
            rechner = new Bankrechner(datei, Url);
            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            schleife = Task.Run(Schleife);
        }

        public void Stop()
        {
            listener.Close();
            schleife.Wait();
        }

        private async Task Schleife()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                Beantworte(ctx);
            }
        }

        private void Beantworte(HttpListenerContext ctx)
        {
            try
            {
                if (ctx.Request.HttpMethod == "POST" && ctx.Request.Url.AbsolutePath.TrimEnd('/') == "/ebics")
                {
                    Ebics.Beantworte(ctx, rechner);
                    return;
                }
                if (ctx.Request.Url.AbsolutePath.StartsWith("/web"))
                {
                    Web.Beantworte(ctx, rechner);
                    return;
                }
                if (ctx.Request.HttpMethod != "POST" || ctx.Request.Url.AbsolutePath.TrimEnd('/') != "/fints")
                {
                    ctx.Response.StatusCode = 404;
                    return;
                }
                string text = new StreamReader(ctx.Request.InputStream, Encoding.ASCII).ReadToEnd();
                string antwort = rechner.Verarbeite(FinTS.Latin1.GetString(Convert.FromBase64String(text.Trim())));
                byte[] daten = Encoding.ASCII.GetBytes(Convert.ToBase64String(FinTS.Latin1.GetBytes(antwort)));
                ctx.Response.ContentType = "text/plain";
                ctx.Response.OutputStream.Write(daten, 0, daten.Length);
            }
            catch (FormatException)
            {
                ctx.Response.StatusCode = 400;
            }
            catch (Exception ex)
            {
                // A fault in one request must not stop the bank; it is logged and answered with 500.
                Console.Error.WriteLine("Bank: " + ex);
                ctx.Response.StatusCode = 500;
            }
            finally
            {
                ctx.Response.Close();
            }
        }
    }
}
