/*
 * Edits the System Manager's plain and SSL port numbers, which start from the Mgmt\SMPort and
 * Mgmt\SMSSLPort registry values. The constructor builds the controls, loads the values through
 * InitUI, then relabels and realigns the controls in SetLanguage. Key filters allow only digits,
 * and checks on each text change keep both boxes in range. When shown, the form locks editing
 * while the service is running or starting. Apply fires the registered callback, and GetValue
 * returns both ports as one string.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CommonLib;

namespace ServiceClass.CALDAVIO.SystemManager
{
    public partial class SystemManagerSetupForm : Form
    {
        /// <summary>
        /// Callback discards the returned bool.
        /// </summary>
        public delegate bool Callback_Apply();

        public SystemManagerSetupForm()
        {
            InitializeComponent();
            InitUI();
            // InitUI runs before any callback can be registered, so here a missing SSL port only
            // fills in 9991.
            SetLanguage(LANGUAGE_TYPE.KOREAN);
        }

        private Callback_Apply D_CallbackFunc = null;
        public void RegCallbackFunc(Callback_Apply func)
        {
            this.D_CallbackFunc = func;
        }
        private void Callback()
        {
            if (this.D_CallbackFunc != null) 
            {
                this.D_CallbackFunc();
            }
        }

        private void txtBoxSystemManagerPort_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Blocks every typed key except digits and backspace.
            if (!char.IsDigit(e.KeyChar) && e.KeyChar != '\b')
            {
                e.Handled = true;
            }
        }

        public void InitUI()
        {
            string str = "";
            CommUtil.GetRegValue("Mgmt\\SMPort", ref str);
            // GetRegValue reports an absent value as "No Value", which is shown here as an empty
            // box.
            if (str.Equals("No Value")) str = "";
            this.m_txtBoxSystemManagerPort.Text = str;

            CommUtil.GetRegValue("Mgmt\\SMSSLPort", ref str);
            // An absent SSL port shows 9991 and invokes the registered callback.
            if (str.Equals("No Value"))
            {                
                str = "9991";
                Callback();
            }
            this.m_txtBoxSSLPort.Text = str;
        }

        private void txtBoxSystemManagerPort_TextChanged(object sender, EventArgs e)
        {
            string Value = null;
            CommUtil.GetRegValue("Mgmt\\SMPort", ref Value);
            if (Value.Equals("No Value")) Value = "";

            if (this.m_txtBoxSystemManagerPort.Text.Equals(""))
            {              
                return;
            }

            else if (this.m_txtBoxSystemManagerPort.Text.Equals("0"))
            {                
                // A lone "0" is replaced by the stored port, e.g. "9999"; an empty box is left
                // alone.
                this.m_txtBoxSystemManagerPort.Text = Value;
                return;
            }

            int number = 0;
            // Only parsed values over 65535 revert, e.g. "70000" becomes the stored port; digit
            // strings too long for int fail TryParse and stay as typed.
            if (int.TryParse(this.m_txtBoxSystemManagerPort.Text, out number))
            {
                if (number > 65535)
                {                   
                    this.m_txtBoxSystemManagerPort.Text = Value;
                }                
            }         
        }

        public void SetLanguage(LANGUAGE_TYPE Lng)
        {
            SystemManagerFormLanguage.SetLanguage(Lng);
            string DefFont = CommUtil.GetDefaultFont();           
            this.Font = new Font(DefFont, 9, FontStyle.Regular, GraphicsUnit.Point, ((byte)(129)));

            m_lblPort.Text = SystemManagerFormLanguage.m_strPort;
            m_lblSSLPort.Text = SystemManagerFormLanguage.m_strPort;
            m_lblSystemManager.Text = SystemManagerFormLanguage.m_strSystemManager;
            // Places the port box 10 pixels right of the translated Port label, e.g. X 12 plus
            // width 30 gives 52; the heading and the SSL box are then aligned to that X.
            m_txtBoxSystemManagerPort.Location = new Point(m_lblPort.Location.X + m_lblPort.Width + 10, m_txtBoxSystemManagerPort.Location.Y);
            m_lblSystemManager.Location = new Point(m_txtBoxSystemManagerPort.Location.X, m_lblSystemManager.Location.Y);
            m_txtBoxSSLPort.Location = new Point(m_txtBoxSystemManagerPort.Location.X, m_txtBoxSSLPort.Location.Y);

            this.m_btnOK.Text = SystemManagerFormLanguage.m_strOK;
            this.m_btnCancel.Text = SystemManagerFormLanguage.m_strCancel;
            this.m_btnApply.Text = SystemManagerFormLanguage.m_strApply;
        }

        public string GetValue() 
        {
            // Joins the ports with '#', e.g. "9999#9991", or "#9991" when the first box is empty.
            return this.m_txtBoxSystemManagerPort.Text + "#" + this.m_txtBoxSSLPort.Text;
        }

        public void ChangeEnable(bool value) 
        {
            if (this.m_txtBoxSystemManagerPort.Enabled != value)
            {
                this.m_txtBoxSystemManagerPort.Enabled = value;
            }

            if (this.m_txtBoxSSLPort.Enabled != value)
            {
                this.m_txtBoxSSLPort.Enabled = value;
            }

            // Cancel is never disabled, so a locked dialog can still be closed.
            this.m_btnApply.Enabled = value;
            this.m_btnOK.Enabled = value;
        }

        #region Button Handler
        private void m_btnCancel_Click(object sender, EventArgs e)
        {
            // Reloads the registry values before closing, which discards edits; a missing SSL port
            // invokes the callback here too.
            InitUI();
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void m_btnApply_Click(object sender, EventArgs e)
        {
            // Only invokes the callback; the form stays open, and OK does not call it.
            Callback();
        }

        private void m_btnOK_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
        #endregion

        private void SystemManagerSetupForm_Shown(object sender, EventArgs e)
        {
            // Editing is locked when the service reports Running or StartPending.
            if (SystemControl.GetStatusWin32Service(SytemManagerService.m_strSystemManager) == System.ServiceProcess.ServiceControllerStatus.Running || 
                SystemControl.GetStatusWin32Service(SytemManagerService.m_strSystemManager) == System.ServiceProcess.ServiceControllerStatus.StartPending)
            {
                ChangeEnable(false);
            }
            else
            {
                ChangeEnable(true);
            }
        }

        private void TxtBoxSSLPort_Keypress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsDigit(e.KeyChar) && e.KeyChar != '\b')
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Same checks as the System Manager box, but a rejected entry reverts to the stored
        /// Mgmt\SMSSLPort value.
        /// </summary>
        private void TxtBoxSSLPoprt_TextChanged(object sender, EventArgs e)
        {
            string Value = null;
            CommUtil.GetRegValue("Mgmt\\SMSSLPort", ref Value);
            if (Value.Equals("No Value")) Value = "";

            if (this.m_txtBoxSSLPort.Text.Equals(""))
            {
                return;
            }

            else if (this.m_txtBoxSSLPort.Text.Equals("0"))
            {
                this.m_txtBoxSSLPort.Text = Value;
                return;
            }

            int number = 0;
            if (int.TryParse(this.m_txtBoxSSLPort.Text, out number))
            {
                if (number > 65535)
                {
                    this.m_txtBoxSSLPort.Text = Value;
                }
            }
        }
    }
}
