using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ServiceClass.Updater;
using Xunit;

namespace ServiceClass.Tests
{
    public class UpdateTests : TestEnv
    {
        /// <summary>
        /// Server-relative folder where the tests place CALDAVIO's patch files for the updater to
        /// fetch.
        /// </summary>
        const string CALDAVIO_DIR = "Windows/CALDAVIO/Pro/Public/None";
        readonly string m_strServer;
        readonly string m_strDB;
        /// <summary>
        /// Kept so Dispose can restore it after a test changes the current directory.
        /// </summary>
        readonly string m_strOldCurrent = Environment.CurrentDirectory;
        readonly List<UpdaterMsgObject> m_lstMsg = new List<UpdaterMsgObject>();
        FileServer m_server;

        public UpdateTests()
        {
            m_strServer = Dir("server");
            m_strDB = Dir("db");
            Directory.CreateDirectory(Path.Combine(m_strServer, CALDAVIO_DIR));
            Directory.CreateDirectory(Path.Combine(m_strServer, "Sample"));
            m_server = new FileServer(m_strServer);
            SetReg("Updater", "HTTPIP", "127.0.0.1:" + m_server.m_nPort);
            SetReg("COMMON", "DBPath", m_strDB);
            SetReg("ServiceManager\\CALDAVIO", "Version", "v1.0.0.0_20260101");
            File.WriteAllText(Path.Combine(m_strServer, CALDAVIO_DIR, "PatchFileInfo.xml"),
                "<PatchFileInfo><FileInfo><ModelTitle>CALDAVIO</ModelTitle><Version>v1.0.0.1_20261214</Version><PatchFileName>CALDAVIO_Patch.exe</PatchFileName></FileInfo></PatchFileInfo>");
            PutPatch(Path.Combine(m_strServer, CALDAVIO_DIR, "CALDAVIO_Patch.exe"), 0);
        }

        public override void Dispose()
        {
            // The server is shut before TestEnv deletes its folder.
            m_server.Dispose();
            Environment.CurrentDirectory = m_strOldCurrent;
            base.Dispose();
        }

        static void PutPatch(string strPath, int nPadding)
        {
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Patch.exe"), strPath);
            using (FileStream stream = new FileStream(strPath, FileMode.Append))
                stream.Write(new byte[nPadding], 0, nPadding);
        }

        /// <summary>
        /// Registers component "sample" (Mono keeps registry key names in lower case) whose updates
        /// come from the server's Sample folder.
        /// </summary>
        void RegisterSample()
        {
            string strXml = Path.Combine(m_strDir, "UpdaterInfo.xml");
            File.WriteAllText(strXml, "<UpdaterInfoXml><UpdateURL>http://127.0.0.1:" + m_server.m_nPort + "/Sample</UpdateURL>"
                + "<PathFileInfoName>PatchFileInfo.xml</PathFileInfoName><DisplayAppName>Sample App</DisplayAppName></UpdaterInfoXml>");
            SetReg("ServiceManager\\sample", "UpdateXMLPath", strXml);
            SetReg("ServiceManager\\sample", "Version", "v1.0.0.0_001");
            SetReg("ServiceManager\\sample", "DisplayVersion", "1.0.0");
            // Unlike CALDAVIO's file, this one has no FileInfo wrapper, so both layouts get
            // exercised.
            File.WriteAllText(Path.Combine(m_strServer, "Sample", "PatchFileInfo.xml"),
                "<PatchFileInfo><ModelTitle>Sample</ModelTitle><Version>v1.0.0.1_001</Version><DisplayVersion>1.0.1</DisplayVersion><PatchFileName>Sample_Patch.exe</PatchFileName></PatchFileInfo>");
            PutPatch(Path.Combine(m_strServer, "Sample", "Sample_Patch.exe"), 0);
        }

        UpdaterApplication Update(params string[] models)
        {
            UpdaterApplication app = new UpdaterApplication();
            // Every message is kept in order, so tests read the last one as the final result.
            app.Register_Callback(m => m_lstMsg.Add(m));
            app.m_lstTargetUpdateModel.AddRange(models);
            app.DoUpdate();
            return app;
        }

        static string WaitForRecord(string strFolder)
        {
            string strRecord = Path.Combine(strFolder, "PatchRan.txt");
            WaitFor(() => File.Exists(strRecord), 10000);
            // The short pause gives the patch time to finish writing; if the record never appears,
            // ReadAllText throws and the test fails.
            Thread.Sleep(200);
            return File.ReadAllText(strRecord);
        }

