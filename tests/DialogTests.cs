/*
 * Drives the Media Gateway and System Manager setup dialogs, the IP text box and the network
 * adapter list as real Windows Forms controls. Before each test, a fresh services folder holds
 * both services' status files set to Stopped, and a fresh folder is registered as
 * MediaGateway\Path. Tests then write config.ini, registry values or status files to steer what
 * the dialogs show. Controls are found by name, and the message loop is pumped by hand so that
 * loading, timers and reloads can run. A timer closes any message box and reads its text. Forms
 * opened through OpenMediaGateway are closed when the test ends.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CommonLib;
using ServiceClass.CALDAVIO.MediaGateway;
using ServiceClass.CALDAVIO.SystemManager;
using Xunit;

namespace ServiceClass.Tests
{
    public class DialogTests : TestEnv
    {
        readonly string m_strServices;
        readonly string m_strMG;
        /// <summary>
        /// Every form opened by OpenMediaGateway is kept here so that Dispose can close it.
        /// </summary>
        readonly List<Form> m_lstForms = new List<Form>();
        /// <summary>
        /// Set by WriteConfig to the first adapter's MAC address, which config.ini names as MGNIC1
        /// and the dialog must give back.
        /// </summary>
        string m_strMac;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with both services
        /// stopped. The ServiceController class reads each service's status from the file named
        /// after it in SERVICES_DIR.
        /// </summary>
        public DialogTests()
        {
            m_strServices = Dir("services");
            m_strMG = Dir("mg");
            Environment.SetEnvironmentVariable("SERVICES_DIR", m_strServices);
            SetReg("MediaGateway", "Path", m_strMG);
            File.WriteAllText(Path.Combine(m_strServices, MediaGatewayService.m_strMediaGatewayService), "Stopped");
            File.WriteAllText(Path.Combine(m_strServices, SytemManagerService.m_strSystemManager), "Stopped");
        }

        public override void Dispose()
        {
            // Closing, not only disposing, ends the Media Gateway dialog's watcher.
            foreach (Form form in m_lstForms)
                form.Close();
            // The forms are closed first, so base.Dispose runs only after their watchers have
            // ended.
            base.Dispose();
        }

        /// <summary>
        /// Runs pending messages at least once, then every 20 ms until check holds or the time is
        /// up. With () =&gt; false it simply runs for the whole time, e.g. 300 ms is about 15
        /// rounds. It returns nothing, so callers assert afterwards.
        /// </summary>
        static void Pump(Func<bool> check, int nMilliseconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            do
            {
                Application.DoEvents();
                Thread.Sleep(20);
            } while (!check() && watch.ElapsedMilliseconds < nMilliseconds);
        }

        static T Find<T>(Control parent, string strName) where T : Control
        {
            // Searches every descendant control; a name with no match throws
            // IndexOutOfRangeException, and a control of the wrong type fails the cast.
            return (T)parent.Controls.Find(strName, true)[0];
        }

        /// <summary>
        /// Runs action and closes the message box it shows; gives that box's text, or null for none.
        /// </summary>
        static string CloseMessageBox(Action action)
        {
            string strText = null;
            // A Windows Forms timer ticks on the UI thread inside the message box's own modal
            // loop, so it can close the box while action is still blocked in it.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                {
                    // The text is read from a private field by reflection, so this depends on that
                    // form's type name and field name. When several boxes appear, the last one's
                    // text is kept.
                    strText = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                    box.Close();
                }
            };
            timer.Start();
            action();
            timer.Stop();
            timer.Dispose();
            return strText;
        }

        MediaGatewaySetupForm OpenMediaGateway()
        {
            MediaGatewaySetupForm form = new MediaGatewaySetupForm();
            m_lstForms.Add(form);
            form.Show();
            // The 300 ms pump lets the form load and fill its fields before the test reads them.
            Pump(() => false, 300);
            return form;
        }

        void WriteConfig()
        {
            List<SystemControl.IP_ADAPTER_INFO> adapters = SystemControl.GetIPInfoList();
            // Adapter index 0 is the one whose MAC goes into MGNIC1, which is why the dialog then
            // selects combo index 1.
            m_strMac = new SystemControl().GetMacAddress(ref adapters, 0);
            // MGNIC2 is left empty and every port is distinct, so these values pass the dialog's
            // checks as written.
            File.WriteAllText(Path.Combine(m_strMG, "config.ini"), "[COMMON]\nMGNIC1=" + m_strMac + "\nMGNIC2=\nMGPort=5000\nHttpPort=5002\nRtspPort=5003\n"
                + "SMAddress=127.0.0.2\nSMPort=9000\nMulticastPort=2000\nMulticastStart=230.0.0.1\nMulticastEnd=230.0.0.9\nSSLPort=5004\n");
        }

        [Fact]
        public void AdapterListGivesThisMachinesEthernetAdapters()
        {
            List<SystemControl.IP_ADAPTER_INFO> adapters = SystemControl.GetIPInfoList();

            // The expected adapters come from .NET's own list: Ethernet interfaces with an IPv4
            // address, which leaves out the loopback.
            NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces().Where(n => n.NetworkInterfaceType == NetworkInterfaceType.Ethernet
                && n.GetIPProperties().UnicastAddresses.Any(a => a.Address.AddressFamily == AddressFamily.InterNetwork)).ToArray();
            Assert.NotEmpty(nics);
            Assert.DoesNotContain(adapters, a => a.AdapterDescription == "lo");
            foreach (NetworkInterface nic in nics)
            {
                int idx = adapters.FindIndex(a => a.AdapterDescription == nic.Name);
                Assert.Equal(nic.GetIPProperties().UnicastAddresses.First(a => a.Address.AddressFamily == AddressFamily.InterNetwork).Address.ToString(),
                    adapters[idx].IpAddressList.IpAddress.Address);
                // The MAC reads as uppercase hex pairs joined by dashes, e.g. bytes 0x0A and 0x1B
                // give "0A-1B".
                Assert.Equal(string.Join("-", nic.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2"))),
                    new SystemControl().GetMacAddress(ref adapters, idx));
            }
        }

        [Fact]
        public void MediaGatewayDialogShowsConfigOrDefaultsAndReloadsOnChange()
        {
            SetReg("COMMON", "Language", (int)LANGUAGE_TYPE.ENGLISH);
            MediaGatewaySetupForm form = OpenMediaGateway();
            ComboBox nic1 = Find<ComboBox>(form, "m_comboBoxNIC1");
            ComboBox nic2 = Find<ComboBox>(form, "m_comboBoxNIC2");
            int nAdapters = SystemControl.GetIPInfoList().Count;
            // A first choice is put before the adapters in each combo, so each combo has one more
            // item than the adapter count. With no config.ini, index 0 and the default values are
            // shown.
            Assert.Equal("Any Address", nic1.Items[0]);
            Assert.Equal("None", nic2.Items[0]);
            Assert.Equal(nAdapters + 1, nic1.Items.Count);
            Assert.Equal(nAdapters + 1, nic2.Items.Count);
            Assert.Equal(0, nic1.SelectedIndex);
            Assert.Equal("4510", Find<TextBox>(form, "m_txtBoxMediaGatewayPort").Text);
            Assert.Equal("127.0.0.1", Find<IPTextBox.IPTextBox>(form, "m_iptxtBoxSystemManager").Text);
            Assert.Equal("224.0.0.254", Find<IPTextBox.IPTextBox>(form, "m_ipTextBoxMulticastEnd").Text);

            WriteConfig();
            // The dialog reloads by itself once config.ini is written, so the test pumps until the
            // port field shows 5000.
            Pump(() => Find<TextBox>(form, "m_txtBoxMediaGatewayPort").Text == "5000", 5000);
            Assert.Equal(new[] { "5000", "5002", "5003", "9000", "2000", "5004" },
                new[] { "m_txtBoxMediaGatewayPort", "m_txtBoxHttpPort", "m_txtBoxRTSPPort", "m_txtBoxSystemManagerPort", "m_txtBoxMulticastPort", "m_txtBoxSSLPort" }.Select(n => Find<TextBox>(form, n).Text));
            Assert.Equal("127.0.0.2", Find<IPTextBox.IPTextBox>(form, "m_iptxtBoxSystemManager").Text);
            Assert.Equal("230.0.0.1", Find<IPTextBox.IPTextBox>(form, "m_ipTextBoxMulticastStart").Text);
            // Index 1 is the first adapter, whose MAC is MGNIC1; the empty MGNIC2 selects "None"
            // at index 0.
            Assert.Equal(1, nic1.SelectedIndex);
            Assert.Equal(0, nic2.SelectedIndex);

            // With the registry set to English, MAX_LNG gives the English texts.
            form.SetLanguage(LANGUAGE_TYPE.MAX_LNG);
            Assert.Equal("OK", Find<Button>(form, "m_btnOK").Text);
            Assert.Equal("HTTP Port", Find<Label>(form, "m_lblHttpPort").Text);
        }

        [Fact]
        public void MediaGatewayValuesAreCheckedBeforeTheyAreGiven()
        {
            WriteConfig();
            MediaGatewayFormLanguage.SetLanguage(LANGUAGE_TYPE.ENGLISH);
            MediaGatewaySetupForm form = OpenMediaGateway();
            MediaGatewaySetupForm.MediaGatewayValues values = null;
            // With a valid config no message box appears, and the values match config.ini,
            // including the MAC for NIC1 and "" for NIC2.
            Assert.Null(CloseMessageBox(() => values = form.GetIPPortValue()));
            Assert.Equal(m_strMac, values.m_strMGAddress1);
            Assert.Equal("", values.m_strMGAddress2);
            Assert.Equal("5000", values.m_strMGPort);
            Assert.Equal("9000", values.m_strSystemManagerPort);
            Assert.Equal("127.0.0.2", values.m_strSMAddress);
            Assert.Equal("230.0.0.9", values.m_strMulticastEnd);

            Find<TextBox>(form, "m_txtBoxHttpPort").Text = "5001";
            // After the HTTP port is changed to 5001, GetIPPortValue shows the port message and
            // gives null.
            Assert.Equal(MediaGatewayFormLanguage.m_strConfirmPort, CloseMessageBox(() => values = form.GetIPPortValue()));
            Assert.Null(values);

            Find<IPTextBox.IPTextBox>(form, "m_ipTextBoxMulticastStart").Text = "240.0.0.1";
            Assert.Equal(MediaGatewayFormLanguage.m_strMulticastIPDClass, CloseMessageBox(() => values = form.GetIPPortValue()));
            Assert.Null(values);

            // 300 is above 255, so the System Manager address is refused.
            Find<IPTextBox.IPTextBox>(form, "m_iptxtBoxSystemManager").Text = "300.0.0.1";
            Assert.Equal(MediaGatewayFormLanguage.m_strInsertWrongIP, CloseMessageBox(() => values = form.GetIPPortValue()));
            Assert.Null(values);

            // Each failure reloads the fields from config.ini.
            Assert.Equal("127.0.0.2", Find<IPTextBox.IPTextBox>(form, "m_iptxtBoxSystemManager").Text);
        }

        [Fact]
        public void MediaGatewayApplyCallsBackAndRunningServiceLocksFields()
        {
            int nCalls = 0;
            MediaGatewaySetupForm form = OpenMediaGateway();
            form.RegCallbackFunc(() => { nCalls++; return true; });
            Button apply = Find<Button>(form, "m_btnApply");
            // Apply stays disabled until a field changes. A click calls the callback once and
            // disables Apply again.
            Assert.False(apply.Enabled);
            Find<TextBox>(form, "m_txtBoxHttpPort").Text = "6000";
            Assert.True(apply.Enabled);
            apply.PerformClick();
            Assert.Equal(1, nCalls);
            Assert.False(apply.Enabled);
            // While the service's status is Stopped, the fields stay editable.
            Assert.True(Find<ComboBox>(form, "m_comboBoxNIC1").Enabled);

            // With the status file reading Running, a dialog opened after this locks its fields
            // and its OK button.
            File.WriteAllText(Path.Combine(m_strServices, MediaGatewayService.m_strMediaGatewayService), "Running");
            MediaGatewaySetupForm locked = OpenMediaGateway();
            Assert.False(Find<ComboBox>(locked, "m_comboBoxNIC1").Enabled);
            Assert.False(Find<TextBox>(locked, "m_txtBoxMediaGatewayPort").Enabled);
            Assert.False(Find<Button>(locked, "m_btnOK").Enabled);
        }

        [Fact]
        public void SystemManagerDialogShowsChecksAndGivesItsPorts()
        {
            // The System Manager port comes from Mgmt\SMPort in the registry.
            SetReg("Mgmt", "SMPort", "8080");
            int nCalls = 0;
            using (SystemManagerSetupForm form = new SystemManagerSetupForm())
            {
                form.RegCallbackFunc(() => { nCalls++; return true; });
                form.Show();
                Pump(() => false, 300);
                TextBox port = Find<TextBox>(form, "m_txtBoxSystemManagerPort");
                TextBox ssl = Find<TextBox>(form, "m_txtBoxSSLPort");
                // GetValue joins the port and the SSL port with '#'; with SMSSLPort unset, the SSL
                // port is 9991.
                Assert.Equal("8080#9991", form.GetValue());
                Assert.True(port.Enabled);

                // An unset SSL port gives 9991 and tells the callback.
                form.InitUI();
                // InitUI with the SSL port unset has run the callback once; after SMSSLPort is
                // set, another InitUI does not run it.
                Assert.Equal(1, nCalls);
                SetReg("Mgmt", "SMSSLPort", "9443");
                form.InitUI();
                Assert.Equal(1, nCalls);
                Assert.Equal("8080#9443", form.GetValue());

                // Entering 0 or 70000 is refused, and each box goes back to its last value.
                port.Text = "0";
                Assert.Equal("8080", port.Text);
                ssl.Text = "70000";
                Assert.Equal("9443", ssl.Text);
                port.Text = "8181";
                Assert.Equal("8181#9443", form.GetValue());

                Find<Button>(form, "m_btnApply").PerformClick();
                Assert.Equal(2, nCalls);

                Find<Button>(form, "m_btnCancel").PerformClick();
                // Cancel restores the registered port 8080 and hides the form.
                Assert.Equal("8080", port.Text);
                Assert.False(form.Visible);
            }

            File.WriteAllText(Path.Combine(m_strServices, SytemManagerService.m_strSystemManager), "Running");
            using (SystemManagerSetupForm form = new SystemManagerSetupForm())
            {
                form.Show();
                Pump(() => false, 300);
                // A running service disables the port field and Apply, but Cancel stays usable.
                Assert.False(Find<TextBox>(form, "m_txtBoxSystemManagerPort").Enabled);
                Assert.False(Find<Button>(form, "m_btnApply").Enabled);
                Assert.True(Find<Button>(form, "m_btnCancel").Enabled);
            }
        }

        [Fact]
        public void IPTextBoxReadsBackAndChecksEachField()
        {
            using (IPTextBox.IPTextBox box = new IPTextBox.IPTextBox())
            {
                // Text round-trips four fields. Missing fields come back empty, so "10.1" reads
                // "10.1.." and "" reads "...". A field over 255 or an empty field makes IsValid
                // false.
                box.Text = "10.1.2.3";
                Assert.Equal("10.1.2.3", box.Text);
                Assert.True(box.IsValid());
                box.Text = "10.1.256.3";
                Assert.False(box.IsValid());
                box.Text = "10.1";
                Assert.Equal("10.1..", box.Text);
                box.Text = "";
                Assert.Equal("...", box.Text);
                Assert.False(box.IsValid());
            }
        }

        [Fact]
        public void IPTextBoxTypedByHandMovesOnDotsAndCapsFields()
        {
            MediaGatewaySetupForm form = OpenMediaGateway();
            // A unique title lets xdotool find this window by name.
            form.Text = "typing-" + Guid.NewGuid().ToString("N");
            IPTextBox.IPTextBox box = Find<IPTextBox.IPTextBox>(form, "m_iptxtBoxSystemManager");
            box.Text = "";
            Pump(() => false, 200);
            // Running through sh -c chains the search and the focus in one xdotool call; --sync
            // waits until the window exists and has focus. This needs an X display and xdotool.
            Process xdotool = Process.Start("sh", "-c \"xdotool search --sync --name " + form.Text + " windowfocus --sync\"");
            Pump(() => xdotool.HasExited, 5000);
            Find<TextBox>(box, "Box1").Focus();
            Pump(() => false, 200);

            xdotool = Process.Start("xdotool", "type --delay 40 10.300.3.4");
            Pump(() => xdotool.HasExited, 10000);
            Pump(() => box.Text == "10.255.3.4", 2000);
            Assert.Equal("10.255.3.4", box.Text);
        }
    }
}
