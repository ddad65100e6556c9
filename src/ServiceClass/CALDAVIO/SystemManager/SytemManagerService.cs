/*
 * Controls the System Manager Windows service (tsm_mgmt_srv, process mgmt.exe) together with the
 * PostgreSQL and ActiveMQ services it is started alongside. StartService and the watchdog first
 * start whichever of those two is not running, then start the manager; StartService also kills a
 * leftover mgmt.exe first. m_status records whether a start or stop was last requested.
 * GetServiceStatus uses it to decide whether a Running service must also answer an HTTP status
 * request on localhost before it counts as Running. The PostgreSQL service name is found at
 * construction by scanning the installed services.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceProcess;
using System.Threading;
using CommonLib;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace ServiceClass.CALDAVIO.SystemManager
{
    public class SytemManagerService : BaseServiceClass
    {
        public static readonly string m_strSystemManager = "tsm_mgmt_srv";
        static string m_strSystemManagerexe = "mgmt.exe";
        /// <summary>
        /// Set by every constructor call from the installed service list; it is static, so all
        /// instances share it.
        /// </summary>
        static string m_strPostgresql = "";
        static string m_strMQ = "ActiveMQ";        
        /// <summary>
        /// Stays DONE until StartService or StopService runs; GetServiceStatus probes HTTP only in
        /// START or DONE.
        /// </summary>
        private STATUS m_status = STATUS.DONE;

        public SytemManagerService()
            : base(SytemManagerService.m_strSystemManager, SystemControl.SYSTEM_MANAGER, SytemManagerService.m_strSystemManagerexe, "")
        {
            m_strPostgresql = GetLastestPostgresqlName();
        }

        ~SytemManagerService()
        {            
        }

        protected override void ReleaseService()
        {
        }

        #region Global Function

        static public bool IsInstalled()
        {
            if (SystemControl.isValidName(SytemManagerService.m_strSystemManager) == true)
            {
                return true;
            }
            return false;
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
            // Every status query takes at least 500 ms, plus up to 10 s when the HTTP probe runs.
            System.Threading.Thread.Sleep(500);
            ServiceControllerStatus srcStatus = SystemControl.GetStatusWin32Service(m_strSystemManager);
            if (srcStatus == ServiceControllerStatus.Running)
            {
                // After StopService the raw Windows status is returned; otherwise a Running
                // service that fails the HTTP probe is reported as StartPending.
                if (m_status == STATUS.START || m_status == STATUS.DONE)
                {
                    bool bRes = GetStatus();
                    if (bRes == true)
                    {
                        return ServiceControllerStatus.Running;
                    }
                    else
                    {
                        return ServiceControllerStatus.StartPending;
                    }
                }
            }
            return srcStatus;
        }

        public override void HandleWathchdogTimer()
        {
            if (SystemControl.GetStatusWin32Service(SytemManagerService.m_strPostgresql) != ServiceControllerStatus.Running)
            {
                SystemControl.StartWin32Service(SytemManagerService.m_strPostgresql);
            }

            if (SystemControl.GetStatusWin32Service(SytemManagerService.m_strMQ) != ServiceControllerStatus.Running)
            {
                SystemControl.StartWin32Service(SytemManagerService.m_strMQ);
            }

            ServiceControllerStatus status = SystemControl.GetStatusWin32Service(SytemManagerService.m_strSystemManager);
            // StartPending counts as alive, so a service that is still starting is not started
            // again; the 2 s pause comes before the start call.
            if (status != ServiceControllerStatus.Running && status != ServiceControllerStatus.StartPending)
            {
                Thread.Sleep(2000);
                SystemControl.StartWin32Service(SytemManagerService.m_strSystemManager);
            }
        }

        public override bool ReadXMLFile()
        {
            return true;
        }

        public override bool StartService()
        {
            m_status = STATUS.START;
            if (SystemControl.GetStatusWin32Service(SytemManagerService.m_strPostgresql) != ServiceControllerStatus.Running)
            {
                SystemControl.StartWin32Service(SytemManagerService.m_strPostgresql);
            }

            if (SystemControl.GetStatusWin32Service(SytemManagerService.m_strMQ) != ServiceControllerStatus.Running)
            {
                SystemControl.StartWin32Service(SytemManagerService.m_strMQ);
            }            

            // Any state but Running, including StartPending, kills mgmt.exe and restarts the
            // service after 2 s; the method returns true whatever the start calls do.
            if (SystemControl.GetStatusWin32Service(SytemManagerService.m_strSystemManager) != ServiceControllerStatus.Running)
            {
                SystemControl.KillWin32Process(SytemManagerService.m_strSystemManagerexe);
                Thread.Sleep(2000);
                SystemControl.StartWin32Service(SytemManagerService.m_strSystemManager);
            }
            return true;
        }

        public override bool StopService()
        {
            m_status = STATUS.STOP;            
            // m_status is set to STOP before waiting, so GetServiceStatus stops probing HTTP even
            // if the wait fails.
            return SystemControl.WaitStopService(SytemManagerService.m_strSystemManager, m_strSystemManagerexe);
        }

        public override bool ExecuteSetupDialog()
        {
            return true;
        }

        public bool GetStatus()  //작동상태 확인.
        {             
            string strServer = "127.0.0.1";
            string strPort = null;
            CommUtil.GetRegValue("Mgmt\\SMPort", ref strPort);
            
            // Falls back to port 9999 when the registry value is unset ("No Value") or empty.
            if (string.IsNullOrEmpty(strPort) || strPort.Equals("No Value"))
                strPort = "9999";
                        
            string strURL = "http://" + strServer + ":" + strPort + "/V1/report/status";

            try
            { 
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(strURL);
                request.Credentials = CredentialCache.DefaultCredentials;
                request.ContentType = "application/xml;charset=UTF-8";
                request.Method = "GET";
                request.Timeout = 10 * 1000;                               
                // GetResponse throws on error status codes and timeouts, and the catch turns these
                // into false; only 200 OK gives true.
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    Trace.WriteLine(string.Format("[ServiceManager] GetStatus() url[{0}] res[{1}]", strURL, response.StatusCode));

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        return true;
                    }
                    return false;                    
                }
            }
            catch (Exception) { }

            return false;
        }        
                
        /// <summary>
        /// Returns the name of the installed service whose name contains "postgresql"; if several
        /// match, the last one in GetServices order wins. With no match it returns the joined key
        /// names, here "postgresql", and with no services at all it returns null.
        /// </summary>
        static private string GetLastestPostgresqlName()
        {
            string[] keyName;
            keyName = new string[] { "postgresql" };

            bool isPostgresql = false;
            int nCnt = 0;
            string recentlyName = "ttt";
            string retValue = null;

            ServiceController[] serviceControllers = ServiceController.GetServices();

            //Loop through the service controllers.
            for (int srvIdx = 0; srvIdx < serviceControllers.Count(); srvIdx++)
            {
                retValue = null;
                for (int keyIdx = 0; keyIdx < keyName.Count(); keyIdx++)
                {
                    retValue += keyName[keyIdx];
                    if (serviceControllers[srvIdx].ServiceName.IndexOf(keyName[keyIdx]) >= 0)
                    {
                        nCnt += 1;
                        // With one key this is true on every match; nCnt counts how many keys a
                        // service name contains and must equal the key count.
                        if (keyIdx == keyName.Count() - 1 && nCnt == keyName.Count())
                        {
                            isPostgresql = true;
                            recentlyName = serviceControllers[srvIdx].ServiceName;
                            nCnt = 0;
                        }
                    }
                }
                nCnt = 0;
            }

            if (isPostgresql == true)
            {
                return recentlyName;
            }

            return retValue;
        }

        #endregion
    }
}
