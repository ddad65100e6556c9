/*
 * Connects the CALDAVIO update workflow and the service list to the shared updater framework. The
 * constructor creates one CALDAVIOUpdateClass and registers a callback on it that stamps the
 * application name onto each updater message before passing it to the base class. DoUpdate turns
 * the updater's numeric check result into an UPDATER_RES_CODE, and only on result 0 goes on to
 * download and run the patch. The static helpers list the installed services and probe the Windows
 * service manager for a service name.
 */
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using ServiceClass.CALDAVIO.SystemManager;
using ServiceClass.CALDAVIO.MediaGateway;
using CommonLib;


namespace ServiceClass.CALDAVIO
{
    public class CALDAVIOApplication : ApplicationUpdateInfo
    {
        /// <summary>
        /// Created once per application object; StopFileDown and DoUpdate act on this same
        /// instance, so a stop request clears the flag that the running download loop reads.
        /// </summary>
        private CALDAVIOUpdateClass m_CALDAVIOUpdater;

        public CALDAVIOApplication() : base("CALDAVIO")
        {
            m_strDisplayedName = "CALDAVIO";

            m_CALDAVIOUpdater = new CALDAVIOUpdateClass();
            // Registered before any update runs, so progress messages sent during HTTPFileDownload
            // already pass through UpdaterMsgCallback.
            m_CALDAVIOUpdater.RegisterCallback(new UpdaterMsgCallback(UpdaterMsgCallback));
        }

        /********************************
         * public method
         *********************************/

        public override void StopFileDown()
        {
            m_CALDAVIOUpdater.StopFileDown();
        }

        /// <summary>
        /// CheckHTTPServer returns 0 = update needed, 1 = already latest, 2 = network error, 3 =
        /// server or version error, and each value maps to one result code below.
        /// </summary>
        public override UPDATER_RES_CODE DoUpdate()
        {
            int result = m_CALDAVIOUpdater.CheckHTTPServer();

            if (result == 0)
            {
                // Download 진행
                UPDATER_RES_CODE res = m_CALDAVIOUpdater.HTTPFileDownload();
                if (res == UPDATER_RES_CODE.NOERROR)
                {
                    // Only reached after NOERROR, when the download flag is still set; a false
                    // here means the flag was cleared or the installer could not be started.
                    if (m_CALDAVIOUpdater.ExecutePathFile() == false)
                    {
                        res = UPDATER_RES_CODE.UNABLE_GET_UPDATE_FILE;
                    }
                }

                return res;
            }
            else if (result == 1)
            {
                return UPDATER_RES_CODE.ALREADY_INSTALLED_LASTEST_VER;
            }
            else if (result == 2)
            {
                return UPDATER_RES_CODE.NETWORK_ERROR;
            }
            else if (result == 3)
            {
                return UPDATER_RES_CODE.UPDATE_SERVER_ERROR;
            }
            else
            {
                return UPDATER_RES_CODE.NONE;
            }
        }

        public override string GetDisplayVersion()
        {
            return CommUtil.GetVersion();
        }

        public override string GetVersion()
        {
            return CommUtil.GetVersion();
        }

        private void UpdaterMsgCallback(UpdaterMsgObject obj)
        {
            // Overwrites whatever name the updater set, so every forwarded message carries this
            // application's name.
            obj.m_strAppName = "CALDAVIO";
            CallbackMsg(obj);

        }


        /// <summary>
        /// Builds a new list on each call, adding SystemManager first and MediaGateway second; the
        /// list is empty when neither is installed.
        /// </summary>
        public static List<BaseServiceClass> GetServiceClass()
        {
            List<BaseServiceClass> baseServiceList = new List<BaseServiceClass>();

            if (SytemManagerService.IsInstalled() == true)
            {
                SytemManagerService sysMgrService = new SytemManagerService();
                baseServiceList.Add(sysMgrService);
            }

            if (MediaGatewayService.IsInstalled() == true)
            {
                MediaGatewayService mediaService = new MediaGatewayService();
                baseServiceList.Add(mediaService);
            }

            return baseServiceList;
        }

        // config.xml 파일에 서비스 리스트 갱신할 때엔, 근거가 없으므로,
        // SSM의 모든 가능 서비스를 설치/삭제할 때마다 확인..해보는 방식으로
        public static bool isValidName(string service_name)
        {
            ServiceController service = null;
            try
            {
                // The constructor alone does not contact the service manager; reading Status does,
                // and it throws for an unknown service name, which the catch turns into false.
                service = new ServiceController(service_name);
                String status = service.Status.ToString();
                service.Dispose();
                return true;
            }
            catch
            {
                if (service != null)
                {
                    service.Dispose();
                }
                return false;
            }
        }
    }
}
