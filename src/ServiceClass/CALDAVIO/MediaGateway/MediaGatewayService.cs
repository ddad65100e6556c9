/*
 * Controls a Windows service through SystemControl, using a StartService.ini marker file in a
 * directory read from the registry as its on/off switch. A FileSystemWatcher on that directory
 * starts the service and its watch when the marker appears and stops both when it is deleted.
 * StartService creates the marker when it is absent, so a started service keeps the switch on.
 * StartStartFileSysWather must be called to arm the watcher and apply the current marker state.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;
using System.ServiceProcess;
using CommonLib;
using XmlLib;
namespace ServiceClass.CALDAVIO.MediaGateway
{
	public class MediaGatewayService : BaseServiceClass
	{
		#region Member Vars
		public static readonly string m_strMediaGatewayService = "MediaGatewayService" ;
		private const string str_PolicyServer = "PolicyServer" ;
		private const string str_PolicyServer_exe = "PolicyServer.exe" ;
		private bool bRecvHeartBeat = false;
		
		private bool bIsPlannedDisconnect = false;
		private bool isFirst = true;
		private System.IO.FileSystemWatcher m_FileSysWather;
		private System.Threading.Thread th;
		#endregion
		public MediaGatewayService():
			base(m_strMediaGatewayService, SystemControl.MEDIA_GATEWAY, "MediaGatewayService.exe", "")
		{
		}
		/// <summary>
		/// The watcher only reports later changes, so the marker's current presence is checked once
		/// at the end and applied right away.
		/// </summary>
		public void StartStartFileSysWather()
		{
			m_FileSysWather = new System.IO.FileSystemWatcher();
			string strFilePath = "";
			CommUtil.GetRegValue("MediaGateway\\Path", ref strFilePath);
			m_FileSysWather.Path = strFilePath;

			m_FileSysWather.NotifyFilter = (NotifyFilters.LastAccess | NotifyFilters.LastWrite 
				| NotifyFilters.FileName | NotifyFilters.DirectoryName);
			// Any .ini file raises events here, so each handler still compares against the exact
			// marker name.
			m_FileSysWather.Filter = "*.ini";
			m_FileSysWather.Created += new System.IO.FileSystemEventHandler(m_FileSysWather_Created);
			m_FileSysWather.Deleted += new System.IO.FileSystemEventHandler(m_FileSysWather_Deleted);
			m_FileSysWather.EnableRaisingEvents = true;

			if(IsExistStartServiceINI())
			{
				this.StartWatchService();
			}
			else
			{
				this.StopWatchService();
				this.StopService();				
			}
		}
		private bool IsExistStartServiceINI()
		{
			string strFilePath = "";
			CommUtil.GetRegValue("MediaGateway\\Path", ref strFilePath);
			if(System.IO.File.Exists( strFilePath + @"\" + "StartService.ini" ))
				return true;
			else
				return false;
		}
		/// <summary>
		/// Only the file's existence matters, so the new empty file is closed at once, and any
		/// failure to create it is ignored.
		/// </summary>
		private void CreateStartServiceINI()
		{
			System.IO.FileStream file = null;
			try
			{
				string strFilePath = "";
				CommUtil.GetRegValue("MediaGateway\\Path", ref strFilePath);
				file = System.IO.File.Create(strFilePath + @"\" 
					+"StartService.ini");
			}
			catch
			{
			}
			finally
			{
				if(file != null)
				{
					file.Close();
					file.Dispose();
					file = null;
				}
			}
		}
		private void m_FileSysWather_Deleted(object sender, FileSystemEventArgs e)
		{
			// e.Name is relative to the watched directory and is compared case-sensitively, so a
			// differently cased marker name is ignored.
			if(e.Name != "StartService.ini")
				return;
			this.StopWatchService();
			this.StopService();
		}
		private void m_FileSysWather_Created(object sender, FileSystemEventArgs e)
		{
			if(e.Name != "StartService.ini")
				return;
			this.StartService();
			this.StartWatchService();
		}
		~MediaGatewayService()
		{
			if(m_FileSysWather!=null)
			{
				m_FileSysWather.Dispose();
				m_FileSysWather = null;
			}
		}
		#region Public Method 
		public override bool ReadXMLFile()
		{
			return true;
		}
	
		public static bool IsInstalled()
		{
		
			if(SystemControl.isValidName(m_strMediaGatewayService) == true)
				return true;

			return false;

		}

		public override bool StartService()
		{			
			// While the watcher is enabled, creating the marker here also raises its Created
			// event, which calls StartService again along with StartWatchService; the second call
			// finds the marker and skips creating it.
			if(IsExistStartServiceINI() == false)
				CreateStartServiceINI();

			return SystemControl.StartWin32Service(m_strMediaGatewayService);
		}

        protected override void ReleaseService()
		{
            // Aborts the thread in th if it is still running and waits for it to finish, then
            // resets isFirst to true.
            if (th != null)
            {
                if (th.IsAlive == true)
                {
                    th.Abort();
                    th.Join();
                }
                th = null;
            }
			isFirst = true;
		}
		public override bool StopService()
		{			
			return SystemControl.WaitStopService(m_strMediaGatewayService,"MediaGatewayService.exe");
		}
		public override System.ServiceProcess.ServiceControllerStatus GetServiceStatus()
		{
			return SystemControl.GetStatusWin32Service(m_strMediaGatewayService);
		}
		/// <summary>
		/// 重新启动MediaGateway的时候，需要杀掉MediaGateway进程
		/// </summary>
		/// <returns></returns>
		public override bool DoWhenServiceManagerLoad()
		{
			// A service left in StopPending when the manager loads has its process killed.
			if(SystemControl.GetStatusWin32Service(m_strMediaGatewayService) == System.ServiceProcess.ServiceControllerStatus.StopPending)
			{
				SystemControl.KillWin32Process("MediaGatewayService.exe");
			}
			return true;
		}
		/// <summary>
		/// 关闭ServiceManager的时候不需要停止MediaGateway
		/// </summary>
		/// <returns></returns>
		public override bool DoWhenServiceManagerClosed()
		{
			return true;
		}
		public override void HandleWathchdogTimer()
		{
			// Any status other than Running, including StopPending or Paused, triggers a start,
			// and this calls StartWin32Service directly without checking or creating the marker
			// file.
			if(SystemControl.GetStatusWin32Service(m_strMediaGatewayService) != ServiceControllerStatus.Running)
			{
				SystemControl.StartWin32Service(m_strMediaGatewayService);
			}
		}
		public override bool ExecuteSetupDialog()
		{
			return true;
		}

		public void WriteMGRestartLog(string strFrom)
		{
			// Writes to the configured Trace listeners, prefixing the message with the local time.
			Trace.WriteLine("[Watch] [" + DateTime.Now + "]" + strFrom );
		}
		#endregion
	}
}
