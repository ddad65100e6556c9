/*
 * Abstract base for a watched Windows service entry. The constructor sets up a 5-second
 * System.Timers.Timer. On each tick the timer is stopped, the subclass's HandleWathchdogTimer runs
 * while m_bEnable is true, and the timer is started again, so checks never overlap even when one
 * takes longer than the interval. StartWatchService and StopWatchService turn the checks on and
 * off. Release disposes the timer and then lets the subclass free its own resources.
 */
using System;
using System.Windows.Forms;
using System.Timers;
using System.ServiceProcess;
using System.Threading;

namespace ServiceClass
{
    public abstract class BaseServiceClass
    {
        protected String m_strServiceName = "";
        protected String m_strServiceDisplayName = "";
        protected string m_StrServiceFileName = "";
        protected string m_strServiceSetupFormPath = "";
        protected bool m_bShow = true;

        protected System.Timers.Timer m_watchTimer;

        /// <summary>
        /// Public switch read on every tick; when it is false the timer keeps running but the check
        /// is skipped.
        /// </summary>
        public bool m_bEnable = true;


        protected abstract void ReleaseService();

        private BaseServiceClass() 
        {}
        public BaseServiceClass(string serviceName, string serviceDisplayName, string serviceFileName, string serviceSetupFormPath)
        {
            this.m_strServiceName = serviceName;
            this.m_strServiceDisplayName = serviceDisplayName;
            this.m_StrServiceFileName = serviceFileName;
            this.m_strServiceSetupFormPath = serviceSetupFormPath;

            m_watchTimer = new System.Timers.Timer();
            m_watchTimer.Interval = 5 * 1000;
            m_watchTimer.Elapsed += new ElapsedEventHandler(m_watchTimer_Elapsed);

        }

        /// <summary>
        /// Covers objects that are collected without Release; after Release the field is null and
        /// this does nothing.
        /// </summary>
        ~BaseServiceClass()
        {
            if (m_watchTimer != null)
            {
                m_watchTimer.Stop();
                m_watchTimer.Dispose();
                m_watchTimer = null;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. Exceptions from the subclass are swallowed so that one
        /// failed check does not stop later ones.
        /// </summary>
        private void m_watchTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (m_watchTimer != null)
            {
                m_watchTimer.Stop();
            }

            try
            {
                if (this.m_bEnable)
                    HandleWathchdogTimer();
            }
            catch
            {

            }
            finally
            {
                // Release sets the field to null, so a tick that finishes after Release does not
                // start the timer again.
                if (m_watchTimer != null)
                {
                    m_watchTimer.Interval = 5 * 1000;
                    m_watchTimer.Start();
                }
            }

        }

        public String GetServiceName
        { get { return m_strServiceName; } }


        public String GetServiceDisplayName
        { get { return m_strServiceDisplayName; } }

        public bool IsShowlist
        { get { return m_bShow; } }

        /// <summary>
        /// Valid only before Release, which leaves m_watchTimer null.
        /// </summary>
        public void StartWatchService()
        {
            m_watchTimer.Start();
        }

        public void StopWatchService()
        {
            m_watchTimer.Stop();
        }

        public void Release()
        {
            if (m_watchTimer != null)
            {
                m_watchTimer.Stop();
                m_watchTimer.Dispose();
                m_watchTimer = null;
            }

            ReleaseService();
        }


        public abstract bool ReadXMLFile();
        public abstract bool StartService();
        public abstract bool StopService();
        public abstract void HandleWathchdogTimer();
        public abstract ServiceControllerStatus GetServiceStatus();

        public abstract bool DoWhenServiceManagerLoad();
        public abstract bool DoWhenServiceManagerClosed();

        public abstract bool ExecuteSetupDialog();
    }

}
