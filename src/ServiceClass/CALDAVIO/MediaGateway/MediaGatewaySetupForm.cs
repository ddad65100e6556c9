/*
 * Lets the user view and edit the media gateway's network settings: two adapter choices, the
 * gateway, HTTP, RTSP, SSL and system manager ports, the system manager address, and a multicast
 * range and port. All stored values are read through GetMediaGatewayIniValue. The constructor
 * fills the adapter lists, loads the fields, and watches the configured folder so that a changed
 * config.ini reloads them on the UI thread. SetupForm_Shown locks the fields while the service is
 * running or starting. Edits enable Apply, which calls the delegate given to RegCallbackFunc.
 * GetIPPortValue checks the fields and returns them, or shows a message, reloads the stored values
 * and returns null.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;
using System.Diagnostics;
using System.ServiceProcess;
using System.IO;

using CommonLib;

namespace ServiceClass.CALDAVIO.MediaGateway
{
    public partial class MediaGatewaySetupForm : Form
    {
        /// <summary>
        /// Holds the checked field values as strings, as returned by GetIPPortValue. Fields that
        /// are never assigned keep their empty-string default.
        /// </summary>
        public class MediaGatewayValues
        {
            /// <summary>
            /// Either "Any Address", a MAC formatted by GetMacAddress such as "00-1A-2B-3C-4D-5E",
            /// or an IPv4 address typed into the combo box.
            /// </summary>
            public string m_strMGAddress1 = "";
            /// <summary>
            /// Empty when no second adapter is chosen. Otherwise it holds a MAC or a typed IPv4
            /// address, as for the first adapter.
            /// </summary>
            public string m_strMGAddress2 = "";
            public string m_strMGPort = "";
            public string m_strSMAddress = "";
            public string m_strSMPoprt = "";
            public string m_strMulticastPort = "";
            public string m_strMulticastStart = "";
            public string m_strMulticastEnd = "";

            public string m_strSystemManagerPort = "";
            public string m_strHttpPort = "";
            public string m_strPTSPPort = "";
            public string m_strSSLPort = "";
        }

        #region 전역변수
        /// <summary>
        /// These are the key names passed to GetMediaGatewayIniValue. Both m_strRegSMPort and
        /// m_strRegSystemManagerPort hold "SMPort", so they name the same key.
        /// </summary>
        static string m_strRegMGAddress = "MGNIC1";
        static string m_strRegMGPort = "MGPort";

        static string m_strRegSMAddress = "SMAddress";
        static string m_strRegSMPort = "SMPort";

        static string m_strRegMGAddress2 = "MGNIC2";

        static string m_strRegMulticastPort = "MulticastPort";
        static string m_strRegMulticastStart = "MulticastStart";
        static string m_strRegMulticastEnd = "MulticastEnd";

        static string m_strRegSystemManagerPort = "SMPort";

        static string m_strRegHTTPPort = "HttpPort";
        static string m_strRegRTSPPort = "RtspPort";
        static string m_strSSLPort = "SSLPort";
        
        /// <summary>
        /// Adapter i in this list is item i + 1 in both combo boxes, because item 0 is "Any
        /// Address" or "None". Every index conversion in this class depends on that offset of one.
        /// </summary>
        List<SystemControl.IP_ADAPTER_INFO> m_listIP = new List<SystemControl.IP_ADAPTER_INFO>();
        /// <summary>
        /// Created in the constructor and disposed when the form closes.
        /// </summary>
        FileSystemWatcher m_MGConfigIniWatcher = null;
        #endregion
        public MediaGatewaySetupForm()
        {
            InitializeComponent();

            // The model type is set to COMMON around the configuration read and then left as
            // MEDIAGATEWAY, the same switch GetMediaGatewayIniValue makes.
            CommUtil.SetModelType(MODEL_TYPE.COMMON);
            INI_VALUE.ReadIniConfig();
            CommUtil.SetModelType(MODEL_TYPE.MEDIAGATEWAY);

			/*MCast 사용유무 추가*/
			bool isVisible = INI_VALUE.SHOW_MULTICAST_INSERT_CONTROL;
            // This assignment makes the multicast controls visible whatever
            // SHOW_MULTICAST_INSERT_CONTROL held.
            isVisible = true;
            
			m_lblMulticast.Visible = isVisible;
			m_lblMulticastStartIP.Visible = isVisible;
			m_lblMulticastEndIP.Visible = isVisible;
			m_lblMulticastPort.Visible = isVisible;
			m_ipTextBoxMulticastStart.Visible = isVisible;
			m_ipTextBoxMulticastEnd.Visible = isVisible;
			m_txtBoxMulticastPort.Visible = isVisible;

            // The list must be filled before InitNetworkCard runs, since it matches stored MACs
            // against these adapters.
            m_listIP = SystemControl.GetIPInfoList();

            // The fixed first items are added before the adapters so that adapter i lands at item
            // i + 1.
            m_comboBoxNIC1.Items.Add("Any Address");
            m_comboBoxNIC2.Items.Add("None");
            for (int i = 0; i < m_listIP.Count; ++i)
            {
                m_comboBoxNIC1.Items.Add(m_listIP[i].AdapterDescription + " (" + m_listIP[i].IpAddressList.IpAddress.Address.ToString() + ")");
                m_comboBoxNIC2.Items.Add(m_listIP[i].AdapterDescription + " (" + m_listIP[i].IpAddressList.IpAddress.Address.ToString() + ")");
            }
            InitNetworkCard();
            InitIPPort();
            
            m_MGConfigIniWatcher = new FileSystemWatcher();
            string path = "";
            // The folder to watch comes from the registry. If it is empty or does not exist, the
            // watcher stays idle and no reload ever comes from file changes.
            CommUtil.GetRegValue("MediaGateway\\Path", ref path);

            if (Directory.Exists(path))
            {
                try
                {
                    m_MGConfigIniWatcher.Path = path;
                    // No LastAccess: where every read of the file raises it (inotify), each reload would
                    // raise the next one.
                    m_MGConfigIniWatcher.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.CreationTime | NotifyFilters.Size;
                    m_MGConfigIniWatcher.Filter = "*.ini";
                    m_MGConfigIniWatcher.Created += new FileSystemEventHandler(m_MGConfigIniWather_Created);
                    m_MGConfigIniWatcher.Changed += new FileSystemEventHandler(m_MGConfigIniWatcher_Changed);
                    // The setup is wrapped in try so that a watcher that cannot start leaves the
                    // form usable, just without automatic reloads.
                    m_MGConfigIniWatcher.EnableRaisingEvents = true;
                }
                catch
                { }
            }
        }
        
        /// <summary>
        /// FileSystemWatcher raises this on a thread-pool thread. InitIPPort and InitNetworkCard
        /// marshal themselves onto the UI thread through Invoke. Only the two listed spellings of
        /// the file name trigger a reload.
        /// </summary>
        private void m_MGConfigIniWatcher_Changed(object sender, FileSystemEventArgs e)
        { 
            if (e.Name == "config.ini" || e.Name == "Config.ini")
            {
                InitIPPort();
                InitNetworkCard();
            }
        }

        /// <summary>
        /// Same reload as Changed, for when config.ini is created anew, for example when it is
        /// replaced rather than rewritten.
        /// </summary>
        private void m_MGConfigIniWather_Created(object sender, FileSystemEventArgs e)
        {
            if (e.Name == "config.ini" || e.Name == "Config.ini")
            {
                InitIPPort();
                InitNetworkCard();
            }
        }

        #region 델리게이트
        public delegate void CallbackUI();
        public delegate bool Callback_OK();
        /// <summary>
        /// Only one delegate is kept; each call to RegCallbackFunc replaces the previous one.
        /// Callback does nothing while none is registered.
        /// </summary>
        private Callback_OK D_CallbackFunc = null;

        
        public void RegCallbackFunc(Callback_OK func)
        {
            D_CallbackFunc = func;
        }
        public void Callback()
        {
            if (D_CallbackFunc != null)
            {
                // The bool result of the delegate is discarded.
                D_CallbackFunc();
            }
        }
        #endregion

        #region UI 초기화
        /// <summary>
        /// Selects the adapters from the stored values. A stored "Any Address" selects item 0. A
        /// stored MAC that matches adapter i selects item i + 1. Any other stored text is put in
        /// the edit box as typed text, and GetIPPortValue later reads it back as text. The second
        /// adapter works the same way, except that an empty stored value selects "None".
        /// </summary>
        public void InitNetworkCard()
        {
            // This is reached from watcher threads, so the call is re-run on the UI thread before
            // any control is touched.
            if (this.InvokeRequired == true)
            {
                CallbackUI cb = new CallbackUI(InitNetworkCard);
                this.Invoke(cb);
                return;
            }

            string sIP = GetMediaGatewayIniValue(m_strRegMGAddress, "Any Address");

            // ini값이 없는경우....
            if (sIP == null)
                m_comboBoxNIC1.SelectedIndex = -1;
            else
            {
                if (sIP.Equals("Any Address") == true)
                    m_comboBoxNIC1.SelectedIndex = 0;
                else
                {
                    bool bFind = false;
                    for (int i = 0; i < m_listIP.Count; ++i)
                    {
                        // This is null for an adapter without a hardware address, and such an
                        // adapter can never match.
                        string sMac = GetMacAddress(ref m_listIP, i);

                        if (sIP.Equals(sMac) == true)
                        {
                            m_comboBoxNIC1.SelectedIndex = i + 1;
                            bFind = true;
                            break;
                        }
                    }

                    if (bFind == false)
                        m_comboBoxNIC1.Text = sIP;
                }
            }

            string sIP2 = GetMediaGatewayIniValue(m_strRegMGAddress2, "");

            if (sIP2 == null)
            {
                m_comboBoxNIC2.SelectedIndex = -1;
                // A null lookup result clears both the selection and the text.
                m_comboBoxNIC2.Text = sIP2;
            }
            else
            {
                if (sIP2.Equals("") == true)
                    m_comboBoxNIC2.SelectedIndex = 0;
                else
                {
                    bool bFind = false;
                    for (int i = 0; i < m_listIP.Count; ++i)
                    {
                        string sMac = GetMacAddress(ref m_listIP, i);
                        if (sIP2.Equals(sMac) == true)
                        {
                            m_comboBoxNIC2.SelectedIndex = i + 1;
                            bFind = true;
                            break;
                        }
                    }

                    if (bFind == false)
                        m_comboBoxNIC2.Text = sIP2;
                }
            }
        }
        

        /// <summary>
        /// Loads every port and address field from the stored values, using the defaults shown when
        /// a key is missing. Setting Text raises each box's TextChanged, so SetPort runs for each
        /// changed port box and may enable Apply. This is why callers disable Apply afterwards.
        /// </summary>
        public void InitIPPort()
        {
            if (this.InvokeRequired == true)
            {
                CallbackUI cb = new CallbackUI(InitIPPort);
                this.Invoke(cb);
                return;
            }

            m_txtBoxMediaGatewayPort.Text = GetMediaGatewayIniValue(m_strRegMGPort, "4510");
            m_txtBoxHttpPort.Text = GetMediaGatewayIniValue(m_strRegHTTPPort, "4512");
            m_txtBoxRTSPPort.Text = GetMediaGatewayIniValue(m_strRegRTSPPort, "4513");

            m_iptxtBoxSystemManager.Text = GetMediaGatewayIniValue(m_strRegSMAddress, "127.0.0.1");
            m_txtBoxSystemManagerPort.Text = GetMediaGatewayIniValue(m_strRegSMPort, "9999");

            m_txtBoxMulticastPort.Text = GetMediaGatewayIniValue(m_strRegMulticastPort, "1000");
            m_ipTextBoxMulticastStart.Text = GetMediaGatewayIniValue(m_strRegMulticastStart, "224.0.0.1");
            m_ipTextBoxMulticastEnd.Text = GetMediaGatewayIniValue(m_strRegMulticastEnd, "224.0.0.254");
            m_txtBoxSSLPort.Text = GetMediaGatewayIniValue(m_strSSLPort, "4514");

            // This refreshes the "(N ~ N+1)" range label, for example "(4510 ~ 4511)" for the
            // default gateway port.
            SetMgPortPlusOne(m_txtBoxMediaGatewayPort.Text);
        }
        #endregion

        #region 서비스 중지 중 Enable 설정
        /// <summary>
        /// Acts only when the enabled state actually changes, using the first combo box as the
        /// indicator, so repeated calls with the same value do nothing. Disabling first reloads the
        /// stored values, so any pending edits are dropped. Disabling also turns Apply off.
        /// Enabling leaves Apply as it is, and it is turned on again only by a later edit.
        /// </summary>
        public void ChangeEnable(bool value)
        {
            if (m_comboBoxNIC1.Enabled != value)
            {
                if (value == false)
                {
                    // This runs before the controls are disabled. The reload fires TextChanged,
                    // which may enable Apply, and the step below then turns Apply off again.
                    InitIPPort();
                    InitNetworkCard();
                }

                m_comboBoxNIC1.Enabled = value;
                m_comboBoxNIC2.Enabled = value;

                m_txtBoxMediaGatewayPort.Enabled = value;
                m_txtBoxHttpPort.Enabled = value;
                m_txtBoxRTSPPort.Enabled = value;

                m_iptxtBoxSystemManager.Enabled = value;
                m_txtBoxSystemManagerPort.Enabled = value;

                m_ipTextBoxMulticastStart.Enabled = value;
                m_ipTextBoxMulticastEnd.Enabled = value;
                m_txtBoxMulticastPort.Enabled = value;
                if (value == false)
                    m_btnApply.Enabled = value;

                m_btnOK.Enabled = value;

                m_txtBoxSSLPort.Enabled = value;
            }
        }
        #endregion

        #region 언어 변경
        /// <summary>
        /// Sets the label and button texts for the language, then realigns the port column. The
        /// label texts change width because the labels AutoSize, so the layout is recalculated
        /// afterwards.
        /// </summary>
        public void SetLanguage(LANGUAGE_TYPE Lng)
        {
            MediaGatewayFormLanguage.SetLanguage(Lng);
            string fontName = CommUtil.GetDefaultFont();
            this.Font = new Font(fontName, 9, FontStyle.Regular, GraphicsUnit.Point, ((byte)(129)));

            m_lblSystemManager.Text = MediaGatewayFormLanguage.m_strSystemManager;
            m_lblMediaGateway.Text = MediaGatewayFormLanguage.m_strMediaGateway;

            m_lblSystemManagerIP.Text = MediaGatewayFormLanguage.m_strIP;
            
            m_lblMulticastPort.Text = MediaGatewayFormLanguage.m_strPort;
            m_lblPort.Text = MediaGatewayFormLanguage.m_strPort;
            m_lblMulticastPort.Text = MediaGatewayFormLanguage.m_strPort;
            m_SystemManagerPort.Text = MediaGatewayFormLanguage.m_strPort;

            m_btnOK.Text = MediaGatewayFormLanguage.m_strOK;
            m_btnApply.Text = MediaGatewayFormLanguage.m_strApply;
            m_btnCancel.Text = MediaGatewayFormLanguage.m_strCancel;

            m_lblHttpPort.Text = "HTTP " + MediaGatewayFormLanguage.m_strPort;
            m_lblRTSPPort.Text = "RTSP " + MediaGatewayFormLanguage.m_strPort;
            m_lblSSLPort.Text = "SSL" + MediaGatewayFormLanguage.m_strPort;
            // The column starts at the X of the adapter combo box, 78 as laid out. If the right
            // edge of the widest port label plus 10 is further right, the column moves there. For
            // example, an SSL label at X 15 and 54 wide gives 79, so the port boxes move to 79 and
            // the range labels move to 79 + 100 = 179.
            int nOri = m_comboBoxNIC2.Location.X;
            int nMax = 0;
            int nLeftLocation = 0;
            int[] propertyMax = new int[4] { m_lblPort.Location.X + m_lblPort.Width + 10, m_lblSSLPort.Location.X + m_lblSSLPort.Width + 10, 
                                             m_lblHttpPort.Location.X + m_lblHttpPort.Width + 10, m_lblRTSPPort.Location.X + m_lblRTSPPort.Width + 10 };
            nMax = propertyMax.Max();
            nLeftLocation = m_txtBoxMediaGatewayPort.Width;
            if (nMax > nOri)
            {
                m_txtBoxMediaGatewayPort.Location = new Point(nMax, m_txtBoxMediaGatewayPort.Location.Y);
                m_txtBoxSSLPort.Location = new Point(nMax, m_txtBoxSSLPort.Location.Y);
                m_txtBoxHttpPort.Location = new Point(nMax, m_txtBoxHttpPort.Location.Y);
                m_txtBoxRTSPPort.Location = new Point(nMax, m_txtBoxRTSPPort.Location.Y);
                m_lblMgPort.Location = new Point(nLeftLocation + nMax, m_lblMgPort.Location.Y);
                m_lblSSLPortRange.Location = new Point(nLeftLocation + nMax, m_lblSSLPortRange.Location.Y);
            }
            else
            {
                m_txtBoxMediaGatewayPort.Location = new Point(nOri, m_txtBoxMediaGatewayPort.Location.Y);
                m_txtBoxSSLPort.Location = new Point(nOri, m_txtBoxSSLPort.Location.Y);
                m_txtBoxHttpPort.Location = new Point(nOri, m_txtBoxHttpPort.Location.Y);
                m_txtBoxRTSPPort.Location = new Point(nOri, m_txtBoxRTSPPort.Location.Y);
                m_lblMgPort.Location = new Point(nLeftLocation + nOri, m_lblMgPort.Location.Y);
                m_lblSSLPortRange.Location = new Point(nLeftLocation + nOri, m_lblSSLPortRange.Location.Y);
            }
            // The system manager address and port boxes are aligned the same way, but only against
            // the width of their own "Port" label.
            int nMaxSys = 0;
            nMaxSys = m_SystemManagerPort.Location.X + m_SystemManagerPort.Width + 10;
            if (nMaxSys > nOri)
            {
                m_iptxtBoxSystemManager.Location = new Point(nMaxSys, m_iptxtBoxSystemManager.Location.Y);
                m_txtBoxSystemManagerPort.Location = new Point(nMaxSys, m_txtBoxSystemManagerPort.Location.Y);
            }
            else
            {
                m_iptxtBoxSystemManager.Location = new Point(nOri, m_iptxtBoxSystemManager.Location.Y);
                m_txtBoxSystemManagerPort.Location = new Point(nOri, m_txtBoxSystemManagerPort.Location.Y);
            }
        }
        #endregion
        
        #region 중복 검사
        /// <summary>
        /// Returns true if the port is already in the list. Otherwise it adds the port and returns
        /// false, so a chain of calls checks each new port against all the ports taken before it.
        /// </summary>
        private bool Duplicate(ref List<int> listPorts, int item)
        {
            if (listPorts.Contains(item) == true)
                return true;

            listPorts.Add(item);
            return false;
        }
        #endregion

        #region 필드 값 수집
        /// <summary>
        /// Runs its checks in order: the multicast start address, the first adapter, the second
        /// adapter, the port set, and then the system manager address. The first check that fails
        /// shows its message, reloads the stored values (discarding the user's edits), and returns
        /// null. Nothing is written here; the caller receives the values.
        /// </summary>
        public MediaGatewayValues GetIPPortValue()
        {
            MediaGatewayValues Val = new MediaGatewayValues();

            #region 멀티캐스트 최대 최소값 설정
			string[] s;
			try
			{
				s = m_ipTextBoxMulticastStart.Text.Split('.');
				if (s != null)
				{
					if (Convert.ToInt32(s[0]) < 224 || Convert.ToInt32(s[0]) >= 240)
					{
						MessageBox.Show(MediaGatewayFormLanguage.m_strMulticastIPDClass);
						InitIPPort();
						return null;
					}
				}
			}
			catch
			{
				// A start address whose first part is no number is no class D address either.
				MessageBox.Show(MediaGatewayFormLanguage.m_strMulticastIPDClass);
				// Empty text reaches this catch as well, because Convert.ToInt32 throws on an
				// empty first part.
				InitIPPort();
				return null;
			}
            #endregion
            #region MulticastPort|MulticastStart|MulticastEnd
            Val.m_strMulticastPort = m_txtBoxMulticastPort.Text;
            Val.m_strMulticastStart = m_ipTextBoxMulticastStart.Text;
            Val.m_strMulticastEnd = m_ipTextBoxMulticastEnd.Text;
            #endregion

            #region MGAddress1
            // A selected index is used only when the text still equals that item's string. In the
            // default editable combo box the user can type over a selection, and the typed text
            // then goes to the else branch.
            if (m_comboBoxNIC1.SelectedIndex != -1
                && m_comboBoxNIC1.Text.Equals(m_comboBoxNIC1.Items[m_comboBoxNIC1.SelectedIndex].ToString()) == true)
            {
                if (m_comboBoxNIC1.SelectedIndex == 0)
                    Val.m_strMGAddress1 = "Any Address";
                else if(m_comboBoxNIC1.SelectedIndex >= 1)
                {
                    string sMac = GetMacAddress(ref m_listIP, m_comboBoxNIC1.SelectedIndex - 1);
                    Val.m_strMGAddress1 = sMac;
                }
            }
            else
            {
                if (m_comboBoxNIC1.Text.Equals(String.Format("Any Address", m_comboBoxNIC1.SelectedText)))
                    Val.m_strMGAddress1 = "Any Address";
                else if (IsIPAddress(m_comboBoxNIC1.Text) == true)
                    Val.m_strMGAddress1 = m_comboBoxNIC1.Text;
                else
                {
                    // Text that is neither "Any Address" nor an IPv4 address accepted by
                    // IsIPAddress must equal an item string, and gives that adapter's MAC. Otherwise
                    // both adapters and ports are reloaded.
                    string strCheck = m_comboBoxNIC1.Text;
                    bool bFind = false;
                    for (int i = 0; i < m_comboBoxNIC1.Items.Count; ++i)
                    {
                        if (strCheck == m_comboBoxNIC1.Items[i].ToString())
                        {
                            bFind = true;
                            Val.m_strMGAddress1 = GetMacAddress(ref m_listIP, i - 1);
                        }

                        if (bFind == true)
                        {
                            break;
                        }
                    }

                    if (bFind == false)
                    {
                        MessageBox.Show(MediaGatewayFormLanguage.m_strInsertWrongIP);
                        InitNetworkCard();
                        InitIPPort();
                        return null;
                    }

                }
            }
            #endregion

            #region MGAddress2
            // Item 0 here is "None", and it maps to an empty string. Typed text is accepted only
            // if it is empty, "None" or a valid IPv4 address; any other text fails the check.
            if (m_comboBoxNIC2.SelectedIndex != -1
                && m_comboBoxNIC2.Text.Equals(m_comboBoxNIC2.Items[m_comboBoxNIC2.SelectedIndex].ToString()) == true)
            {
                if (m_comboBoxNIC2.SelectedIndex == 0)
                    Val.m_strMGAddress2 = "";
                else if (m_comboBoxNIC2.SelectedIndex >= 1)
                {
                    string sMac = GetMacAddress(ref m_listIP, m_comboBoxNIC2.SelectedIndex - 1);
                    Val.m_strMGAddress2 = sMac;
                }
            }
            else
            {
                if (m_comboBoxNIC2.Text.Equals(""))
                    Val.m_strMGAddress2 = "";
                else if (m_comboBoxNIC2.Text.Equals("None") == false)
                {
                    if (IsIPAddress(m_comboBoxNIC2.Text) == true)
                        Val.m_strMGAddress2 = m_comboBoxNIC2.Text;
                    else
                    {
                        MessageBox.Show(MediaGatewayFormLanguage.m_strInsertWrongIP);
                        InitNetworkCard();
                        InitIPPort();
                        return null;
                    }
                }
                else
                    Val.m_strMGAddress2 = "";
                
            }
            #endregion

            #region Port 중복 체크
            // The gateway port reserves two ports, N and N + 1, and so does the SSL port. For
            // example, gateway 4510, HTTP 4512, RTSP 4513, SM 9999 and SSL 4514 build the list
            // {4510, 4511, 4512, 4513, 9999, 4514} and then add 4515 without a clash. An SSL port
            // of 4509 fails, because 4509 + 1 collides with 4510.
            bool isErr = true;
            try
            {
                List<int> listDupliations = new List<int>();
                listDupliations.Add(int.Parse(m_txtBoxMediaGatewayPort.Text));
                int tmpMg = int.Parse(m_txtBoxMediaGatewayPort.Text);
                tmpMg += 1;
                listDupliations.Add(tmpMg);
                // The && chain stops at the first duplicate, and isErr then stays true. int.Parse
                // throws on empty, non-numeric or out-of-range text, and the catch below handles
                // that.
                if (Duplicate(ref listDupliations, int.Parse(m_txtBoxHttpPort.Text)) == false
                    && Duplicate(ref listDupliations, int.Parse(m_txtBoxRTSPPort.Text)) == false
                    && Duplicate(ref listDupliations, int.Parse(m_txtBoxSystemManagerPort.Text)) == false
                    && Duplicate(ref listDupliations, int.Parse(m_txtBoxSSLPort.Text)) == false)
                {
                    int tmpSSL = int.Parse(m_txtBoxSSLPort.Text);
                    tmpSSL += 1;
                    if (Duplicate(ref listDupliations, tmpSSL) == false)
                    {
                        isErr = false;
                    }
                }
            }
            catch
            {
                MessageBox.Show(MediaGatewayFormLanguage.m_strInsertRightPort);
                InitIPPort();
                return null;
            }

            if (isErr == true)
            {
                MessageBox.Show(MediaGatewayFormLanguage.m_strConfirmPort);
                InitIPPort();
                return null;
            }
            #endregion

            // Only the system manager address is checked by IsIPAddress here. The multicast end
            // address and the multicast port are passed on as typed.
            if (IsIPAddress(m_iptxtBoxSystemManager.Text) == false)
            {
                MessageBox.Show(MediaGatewayFormLanguage.m_strInsertWrongIP);
                InitIPPort();
                return null;
            }
            
            Val.m_strSMAddress = m_iptxtBoxSystemManager.Text;
            Val.m_strMGPort = m_txtBoxMediaGatewayPort.Text;
            Val.m_strSystemManagerPort = m_txtBoxSystemManagerPort.Text;
            Val.m_strHttpPort = m_txtBoxHttpPort.Text;
            Val.m_strPTSPPort = m_txtBoxRTSPPort.Text;

            Val.m_strSSLPort = m_txtBoxSSLPort.Text;

            return Val;
        }
        #endregion
        #region DropDown Scroll
        /// <summary>
        /// DropDown 문자열 넓이에 따라 코드 증가
        /// </summary>
        /// <param name="sender"></param>
        private void DropDown(object sender)
        {
            // Widens the drop-down list so the widest item fits. The width starts at the current
            // width minus two scroll bar widths and grows to the widest measured item plus one
            // scroll bar width when the list scrolls. Two scroll bar widths are then added back,
            // so the list never becomes narrower than before.
            ComboBox cb = (ComboBox)sender;
            int width = cb.DropDownWidth - System.Windows.Forms.SystemInformation.VerticalScrollBarWidth * 2;
            Graphics g = cb.CreateGraphics();
            Font font = cb.Font;
            int vertScrollBarWidth =
                (cb.Items.Count > cb.MaxDropDownItems)
                ? System.Windows.Forms.SystemInformation.VerticalScrollBarWidth : 0;
            int newWidth;
            foreach (string s in cb.Items)
            {
                newWidth = (int)g.MeasureString(s, font).Width
                    + vertScrollBarWidth;
                if (width < newWidth)
                {
                    width = newWidth;
                }
            }
            cb.DropDownWidth = width
                + SystemInformation.VerticalScrollBarWidth * 2;
            g.Dispose();
        }

        /// <summary>
        /// KeyPress Event 는 숫자와 BackSpace만 입력
        /// </summary>
        /// <param name="e"></param>
        private void HandleKeypress(KeyPressEventArgs e)
        {
            // Only digits and backspace (0x08) are let through. Char.IsDigit also accepts
            // non-ASCII decimal digits, and int.Parse in GetIPPortValue catches anything it cannot
            // read.
            if (!Char.IsDigit(e.KeyChar) && e.KeyChar != 0x08)
            {
                e.Handled = true;
            }
        }
        #endregion

        #region component_event
        private void ComboBoxNIC1_DropDown(object sender, EventArgs e)
        {
            DropDown(sender);
        }

        private void ComboBoxNic1_KeyPress(object sender, KeyPressEventArgs e)
        {
            m_btnApply.Enabled = true;
        }

        private void ComboBoxNic1_SelectedValueChanged(object sender, EventArgs e)
        {
            m_btnApply.Enabled = true;
        }

        private void ComboBoxNIC2_DropDown(object sender, EventArgs e)
        {
            DropDown(sender);
        }

        private void ComboBoxNic2_KeyPress(object sender, KeyPressEventArgs e)
        {
            m_btnApply.Enabled = true;
        }

        private void ComboBoxNic2_SelectedValueChanged(object sender, EventArgs e)
        {
            m_btnApply.Enabled = true;
        }

        private void TxtBoxMediaGatewayPort_KeyPress(object sender, KeyPressEventArgs e)
        {
            HandleKeypress(e);
        }

        private void TxtBoxMediaGatewayPort_TextChanged(object sender, EventArgs e)
        {
            // SetPort may put the stored value back into the box. That raises TextChanged again,
            // so the range label is refreshed by the nested call as well.
            SetPort(sender, m_strRegMGPort, "4510");
            SetMgPortPlusOne(m_txtBoxMediaGatewayPort.Text);
        }

        private void SetMgPortPlusOne(string str)
        {
            int nVal = 0;
            // Non-numeric text falls back to 4510 for the label. Empty text shows "( ~ )" instead
            // of a range.
            if (!int.TryParse(str, out nVal))
            {
                nVal = 4510;
            }

            if (str != "")
            {
                m_lblMgPort.Text = "(" + nVal.ToString() + " ~ " + (nVal + 1).ToString() + ")";
            }
            else
            {
                m_lblMgPort.Text = "( ~ )";
            }
        }

        /// <summary>
        /// Formats the first six bytes of the adapter address as uppercase hex pairs joined by
        /// dashes. It returns null when the adapter has no address. The index must be valid for the
        /// list, and the address must hold at least six bytes.
        /// </summary>
        public string GetMacAddress(ref List<SystemControl.IP_ADAPTER_INFO> listIP, int idx)
        {
            if (listIP[idx].Address != null)
            {
                return string.Format("{0:X2}-{1:X2}-{2:X2}-{3:X2}-{4:X2}-{5:X2}", listIP[idx].Address[0], listIP[idx].Address[1], listIP[idx].Address[2], listIP[idx].Address[3],listIP[idx].Address[4], listIP[idx].Address[5]);
            }

            return null;
        }

        /// <summary>
        /// Reads a value under the MediaGateway registry path and returns an empty string when the
        /// lookup fails.
        /// </summary>
        public static string GetMediaGateWayRegValue(string str_val)
        {
            string str_val_value = "";

            if (CommUtil.GetRegValue("MediaGateway\\" + str_val, ref str_val_value))
            {
                return str_val_value;
            }

            return "";
        }

        /// <summary>
        /// Reads with the model type switched to COMMON, then sets MEDIAGATEWAY whatever it was
        /// before.
        /// </summary>
        public static string GetMediaGatewayIniValue(string strKey, string strDefault)
        {
            string strRet;

            CommUtil.SetModelType(MODEL_TYPE.COMMON);
            strRet = SystemConfig.GetValue(strKey, strDefault);
            CommUtil.SetModelType(MODEL_TYPE.MEDIAGATEWAY);

            return strRet;
        }

        /// <summary>
        /// IPAddress.TryParse alone also accepts IPv6 text and short forms such as "10.1". The
        /// split below therefore also requires exactly four dot-separated parts, each a whole
        /// number from 0 to 255. For example, "10.1" passes TryParse but yields two parts, so it is
        /// rejected.
        /// </summary>
        public static bool IsIPAddress(string str)
        {
            IPAddress tmpAddress = null;

            if (IPAddress.TryParse(str, out tmpAddress) == false)
            {
                return false;
            }

            if (str.IndexOf(".") == str.Length)
                return false;

            string[] ips = null;
            try
            {
                ips = str.Split('.');
            }
            catch
            {
                return false;
            }

            if (ips.Length != 4)
            {
                return false;
            }

            
            for (int i = 0; i < ips.Length; i++)
            {
                int ipPart = 0;
                if (!int.TryParse(ips[i], out ipPart))
                {
                    return false;
                }
                if (ipPart < 0 || ipPart > 255)
                {
                    return false;
                }
            }

            return true;
        }

        private void TxtBoxHttpPort_TextChanged(object sender, EventArgs e)
        {
            SetPort(sender, m_strRegHTTPPort, "4512");
        }

        private void TxtBoxRTSPPort_KeyPress(object sender, KeyPressEventArgs e)
        {
            HandleKeypress(e);
        }

        private void TxtBoxRTSPPort_TextChanged(object sender, EventArgs e)
        {
            SetPort(sender, m_strRegRTSPPort, "4513");
        }

        private void TxtBoxSystemManagerPort_KeyPress(object sender, KeyPressEventArgs e)
        {
            HandleKeypress(e);
        }

        private void TxtBoxSystemManagerPort_TextChanged(object sender, EventArgs e)
        {
            SetPort(sender, m_strRegSMPort, "9999");
        }

        private void TxtBoxMulticastStartPort_KeyPress(object sender, KeyPressEventArgs e)
        {
            HandleKeypress(e);
        }

        /// <summary>
        /// No control shown here is wired to this handler or to the KeyPress handler above it.
        /// </summary>
        private void TxtBoxMulticastStartPort_TextChanged(object sender, EventArgs e)
        {
            m_btnApply.Enabled = true;
        }

        private void TxtBoxMulticastPort_KeyPress(object sender, KeyPressEventArgs e)
        {
            HandleKeypress(e);
        }

        private void TxtBoxMulticastPort_TextChanged(object sender, EventArgs e)
        {
            m_btnApply.Enabled = true;
        }

        private void IPTxtBoxSystemManager_OnClickIPTextBox(object sender, EventArgs e)
        {
            m_btnApply.Enabled = true;
        }

        private void IpTxtBoxMulticastIP_OnClickIPTextBox(object sender, EventArgs e)
        {
            m_btnApply.Enabled = true;
        }

        private void TxtBoxHttpPort_KeyPress(object sender, KeyPressEventArgs e)
        {
            HandleKeypress(e);
        }

        /// <summary>
        /// OK closes the form with DialogResult.OK. It does not call GetIPPortValue or the
        /// registered callback itself.
        /// </summary>
        private void m_btnOK_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        private void m_btnCancel_Click(object sender, EventArgs e)
        {
            // The stored values are reloaded first, so the fields no longer show the discarded
            // edits.
            InitIPPort();
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void m_btnApply_Click(object sender, EventArgs e)
        {
            // Apply is turned off even if the callback returns false.
            Callback();
            m_btnApply.Enabled = false;
            Trace.WriteLine("m_btnApply_Click 없어짐");
        }

        private void MediaGatewaySetupForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Disposing the watcher stops further file events, which would otherwise call Invoke
            // on a form that is gone.
            if (m_MGConfigIniWatcher != null)
                m_MGConfigIniWatcher.Dispose();
        }

        private void SetupForm_Shown(object sender, EventArgs e)
        {
            // The service status is read twice, once for each state compared. Running or
            // StartPending locks the fields so that settings are not edited while the service is
            // active.
            if (SystemControl.GetStatusWin32Service(MediaGatewayService.m_strMediaGatewayService) == ServiceControllerStatus.Running
                || SystemControl.GetStatusWin32Service(MediaGatewayService.m_strMediaGatewayService) == ServiceControllerStatus.StartPending)
            {
                ChangeEnable(false);
            }
            else
            {
                ChangeEnable(true);
            }
            // Loading the fields raised TextChanged, which may have turned Apply on before any
            // user edit, so it is turned off here.
            m_btnApply.Enabled = false;
        }

        private void TxtBoxSSLPort_KeyPress(object sender, KeyPressEventArgs e)
        {
            HandleKeypress(e);
        }

        private void TxtBoxSSLPort_TextChanged(object sender, EventArgs e)
        {
            SetPort(sender, m_strSSLPort, "4514");
            int nVal = 0;
            // The same range label as the gateway port, with 4514 as the fallback for non-numeric
            // text.
            if (!int.TryParse(m_txtBoxSSLPort.Text, out nVal))
            {
                nVal = 4514;
            }

            if (m_txtBoxSSLPort.Text != "")
            {
                m_lblSSLPortRange.Text = "(" + nVal.ToString() + " ~ " + (nVal + 1).ToString() + ")";
            }
            else
            {
                m_lblSSLPortRange.Text = "( ~ )";
            }
        }

        /// <summary>
        /// Checks a port box after each change. Empty text disables Apply. "0", or a number above
        /// 65535 such as 70000, is replaced by the stored value or the given default, and that
        /// replacement raises TextChanged and re-enters this method. Text that int.TryParse
        /// rejects, such as a number beyond the Int32 range, falls through, and Apply is enabled.
        /// </summary>
        private void SetPort(object sender, string strName, string iniValue)
        {
            TextBox tbSender = sender as TextBox;
            if (tbSender == null) { return; }

            string tmpString = null;

            // The stored value is read on every call, even though it is used only when the text is
            // replaced.
            tmpString = GetMediaGatewayIniValue(strName, iniValue);

            if (tbSender.Text.Equals(""))
            {
                m_btnApply.Enabled = false;
                return;
            }

            if (tbSender.Text.Equals("0"))
            {
                tbSender.Text = tmpString;
                return;
            }

            int nValue = 0;
            if (int.TryParse(tbSender.Text, out nValue) == true)
            {
                if (nValue > 65535)
                {
                    tbSender.Text = tmpString;
                    return;
                }
            }

            m_btnApply.Enabled = true;
        }

        #endregion
    }
}
