/*
 * Holds what a per-model updater shares. UpdaterPatchFileInfo carries the fields read from a
 * downloaded patch description. ApplicationUpdateInfo keeps the model name, display name, update
 * server URL and the callback that receives progress messages. Subclasses fill the protected
 * fields and implement the update itself.
 */
using System;


using System.Drawing;
using XmlLib;

namespace ServiceClass
{
    public class UpdaterPatchFileInfo
    {
        public string m_strModelTitle = "";
        public string m_strVersion = "";
        public string m_strDisplayVersion = "";
        public string m_strPatchFileName = "";
    }
	
    public abstract class ApplicationUpdateInfo
	{
		protected string m_strUpdateServerURL = "";

		protected string m_strDisplayedName = "";
		public string GetDisplayedName
		{ get { return m_strDisplayedName; } }

        protected string m_strImgPath = "";

        protected string m_strPathFileInfoName = "";
        private String m_strModelName = "";
		
		/// <summary>
		/// Builds a new Bitmap from m_strImgPath on every read, so the caller owns it and should
		/// dispose it; a missing or unreadable image gives null.
		/// </summary>
		public Image GetModelImg
		{ 
			get
			{
                try
                {
                    return new Bitmap(m_strImgPath);
                }
                catch
                {
                    return null;
                }
			}
		}
		
		public string GetUpdateServerURL
		{ get { return m_strUpdateServerURL; } }

        private ApplicationUpdateInfo() { }


		public ApplicationUpdateInfo(String strModelName)
		{
            m_strModelName = strModelName;
		}
		
		~ApplicationUpdateInfo()
		{ }
		
		public String GetModelName
		{ get { return m_strModelName; } }
		
		private UpdaterMsgCallback D_CallbackMsg;
        /// <summary>
        /// Only one callback is kept; registering again replaces the previous one.
        /// </summary>
        public void RegisterCallBackFunc(UpdaterMsgCallback func)
        {
            D_CallbackMsg = func;
        }

        protected void CallbackMsg(UpdaterMsgObject obj)
        {
            if (D_CallbackMsg != null) D_CallbackMsg(obj);
        }


        public abstract UPDATER_RES_CODE DoUpdate();
        public abstract string GetVersion();
        public abstract string GetDisplayVersion();
        public abstract void StopFileDown();
	}
}
