/*
 * Manages an ordinary Windows service by name through SystemControl. The inherited watchdog tick
 * calls HandleWathchdogTimer, which starts the service whenever its status is anything other than
 * Running. StopService stops it directly, or waits through SystemControl.WaitStopService when a
 * file name and a wait time are both set.
 */
namespace ServiceClass.CommonApp
{
	class CommonService : BaseServiceClass
    {
        /// <summary>
        /// Passed to WaitStopService unchanged; zero makes StopService use the direct stop instead.
        /// </summary>
        public int m_nWaitTimeInterval = 30000;

        public CommonService(string ServiceName, string ServiceDisplayName, string ServiceFileName, string ServiceSetupFormPath)
            : base( ServiceName,  ServiceDisplayName,  ServiceFileName,  ServiceSetupFormPath)
        { }
		
		~CommonService() 
		{ }


        protected override void ReleaseService()
        {

        }
        
		public void SetOption(bool bIsShow, int WaitInterval)
        {
            m_bShow = bIsShow;
            m_nWaitTimeInterval = WaitInterval;
        }

        public override bool DoWhenServiceManagerClosed()
        {
            return true;
        }
		
		public override bool DoWhenServiceManagerLoad()
        {
            return true;
        }

		public override System.ServiceProcess.ServiceControllerStatus GetServiceStatus()
		{
            return SystemControl.GetStatusWin32Service(m_strServiceName);
		}
		
        public override void HandleWathchdogTimer()
		{
            // Any status other than Running triggers a start request, including StartPending or
            // Paused, and this repeats on each tick until the service runs.
            if (this.GetServiceStatus() != System.ServiceProcess.ServiceControllerStatus.Running)
            {
                this.StartService();
            }
		}
		
		public override bool ReadXMLFile()
		{
            return true;
		}

		public override bool StartService()
		{
            return (SystemControl.StartWin32Service(m_strServiceName) == true);
		}
		
		public override bool StopService()
		{

            if (m_StrServiceFileName == "" || m_nWaitTimeInterval == 0)
            {
                return SystemControl.StopWin32Service(m_strServiceName);
            }

            return SystemControl.WaitStopService(m_strServiceName, m_StrServiceFileName, m_nWaitTimeInterval);
		}


        public override bool ExecuteSetupDialog()
        {
            SystemControl.ExecuteFile(m_strServiceSetupFormPath);
            // The result of ExecuteFile is not passed on; this always returns true.
            return true;
        }
	}
}
