/*
 * Tests listing, starting, stopping and watching services through SystemControl and the service
 * classes. Each installed service is a file in the folder named by SERVICES_DIR holding its status
 * text: Install writes it and State reads it back, so a test sets up state and checks effects
 * through these files. Register writes component Sample's XML descriptor and records its path and
 * installed folder in the registry. TestEnv's constructor runs first, so every test starts from an
 * empty registry root and a fresh temp folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.ServiceProcess;
using System.Threading;
using ServiceClass.CALDAVIO.MediaGateway;
using ServiceClass.CALDAVIO.SystemManager;
using Xunit;

namespace ServiceClass.Tests
{
    public class ServiceTests : TestEnv
    {
        readonly string m_strServices;
        readonly string m_strInstalled;

        public ServiceTests()
        {
            m_strServices = Dir("services");
            m_strInstalled = Dir("installed");
            // The variable is process-wide and points at this test's folder, which is why test
            // parallelization is disabled.
            Environment.SetEnvironmentVariable("SERVICES_DIR", m_strServices);
        }

        /// <summary>
        /// Calling it again overwrites the status, which the watchdog tests use to stop a service
        /// from outside.
        /// </summary>
        void Install(string strService, string strStatus = "Stopped")
        {
            File.WriteAllText(Path.Combine(m_strServices, strService), strStatus);
        }

        string State(string strService)
        {
            return File.ReadAllText(Path.Combine(m_strServices, strService));
        }

        /// <summary>
        /// Registers component "Sample" with a descriptor holding the given entries.
        /// </summary>
        void Register(string strEntries)
        {
            string strXml = Path.Combine(m_strInstalled, "ServiceInfo.xml");
            File.WriteAllText(strXml, "<ServiceManagerInfoXml><ModelName>Sample</ModelName>" + strEntries + "</ServiceManagerInfoXml>");
            // Relative paths in the descriptor, such as FilePath and SetupExePath, are looked up
            // in the folder given by InstalledPath.
            SetReg("ServiceManager\\Sample", "ServiceXMLPath", strXml);
            SetReg("ServiceManager\\Sample", "InstalledPath", m_strInstalled);
        }

        [Fact]
        public void InstalledServicesListCaldavioFirstThenEachWatchService()
        {
            // tsm_mgmt_srv and MediaGatewayService are installed here so they are listed first,
            // before the descriptor's services in descriptor order.
            Install("tsm_mgmt_srv");
            Install("MediaGatewayService");
            Install("SampleA");
            Install("SampleB");
            Register("<WatchServices><ServiceName>SampleA</ServiceName><ServiceDisplayName>Sample A</ServiceDisplayName><ShowServiceNameToUser>true</ShowServiceNameToUser></WatchServices>"
                + "<WatchServices><ServiceName>SampleB</ServiceName><ServiceDisplayName>Sample B</ServiceDisplayName><WaitTime>3000</WaitTime></WatchServices>");

            List<BaseServiceClass> services = SystemControl.GetInstalledServices();

            Assert.Equal(new[] { "tsm_mgmt_srv", "MediaGatewayService", "SampleA", "SampleB" }, services.ConvertAll(s => s.GetServiceName));
            Assert.Equal("Sample A", services[2].GetServiceDisplayName);
            // The descriptor's ShowServiceNameToUser reaches the service.
            Assert.True(services[2].IsShowlist);
            // SampleB has no ShowServiceNameToUser entry, so it is expected to be false.
            Assert.False(services[3].IsShowlist);

            // With tsm_mgmt_srv's file gone it is no longer listed, so MediaGatewayService moves
            // to the front.
            File.Delete(Path.Combine(m_strServices, "tsm_mgmt_srv"));
            Assert.Equal("MediaGatewayService", SystemControl.GetInstalledServices()[0].GetServiceName);
        }

        [Fact]
        public void ExeClassGivesEachWatchProcessAndWhetherItRuns()
        {
            Register("<WatchServices><ServiceName>SampleA</ServiceName></WatchServices>"
                + "<WatchProcess><FilePath>svcworker.exe</FilePath><DisplayFileName>Worker</DisplayFileName></WatchProcess>"
                + "<WatchProcess><FilePath>svcidle.exe</FilePath><DisplayFileName>Idle</DisplayFileName></WatchProcess>");
            string strWorker = Path.Combine(m_strInstalled, "svcworker");
            // A copy of sleep named svcworker gives a process matching the descriptor's
            // svcworker.exe; Idle has no file and never runs.
            File.Copy("/bin/sleep", strWorker);

            List<BaseExeClass> exes = SystemControl.GetExeClass("Sample");
            Assert.Equal(new[] { "Worker", "Idle" }, exes.ConvertAll(e => e.GetFileName));
            Assert.False(exes[0].IsRunningExe);

            // The argument keeps the process alive for 30 seconds; Kill and WaitForExit make sure
            // it has gone before the final check.
            using (Process worker = Process.Start(strWorker, "30"))
            {
                Assert.True(exes[0].IsRunningExe);
                Assert.False(exes[1].IsRunningExe);
                worker.Kill();
                worker.WaitForExit();
            }
            Assert.False(exes[0].IsRunningExe);
        }

        [Fact]
        public void CommonServiceStartsStopsAndReportsStatus()
        {
            Install("SampleA");
            Install("SampleB");
            // SampleA gives only a name while SampleB adds ServiceFileName and WaitTime, so the
            // loop below covers both descriptor forms.
            Register("<WatchServices><ServiceName>SampleA</ServiceName></WatchServices>"
                + "<WatchServices><ServiceName>SampleB</ServiceName><ServiceFileName>sampleb.exe</ServiceFileName><WaitTime>3000</WaitTime></WatchServices>");
            List<BaseServiceClass> services = SystemControl.GetInstalledServices();

            foreach (BaseServiceClass service in services)
            {
                Assert.Equal(ServiceControllerStatus.Stopped, service.GetServiceStatus());
                Assert.True(service.StartService());
                Assert.Equal(ServiceControllerStatus.Running, service.GetServiceStatus());
                Assert.True(service.StopService());
                // The status file is checked as well as the reported status, to show the stop
                // reached the installed service.
                Assert.Equal("Stopped", State(service.GetServiceName));
            }
            // A name with no status file is not valid, and starting it fails instead of throwing.
            Assert.False(SystemControl.isValidName("Missing"));
            Assert.False(SystemControl.StartWin32Service("Missing"));
        }

        [Fact]
        public void MediaGatewayAndWatchServiceStartAndStop()
        {
            string strPath = Dir("mg");
            SetReg("MediaGateway", "Path", strPath);
            Install(MediaGatewayService.m_strMediaGatewayService);
            Install("CALDAVIO Watch Services Manager");

            MediaGatewayService mg = new MediaGatewayService();
            Assert.True(mg.StartService());
            // Starting the MediaGateway is expected to write StartService.ini into the folder from
            // the MediaGateway\Path registry value.
            Assert.True(File.Exists(Path.Combine(strPath, "StartService.ini")));
            Assert.Equal(ServiceControllerStatus.Running, mg.GetServiceStatus());
            Assert.True(mg.StopService());
            Assert.Equal(ServiceControllerStatus.Stopped, mg.GetServiceStatus());

            WatchService.WatchService watch = new WatchService.WatchService();
            // The watch service's start and stop return nothing, so only its status before and
            // after is checked.
            watch.StartService();
            Assert.Equal(ServiceControllerStatus.Running, watch.GetServiceStatus());
            watch.StopService();
            Assert.Equal(ServiceControllerStatus.Stopped, watch.GetServiceStatus());
        }

        [Fact]
        public void SystemManagerStartsItsDependenciesAndIsRunningOnlyWhileItsWebAnswers()
        {
            Install("postgresql-x64-12");
            Install("postgresql-x64-13");
            Install("ActiveMQ");
            Install(SytemManagerService.m_strSystemManager);
            // A free port is stored as Mgmt\SMPort so the web check below can be answered on it.
            int nPort = FreePort();
            SetReg("Mgmt", "SMPort", nPort.ToString());

            SytemManagerService sm = new SytemManagerService();
            Assert.True(sm.StartService());
            Assert.Equal("Running", State("postgresql-x64-13"));
            // Both PostgreSQL versions are installed, but only the -13 service is expected to be
            // started.
            Assert.Equal("Stopped", State("postgresql-x64-12"));
            Assert.Equal("Running", State("ActiveMQ"));
            // The process is started but its web endpoint does not answer yet, so the status stays
            // StartPending.
            Assert.Equal(ServiceControllerStatus.StartPending, sm.GetServiceStatus());

            // The web port is Mgmt\SMPort, and 9999 while that is unset.
            foreach (int nWebPort in new[] { nPort, 9999 })
            {
                if (nWebPort == 9999)
                    Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(Root + "\\Mgmt");
                using (HttpListener web = new HttpListener())
                {
                    web.Prefixes.Add("http://127.0.0.1:" + nWebPort + "/V1/report/");
                    web.Start();
                    // The listener answers a single request with 200; the status is read inside
                    // the using block, while the listener is still open.
                    web.BeginGetContext(r => { HttpListenerContext c = web.EndGetContext(r); c.Response.StatusCode = 200; c.Response.Close(); }, null);
                    Assert.Equal(ServiceControllerStatus.Running, sm.GetServiceStatus());
                }
            }

            Assert.True(sm.StopService());
            Assert.Equal(ServiceControllerStatus.Stopped, sm.GetServiceStatus());
        }

        [Fact]
        public void WatchdogRestartsAServiceStoppedFromOutside()
        {
            // The service starts as running, and rewriting its file to Stopped afterwards stands
            // for a stop from outside that the watchdog must undo within 8 seconds.
            Install("SampleA", "Running");
            Register("<WatchServices><ServiceName>SampleA</ServiceName></WatchServices>");
            BaseServiceClass service = SystemControl.GetInstalledServices()[0];

            service.StartWatchService();
            Install("SampleA", "Stopped");
            Assert.True(WaitFor(() => State("SampleA") == "Running", 8000));
            // Release stops the watchdog so it does not outlive the test.
            service.Release();
        }

        [Fact]
        public void MediaGatewayFollowsTheStartServiceFile()
        {
            string strPath = Dir("mg");
            string strIni = Path.Combine(strPath, "StartService.ini");
            SetReg("MediaGateway", "Path", strPath);
            Install(MediaGatewayService.m_strMediaGatewayService, "Running");

            MediaGatewayService mg = new MediaGatewayService();
            mg.StartStartFileSysWather();
            // Starting the watcher without StartService.ini present stops the running service.
            Assert.Equal("Stopped", State(MediaGatewayService.m_strMediaGatewayService));

            // Creating the file starts the service again.
            File.WriteAllText(strIni, "");
            Assert.True(WaitFor(() => State(MediaGatewayService.m_strMediaGatewayService) == "Running", 5000));
            // Its watchdog runs too: a stop from outside is undone.
            Install(MediaGatewayService.m_strMediaGatewayService, "Stopped");
            Assert.True(WaitFor(() => State(MediaGatewayService.m_strMediaGatewayService) == "Running", 8000));

            File.Delete(strIni);
            Assert.True(WaitFor(() => State(MediaGatewayService.m_strMediaGatewayService) == "Stopped", 5000));
            // After six more seconds the service must still be stopped, so the watchdog does not
            // restart it once the file is gone.
            Thread.Sleep(6000);
            Assert.Equal("Stopped", State(MediaGatewayService.m_strMediaGatewayService));
            mg.Release();
        }

        [Fact]
        public void SetupDialogStartsTheDescriptorsProgram()
        {
            string strRan = Path.Combine(m_strInstalled, "ran.txt");
            // The script creates ran.txt, so the file's presence shows the descriptor's
            // SetupExePath was run from the installed folder.
            File.WriteAllText(Path.Combine(m_strInstalled, "setup.sh"), "#!/bin/sh\ntouch '" + strRan + "'\n");
            Process.Start("chmod", "+x " + Path.Combine(m_strInstalled, "setup.sh")).WaitForExit();
            Register("<WatchServices><ServiceName>SampleA</ServiceName><SetupExePath>setup.sh</SetupExePath></WatchServices>");

            Assert.True(SystemControl.GetInstalledServices()[0].ExecuteSetupDialog());
            // The program may still be running when the call returns, hence the wait of up to 5
            // seconds.
            Assert.True(WaitFor(() => File.Exists(strRan), 5000));
        }
    }
}
