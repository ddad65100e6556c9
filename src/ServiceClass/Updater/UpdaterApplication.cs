/*
 * Passes update work and messages between the installed updaters and a single registered listener.
 * The constructor loads the installed updater list and hooks each updater so its messages go
 * straight to the listener set by Register_Callback. DoUpdate tries each updater whose model name
 * is in m_lstTargetUpdateModel and reports each attempt's result code. It stops at the first
 * success and records it in the registry.
 */
using System.Collections.Generic;
using CommonLib;

namespace ServiceClass.Updater
{
    public class UpdaterApplication
    {
        public static readonly string m_strUpdater = "Updater";
        public static readonly string m_strAutoUpdate = "AutoUpdate";
        public static readonly string m_strAutoUpdateDate = "AutoUpdateDate";
        public static readonly string m_strUpdateTime = "AutoUpdateTime";
        public static readonly string m_strUpdateWeek = "AutoUpdateWeek";
        public static readonly string m_strCheckInterval = "CheckInterval";
        public static readonly string m_strAutoUpdateList = "AutoUpdateList";


        /// <summary>
        /// Only one listener is kept; registering again replaces it, and with none set, messages
        /// are dropped.
        /// </summary>
        private UpdaterMsgCallback D_Callback = null;
        private List<ApplicationUpdateInfo> m_lstAppInfo = new List<ApplicationUpdateInfo>();
        public List<string> m_lstTargetUpdateModel = new List<string>();
        /// <summary>
        /// True while DoUpdate runs, and left true afterwards only when an update started.
        /// </summary>
        public bool m_bUpdating = false;

        public static readonly string m_strAutoScanMsg = "/CALDAVIO_UPDATER_AUTO_SCAN_MSG";
        public static readonly string m_strSendInfoMsg = "/CALDAVIO_UPDATER_SEND_INFO_MSG";
        public static readonly string m_strStartUpdateMsg = "/CALDAVIO_UPDATER_START_UPDATE_MSG";

        public static readonly string m_strSendPathFileInfo = "/CALDAVIO_UPDATER_SEND_PATH_FILE_INFO";
        public static readonly string m_strSendPathFileNow = "/CALDAVIO_UPDATER_TCP_SEND_FILE_NOW";

        public static readonly string m_strUpdaterMessage = "/CALDAVIO_UPDATER_TCP_MESSAGE";

        public UpdaterApplication()
        {
            // The list is replaced here, so only updaters present at construction receive
            // callbacks or updates.
            m_lstAppInfo = SystemControl.GetInstalledUpdater();

            for (int i = 0; i < m_lstAppInfo.Count; i++)
            {
                m_lstAppInfo[i].RegisterCallBackFunc(CallbackFromUpdater);
            }
        }

        ~UpdaterApplication()
        {
        }

        #region Call back fuction between Updater & CALDAVIO
        private void CallbackFromUpdater(UpdaterMsgObject msg)
        {            
            //Updater -> CALDAVIO            
            SendMsgToExecutor(msg);                     
        }
        private void SendMsgToExecutor(UpdaterMsgObject msg)
        {
            if (D_Callback != null)
            {
                D_Callback(msg);
            }
        }

        public void Register_Callback(UpdaterMsgCallback func)
        {
            this.D_Callback = func;
        }
        #endregion
        #region Local Function    
        public void StopFileDownload()
        {
            for (int i = 0; i < m_lstAppInfo.Count; i++)
            {
                m_lstAppInfo[i].StopFileDown();
            }            
        }
        
        public void DoUpdate()
        {            
            bool isUpdate = false;
            m_bUpdating = true;
            // The outer loop follows the installed list. With targets A and B and apps A then B, a
            // NETWORK_ERROR from A is reported and B is then tried; B returning NOERROR writes
            // Updater\UpdateStatus = Start and ends both loops.
            for (int j = 0; j < m_lstAppInfo.Count; j++)
            {
                for (int i = 0; i < m_lstTargetUpdateModel.Count; i++)
                {
                    if (m_lstAppInfo[j].GetModelName == m_lstTargetUpdateModel[i])
                    {
                        UPDATER_RES_CODE res = m_lstAppInfo[j].DoUpdate() ;

                        if (res == UPDATER_RES_CODE.NOERROR)
                        {
                            isUpdate = true;
                            CommUtil.SetRegValue("Updater\\UpdateStatus", "Start");
                        }

                        // Every matching attempt is reported, failures included, with the target
                        // model name and its result code.
                        UpdaterMsgObject msg = new UpdaterMsgObject();
                        msg.m_strAppName = m_lstTargetUpdateModel[i];
                        msg.m_nCode = res;
                        SendMsgToExecutor(msg);
                    }

                    if (isUpdate)
                        break;
                }
                if (isUpdate)
                    break;
            }

            if (isUpdate)
            {
                m_bUpdating = true;                
            }
            else
            {
                m_bUpdating = false;                
            }
        }
        
        #endregion
    }
}
