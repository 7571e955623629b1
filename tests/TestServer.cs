/*
 * Serves HTTP on the loopback address for the upgrade tests. The constructor picks a free port,
 * starts the listener and starts a background thread that hands each request to the thread pool. A
 * GET is answered from a private TestFolder by its path, or with 404 when no such file exists. A
 * POST has its path and body added under a lock to a shared list and is answered "OK". Dispose
 * closes the listener, which ends the accept loop, and then deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Tests
{
    /// <summary>
    /// An HTTP listener on 127.0.0.1 for the tests: GET serves the files of a folder, POST is
    /// recorded and answered "OK".
    /// </summary>
    public sealed class TestServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly TestFolder folder = new TestFolder();
        private readonly List<KeyValuePair<string, string>> posts = new List<KeyValuePair<string, string>>();

        public string Folder { get { return folder.Path; } }
        public string Url { get; }

        public TestServer()
        {
            // Binding to port 0 lets the OS choose a free port; the probe is stopped at once so
            // HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port;
            // HttpListener prefixes must end with a slash; this one matches every path on the
            // port.
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string File(string name, string content) { return folder.File(name, content); }

        /// <summary>
        /// The posted requests so far, as path and body.
        /// </summary>
        public List<KeyValuePair<string, string>> Posts
        {
            // A copy is taken under the lock so callers can enumerate it while Answer threads are
            // still adding.
            get { lock (posts) return new List<KeyValuePair<string, string>>(posts); }
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // GetContext throws once Dispose closes the listener; returning then ends the
                // thread.
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            // Unescaping turns a request for /a%20b.txt into /a b.txt so it matches the file name
            // on disk.
            string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
            byte[] body = null;
            if (context.Request.HttpMethod == "POST")
            {
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    lock (posts) posts.Add(new KeyValuePair<string, string>(path, reader.ReadToEnd()));
                body = Encoding.UTF8.GetBytes("OK");
            }
            else
            {
                // The leading slash is trimmed because Path.Combine returns a rooted second part
                // alone and would drop Folder.
                string file = Path.Combine(Folder, path.TrimStart('/'));
                if (System.IO.File.Exists(file))
                    body = System.IO.File.ReadAllBytes(file);
                else
                    response.StatusCode = 404;
            }
            if (body != null)
            {
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
            }
            response.Close();
        }

        public void Dispose()
        {
            listener.Close();
            folder.Dispose();
        }
    }
}
