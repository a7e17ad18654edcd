/*
 * A test HTTP server: the constructor claims a free loopback port and starts a background accept
 * loop, which hands each request to the thread pool. There, Answer blocks on Gate and then returns
 * the folder file named by the URL's last path segment. Dispose closes the listener, which ends
 * the loop, and deletes the folder.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace NGCheckForUpdates.Tests
{
    /// <summary>
    /// Serves the files of a folder over HTTP on loopback, in place of the update web service. A
    /// missing file answers 404. While Gate is reset, requests wait.
    /// </summary>
    public sealed class UpdateServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        public string Folder { get; } = Directory.CreateTempSubdirectory().FullName;
        public string Address { get; }
        public ManualResetEventSlim Gate { get; } = new ManualResetEventSlim(true);

        public UpdateServer()
        {
            // Port 0 asks the OS for a free port, which is read back and released so the
            // HttpListener can bind it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Address = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            listener.Prefixes.Add(Address);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // GetContext throws once Dispose closes the listener, and returning then ends
                    // this thread.
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                // Answering on the pool keeps accepting requests while earlier ones wait on Gate.
                ThreadPool.QueueUserWorkItem(state => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            Gate.Wait();
            // GetFileName keeps only the last segment, so "/a/b/update.xml" maps to
            // Folder/update.xml.
            string file = Path.Combine(Folder, Path.GetFileName(context.Request.Url.LocalPath));
            if (File.Exists(file))
            {
                byte[] content = File.ReadAllBytes(file);
                context.Response.ContentLength64 = content.Length;
                context.Response.OutputStream.Write(content, 0, content.Length);
            }
            else
            {
                context.Response.StatusCode = 404;
            }
            context.Response.Close();
        }

        public void Dispose()
        {
            listener.Close();
            // The recursive delete also removes files the tests wrote.
            Directory.Delete(Folder, true);
        }
    }
}
