/*
 * Serves the files under a root folder over HTTP on a loopback port from TestEnv.FreePort. The
 * constructor starts the listener and a background thread that accepts requests one at a time,
 * maps each URL path onto the root and hands the reply to the thread pool, which sends the file or
 * a 404. Dispose closes the listener, so the blocked GetContext throws and the outer catch ends
 * the thread.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace ServiceClass.Tests
{
    /// <summary>
    /// Serves the files under a folder on 127.0.0.1, as python3 -m http.server does.
    /// </summary>
    public class FileServer : IDisposable
    {
        readonly HttpListener m_listener = new HttpListener();
        readonly string m_strRoot;
        /// <summary>
        /// Picked before the listener starts; public so tests can build URLs and registry values
        /// from it.
        /// </summary>
        public readonly int m_nPort = TestEnv.FreePort();

        public FileServer(string strRoot)
        {
            m_strRoot = strRoot;
            m_listener.Prefixes.Add("http://127.0.0.1:" + m_nPort + "/");
            m_listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            try
            {
                while (true)
                {
                    HttpListenerContext context = m_listener.GetContext();
                    // Empty segments are dropped, so "/Sample//PatchFileInfo.xml" maps to root
                    // plus "Sample/PatchFileInfo.xml".
                    string strPath = Path.Combine(m_strRoot, string.Join("/", context.Request.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)));
                    // Each reply runs on a pool thread, so a long download never holds up
                    // accepting the next request.
                    ThreadPool.QueueUserWorkItem(_ =>
                    {
                        try
                        {
                            if (File.Exists(strPath))
                            {
                                byte[] data = File.ReadAllBytes(strPath);
                                // The length is set before writing so the body is sent with a
                                // known size.
                                context.Response.ContentLength64 = data.Length;
                                context.Response.OutputStream.Write(data, 0, data.Length);
                            }
                            else
                                context.Response.StatusCode = 404;
                            // Closing sends the response; a missing file gets 404 with an empty
                            // body.
                            context.Response.Close();
                        }
                        catch { }
                    });
                }
            }
            catch { }
        }

        public void Dispose()
        {
            m_listener.Close();
        }
    }
}
