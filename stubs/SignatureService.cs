// Stand-in for the signature web service: serves, on localhost, GET API/GetUnterschriftAsBase64ByMitarbeiternr?MaNr=N
// with "Authorization: Bearer KEY", answering the JSON string of the base64 of N.png in its folder.
// Run as: stubs.exe PORT FOLDER KEY
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace SignatureService
{
    public class Server
    {
        readonly HttpListener listener = new HttpListener();
        readonly string folder, key;

        public Server(int port, string folder, string key)
        {
            this.folder = folder;
            this.key = key;
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (HttpListenerException) { return; }
                var request = context.Request;
                string file = Path.Combine(folder, Path.GetFileName(request.QueryString["MaNr"] ?? "") + ".png");
                var response = context.Response;
                if (request.Headers["Authorization"] != "Bearer " + key)
                    response.StatusCode = 401;
                else if (!request.Url.AbsolutePath.EndsWith("/API/GetUnterschriftAsBase64ByMitarbeiternr") || !File.Exists(file))
                    response.StatusCode = 404;
                else
                {
                    byte[] body = Encoding.UTF8.GetBytes("\"" + Convert.ToBase64String(File.ReadAllBytes(file)) + "\"");
                    response.ContentType = "application/json";
                    response.OutputStream.Write(body, 0, body.Length);
                }
                response.Close();
            }
        }

        public void Stop() => listener.Close();

        static void Main(string[] args)
        {
            new Server(int.Parse(args[0]), args[1], args[2]);
            Console.WriteLine("Signature service on http://localhost:" + args[0] + "/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