        [Fact]
        public void CaldavioUpdateDownloadsAndStartsThePatch()
        {
            UpdaterApplication app = Update("CALDAVIO");

            Assert.Equal(UPDATER_RES_CODE.NOERROR, m_lstMsg[m_lstMsg.Count - 1].m_nCode);
            Assert.Contains(m_lstMsg, m => m.m_nCode == UPDATER_RES_CODE.NOTIC_PROGRESS_DOWNLOAD && m.m_strAppName == "CALDAVIO");
            // The flag stays set after the patch has been started.
            Assert.True(app.m_bUpdating);
            Assert.True(File.Exists(Path.Combine(m_strDB, "PatchFileInfo.xml")));
            Assert.Equal("ran: Auto", WaitForRecord(m_strDB).Trim());
            string strStatus = "";
            // Starting the patch is expected to leave Start in Updater\UpdateStatus.
            CommonLib.CommUtil.GetRegValue("Updater\\UpdateStatus", ref strStatus);
            Assert.Equal("Start", strStatus);
        }

        [Fact]
        public void CaldavioUpdateReportsLatestAndNetworkError()
        {
            SetReg("ServiceManager\\CALDAVIO", "Version", "v1.0.0.1_20261214");
            // With the installed version equal to the served one, nothing is downloaded and the
            // flag stays clear.
            Assert.False(Update("CALDAVIO").m_bUpdating);
            Assert.Equal(UPDATER_RES_CODE.ALREADY_INSTALLED_LASTEST_VER, m_lstMsg[0].m_nCode);

            // Nothing listens on a fresh free port, so the download fails; index 1 assumes the
            // first run sent a single message.
            SetReg("Updater", "HTTPIP", "127.0.0.1:" + FreePort());
            Update("CALDAVIO");
            Assert.Equal(UPDATER_RES_CODE.NETWORK_ERROR, m_lstMsg[1].m_nCode);
            Assert.False(File.Exists(Path.Combine(m_strDB, "PatchRan.txt")));
        }

        [Fact]
        public void ComponentUpdateDownloadsIntoItsFolderAndStartsThePatch()
        {
            RegisterSample();
            // CALDAVIO's own version is newer than the component's patch: only the component's counts.
            SetReg("ServiceManager\\CALDAVIO", "Version", "v9.0.0.0_999");
            // The component's download folder is expected under the current directory, named after
            // the model.
            Environment.CurrentDirectory = Dir("current");

            Update("sample");

            Assert.Equal(UPDATER_RES_CODE.NOERROR, m_lstMsg[m_lstMsg.Count - 1].m_nCode);
            Assert.Contains(m_lstMsg, m => m.m_nCode == UPDATER_RES_CODE.NOTIC_PROGRESS_DOWNLOAD && m.m_strAppName == "sample");
            Assert.True(File.Exists(Path.Combine(m_strDir, "current", "sample", "PatchFileInfo.xml")));
            Assert.Equal("ran:", WaitForRecord(Path.Combine(m_strDir, "current", "sample")).Trim());
        }

        [Fact]
        public void InstalledUpdatersListCaldavioFirstThenNamedComponents()
        {
            RegisterSample();
            // A component with only a Version value and no updater descriptor is expected to be
            // left out of the list.
            SetReg("ServiceManager\\Unnamed", "Version", "v1.0.0.0_001");

            List<ApplicationUpdateInfo> updaters = SystemControl.GetInstalledUpdater();

            Assert.Equal(new[] { "CALDAVIO", "sample" }, updaters.ConvertAll(u => u.GetModelName));
            Assert.Equal("v1.0.0.0_20260101", updaters[0].GetVersion());
            Assert.Equal("Sample App", updaters[1].GetDisplayedName);
            Assert.Equal("v1.0.0.0_001", updaters[1].GetVersion());
            Assert.Equal("1.0.0", updaters[1].GetDisplayVersion());
        }

        [Fact]
        public void StopFileDownloadEndsTheDownloadAndRemovesThePartialFile()
        {
            File.Delete(Path.Combine(m_strServer, CALDAVIO_DIR, "CALDAVIO_Patch.exe"));
            PutPatch(Path.Combine(m_strServer, CALDAVIO_DIR, "CALDAVIO_Patch.exe"), 4 * 1024 * 1024);
            UpdaterApplication app = new UpdaterApplication();
            // The first progress message stops the download, so exactly one is expected and the
            // final message is not NOERROR.
            app.Register_Callback(m =>
            {
                m_lstMsg.Add(m);
                if (m.m_nCode == UPDATER_RES_CODE.NOTIC_PROGRESS_DOWNLOAD)
                    app.StopFileDownload();
            });
            app.m_lstTargetUpdateModel.Add("CALDAVIO");
            app.DoUpdate();

            Assert.Single(m_lstMsg, m => m.m_nCode == UPDATER_RES_CODE.NOTIC_PROGRESS_DOWNLOAD);
            Assert.NotEqual(UPDATER_RES_CODE.NOERROR, m_lstMsg[m_lstMsg.Count - 1].m_nCode);
            // The partially written patch must be gone from the db folder once the download is
            // stopped.
            Assert.False(File.Exists(Path.Combine(m_strDB, "CALDAVIO_Patch.exe")));
            Assert.False(app.m_bUpdating);
        }
    }
}
