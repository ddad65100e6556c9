/*
 * Checks the rules the library's settings follow: which language each setup form picks from the
 * registry, how a config.ini value is looked up by section and key, and how an Updater registry
 * value reads when it is unset.
 */
using System.IO;
using CommonLib;
using ServiceClass.CALDAVIO;
using ServiceClass.CALDAVIO.MediaGateway;
using ServiceClass.CALDAVIO.SystemManager;
using Xunit;

namespace ServiceClass.Tests
{
    public class CommonLibRulesTests : TestEnv
    {
        [Fact]
        public void LanguageFollowsRegistryAndEachFormsFallback()
        {
            // The registry holds the enum's number, e.g. KOREAN is stored as 1.
            SetReg("COMMON", "Language", (int)LANGUAGE_TYPE.KOREAN);
            SystemManagerFormLanguage.SetLanguage(LANGUAGE_TYPE.UNKNOWN);
            Assert.Equal("포트", SystemManagerFormLanguage.m_strPort);
            Assert.Equal("확인", SystemManagerFormLanguage.m_strOK);

            SetReg("COMMON", "Language", (int)LANGUAGE_TYPE.ENGLISH);
            MediaGatewayFormLanguage.SetLanguage(LANGUAGE_TYPE.MAX_LNG);
            Assert.Equal("Apply", MediaGatewayFormLanguage.m_strApply);
            Assert.Equal("A port is used twice. Check the ports.", MediaGatewayFormLanguage.m_strConfirmPort);

            // Unset: the System Manager form falls back to English, the Media Gateway form to Korean.
            Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(Root + "\\COMMON");
            // Deleting COMMON removes Language, so each form takes its own fallback. The font
            // assert reads the language that the last SetLanguage call left in place.
            SystemManagerFormLanguage.SetLanguage(LANGUAGE_TYPE.UNKNOWN);
            Assert.Equal("Cancel", SystemManagerFormLanguage.m_strCancel);
            MediaGatewayFormLanguage.SetLanguage(LANGUAGE_TYPE.MAX_LNG);
            Assert.Equal("취소", MediaGatewayFormLanguage.m_strCancel);
            Assert.Equal("올바른 IP 주소를 입력하세요.", MediaGatewayFormLanguage.m_strInsertWrongIP);
            Assert.Equal("맑은 고딕", CommUtil.GetDefaultFont());
        }

        [Fact]
        public void IniValueComesFromCommonSectionElseDefault()
        {
            string strPath = Dir("mg");
            // MediaGateway\Path is not registered yet, so GetValue returns the default without
            // reading any file.
            Assert.Equal("4510", MediaGatewaySetupForm.GetMediaGatewayIniValue("MGPort", "4510"));

            SetReg("MediaGateway", "Path", strPath);
            // The folder has no config.ini yet; the read throws, the error is caught and the
            // default comes back.
            Assert.Equal("4510", MediaGatewaySetupForm.GetMediaGatewayIniValue("MGPort", "4510"));

            // Only [COMMON] is read. MGPort=1111 under [MEDIAGATEWAY] is skipped, the spaces
            // around "=" are trimmed to give "5000", and HttpPort exists only in the skipped
            // section, so its default 4512 is returned.
            File.WriteAllText(Path.Combine(strPath, "config.ini"), "[MEDIAGATEWAY]\nMGPort=1111\nHttpPort=2222\n[COMMON]\nMGPort = 5000\n");
            Assert.Equal("5000", MediaGatewaySetupForm.GetMediaGatewayIniValue("MGPort", "4510"));
            Assert.Equal("4512", MediaGatewaySetupForm.GetMediaGatewayIniValue("HttpPort", "4512"));
        }

        [Fact]
        public void UpdaterRegValueIsTextOrEmpty()
        {
            // An unset value gives "", not the "No Value" text that GetRegValue leaves in its out
            // string.
            Assert.Equal("", CALDAVIOUpdateClass.GetUpdaterRegValue("HTTPIP"));
            SetReg("Updater", "HTTPIP", "127.0.0.1:8000");
            Assert.Equal("127.0.0.1:8000", CALDAVIOUpdateClass.GetUpdaterRegValue("HTTPIP"));
        }
    }
}
