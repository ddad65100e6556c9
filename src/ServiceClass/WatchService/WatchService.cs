/*
 * Starts, stops and reports the Windows service named in m_strWatchService; its watchdog, setup
 * and load hooks do nothing.
 */
using System.ServiceProcess;
using CommonLib;

namespace ServiceClass.WatchService
{
    public class WatchService : BaseServiceClass
    {
        /// <summary>
        /// Status, start and stop all use this name, not the SystemControl.WATCH_SERVICE value
        /// given to the base class.
        /// </summary>
        public readonly string m_strWatchService = "CALDAVIO Watch Services Manager";
        public STATUS m_Status = STATUS.DONE;

        public WatchService()
            : base(SystemControl.WATCH_SERVICE, SystemControl.WATCH_SERVICE, "", "")
        {
        }

        ~WatchService()
        {
        }

        protected override void ReleaseService()
        {
        }

        public override bool DoWhenServiceManagerClosed()
        {
            return true;
        }

        public override bool DoWhenServiceManagerLoad()
        {
            return true;
        }

        public override ServiceControllerStatus GetServiceStatus()
        {
            return SystemControl.GetStatusWin32Service(m_strWatchService);
        }
        
        public override void HandleWathchdogTimer()
        {
        }

        public override bool ReadXMLFile()
        {            
            return true;
        }

        public override bool StartService()
        {
            // Only a service that is not already Running is started; the method returns true
            // either way.
            if (SystemControl.GetStatusWin32Service(m_strWatchService) != ServiceControllerStatus.Running)
            {
                SystemControl.StartWin32Service(m_strWatchService);
            }

            return true;
        }

        public override bool StopService()
        {
            // The wait's result is ignored; WatchServices.exe is the process passed along with the
            // service name.
            SystemControl.WaitStopService(m_strWatchService, "WatchServices.exe");
            return true;
        }

        public override bool ExecuteSetupDialog()
        {
            return true;
        }       

    }
}
