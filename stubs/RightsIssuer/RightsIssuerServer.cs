// Stand-in for the rights issuer and its licence server, outside servers that can't be had here.
// GET <prefix>rights?content=<id> answers 302 to <prefix>purchase?license_url=<escaped licence URL>;
// <prefix>license always answers 403: this stand-in refuses every licence and never issues rights.
// Anything else gets 404.
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace GarteRia.Stubs.RightsIssuer
{
    public static class RightsIssuerServer
    {
        public static void Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: RightsIssuer <prefix>, such as http://127.0.0.1:8800/");
                Environment.Exit(1);
            }
            Start(args[0]);
            Console.WriteLine("rights issuer stand-in listening on " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Starts listening on prefix and answers requests in the background until the listener is closed.
        /// </summary>
        public static HttpListener Start(string prefix)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            var basePath = new Uri(prefix).AbsolutePath;
            Task.Run(() =>
            {
                while (true)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException) { return; }
                    Answer(basePath, context);
                }
            });
            return listener;
        }

        private static void Answer(string basePath, HttpListenerContext context)
        {
            var request = context.Request;
            var root = request.Url.GetLeftPart(UriPartial.Authority) + basePath;
            var content = request.QueryString["content"];
            if (request.HttpMethod == "GET" && request.Url.AbsolutePath == basePath + "rights" && content != null)
            {
                var licenseUrl = root + "license?content=" + Uri.EscapeDataString(content);
                context.Response.StatusCode = 302;
                context.Response.RedirectLocation = root + "purchase?license_url=" + Uri.EscapeDataString(licenseUrl);
            }
            else
            {
                context.Response.StatusCode = request.Url.AbsolutePath == basePath + "license" ? 403 : 404;
            }
            context.Response.Close();
        }
    }
}
