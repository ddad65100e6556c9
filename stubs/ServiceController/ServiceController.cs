// Stand-in for Windows' service control manager (System.ServiceProcess.ServiceController), which
// throws NotImplementedException under Mono on Linux. Not the real thing: each installed service is
// one file, named after the service, in the folder named by the environment variable SERVICES_DIR,
// holding the name of its status (Stopped, Running). Start and Stop rewrite that file; a service
// with no file throws InvalidOperationException, as Windows does for an unknown service.
using System.IO;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7,
    }

    public class ServiceController : IDisposable
    {
        private string m_strServiceName;

        public ServiceController(string name)
        {
            m_strServiceName = name;
        }

        public string ServiceName
        { get { return m_strServiceName; } }

        public ServiceControllerStatus Status
        {
            get { return (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), File.ReadAllText(GetStateFile()).Trim()); }
        }

        public void Start()
        {
            File.WriteAllText(GetStateFile(), ServiceControllerStatus.Running.ToString());
        }

        public void Stop()
        {
            File.WriteAllText(GetStateFile(), ServiceControllerStatus.Stopped.ToString());
        }

        public void Refresh()
        { }

        public void Close()
        { }

        public void Dispose()
        { }

        /// <summary>
        /// Every installed service, in the order of their names.
        /// </summary>
        public static ServiceController[] GetServices()
        {
            string strDir = Environment.GetEnvironmentVariable("SERVICES_DIR");
            if (string.IsNullOrEmpty(strDir) || !Directory.Exists(strDir))
                return new ServiceController[0];

            string[] files = Directory.GetFiles(strDir);
            Array.Sort(files, StringComparer.Ordinal);
            ServiceController[] services = new ServiceController[files.Length];
            for (int i = 0; i < files.Length; i++)
                services[i] = new ServiceController(Path.GetFileName(files[i]));
            return services;
        }

        private string GetStateFile()
        {
            string strDir = Environment.GetEnvironmentVariable("SERVICES_DIR");
            string strFile = string.IsNullOrEmpty(strDir) ? null : Path.Combine(strDir, m_strServiceName);
            if (strFile == null || !File.Exists(strFile))
                throw new InvalidOperationException("Service " + m_strServiceName + " was not found on computer '.'.");
            return strFile;
        }
    }
}
