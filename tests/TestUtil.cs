using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ServiceClass.Tests
{
    /// <summary>
    /// Registry values and folders for one test, removed again when it ends.
    /// </summary>
    public class TestEnv : IDisposable
    {
        public const string Root = @"SOFTWARE\Quavilor\Velnelor\TSM-2100";
        public readonly string m_strDir = Path.Combine(Path.GetTempPath(), "svcmgr-test-" + Guid.NewGuid().ToString("N"));

        static TestEnv()
        {
            // Mono keeps HKLM in this folder instead of /etc/mono/registry, so the tests leave the
            // machine's own values alone.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "svcmgr-test-registry"));
        }

        public TestEnv()
        {
            Directory.CreateDirectory(m_strDir);
            Registry.LocalMachine.DeleteSubKeyTree(Root, false);
        }

        public void SetReg(string strKey, string strName, object value)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Root + "\\" + strKey))
                key.SetValue(strName, value);
        }

        public string Dir(string strName)
        {
            string strPath = Path.Combine(m_strDir, strName);
            Directory.CreateDirectory(strPath);
            return strPath;
        }

        /// <summary>
        /// Checks every 100 ms until check holds or the time is up; gives the last check.
        /// </summary>
        public static bool WaitFor(Func<bool> check, int nMilliseconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!check() && watch.ElapsedMilliseconds < nMilliseconds)
                Thread.Sleep(100);
            return check();
        }

        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int nPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return nPort;
        }

        public virtual void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(Root, false);
            try { Directory.Delete(m_strDir, true); } catch { }
        }
    }
}
