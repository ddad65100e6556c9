using System;
using System.IO;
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

        public virtual void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(Root, false);
            try { Directory.Delete(m_strDir, true); } catch { }
        }
    }
}
