/*
 * Checks an HTTP update server for a newer CALDAVIO release, downloads the patch installer and
 * starts it. The server host comes from the registry, and files are saved to the folder returned
 * by CommUtil.GetDBPath. The expected call order is CheckHTTPServer, which saves
 * PatchFileInfo.xml, then HTTPFileDownload, then ExecutePathFile; the last two read that saved XML
 * again from disk. The field m_bFiledown is shared by all of them: the downloads set it,
 * StopFileDown or a download error clears it, the read loops run only while it is set, and
 * ExecutePathFile refuses to run once it is cleared. Progress is reported through the registered
 * callback.
 */
using System;
using System.IO;
using System.Xml;
using Microsoft.Win32;
using CommonLib;


namespace ServiceClass.CALDAVIO
{
    public class CALDAVIOUpdateClass
    {
        /// <summary>
        /// Chunk size of 32768 bytes, used by both download loops.
        /// </summary>
        private int BUFFER = 32 * 1024;

        private String m_strRegUpdaterServer = "HTTPIP";
        private string m_strPatchFileInfo = "PatchFileInfo.xml";

        private String m_strUpdaterServer = "";
        private String m_strDownloadDir = "";
        private string m_strUpdateURL = "";
        /// <summary>
        /// The only stop signal: the download loops check it before each read, and it also decides
        /// whether a download counts as complete.
        /// </summary>
        private bool m_bFiledown = false;

        UpdaterMsgCallback D_MsgCallback = null;

        public CALDAVIOUpdateClass()
        {
            // Yields an empty host when the registry value is missing, because GetUpdaterRegValue
            // returns "" in that case.
            m_strUpdaterServer = GetUpdaterRegValue(m_strRegUpdaterServer);
            m_strDownloadDir = CommUtil.GetDBPath();
            // The URL ends with a slash, so HTTPFileDownload appends the file name directly.
            m_strUpdateURL = "http://" + m_strUpdaterServer + "/Windows/CALDAVIO/Pro/Public/None/";
        }

        ~CALDAVIOUpdateClass()
        {
        }

        /********************************
         * public method
         *********************************/

        public void StopFileDown()
        {
            // Only clears the flag; a loop that is blocked in Read notices it after that read
            // returns or after its 5 second read timeout.
            m_bFiledown = false;
        }

        public void RegisterCallback(UpdaterMsgCallback func)
        {
            // Holds a single callback; registering again replaces the previous one.
            D_MsgCallback = func;
        }

        private void CallbackMsg(UpdaterMsgObject msg)
        {
            if (D_MsgCallback != null)
            {
                D_MsgCallback(msg);
            }
        }


        /** @brief 		중계서버로 부터 PatchFileInfo.xml 을 다운 받아서, version 정보 체크
         * 				0: 업데이트 필요, 1: 최신 버전 사용 중, 2: 네트워크 오류, 3: 서버 오류
         */
        public int CheckHTTPServer()
        {
            // The GET below only checks that the server can be reached: a failure there lands in
            // the general catch as 2, and the file itself is fetched again by HTTPXmlDownload.
            int result = 0;
            StreamReader stream = null;

            try
            {
                // check newest version
                System.Net.HttpWebRequest httpWebRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(m_strUpdateURL + "/" + m_strPatchFileInfo);
                // ReadWriteTimeout limits each stream read to 10 s, while Timeout limits the wait
                // for the response to 300 s.
                httpWebRequest.ReadWriteTimeout = 10000;
                httpWebRequest.Timeout = 300000;
                httpWebRequest.Method = "GET";

                System.Net.HttpWebResponse hResponse = (System.Net.HttpWebResponse)httpWebRequest.GetResponse();

                stream = new StreamReader(hResponse.GetResponseStream());
                result = 0;

                if (result == 0)
                {
                    // A false result also covers a stop request, a failure to create the local
                    // file and any swallowed exception, and all of these become 3.
                    if (HTTPXmlDownload(m_strDownloadDir, m_strUpdateURL + "/" + m_strPatchFileInfo) == true)
                    {
                        // CHECKLIST 를 다운 받아 옮.
                        string version = GetVersion(m_strDownloadDir + "/" + m_strPatchFileInfo);

                        if (CompareVersion(CommUtil.GetVersion(), version) == true)
                        {
                            result = 0;
                        }
                        else
                        {
                            result = 1;	// 최신 버전의Component를 이미 사용하고 있음 
                        }
                    }
                    else
                    {
                        result = 3; // 업데이트 서버에 문제가 있어 확인할 수 없거나 해당파일이 없음
                    }
                }
            }
            catch (InvalidDataException)
            {
                // Reached when either version string cannot be parsed; every other exception, such
                // as a timeout or refused connection, is reported as 2.
                result = 3; // 버전을 읽을 수 없음
            }
            catch (Exception)
            {
                result = 2;
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                    stream.Dispose();
                    stream = null;
                }
            }

            return result;
        }


        /** @brief 		버전 비교
         * 				업데이트가 필요하면 true, 아니면 false
         * 	@param  str_current  		현재 버전
         * 	@param  str_latest      	서버의 버전
         */
        public bool CompareVersion(String str_current, String str_latest)
        {
            bool result = false;

            try
            {
                string[] strCurrent = str_current.Split('_');
                string[] strLatest = str_latest.Split('_');

                strCurrent[0] = strCurrent[0].Replace(".", "").Replace("v", "");
                strLatest[0] = strLatest[0].Replace(".", "").Replace("v", "");

                if (strCurrent[0].Length == 3)
                {
                    strCurrent[0] += "0";
                }

                if (strLatest[0].Length == 3)
                {
                    strLatest[0] += "0";
                }

                // The version decides; the build suffix only between equal versions.
                if ((Convert.ToInt32(strCurrent[0]) > Convert.ToInt32(strLatest[0])) ||
                    ((Convert.ToInt32(strCurrent[0]) == Convert.ToInt32(strLatest[0])) && (Convert.ToInt64(strCurrent[1]) >= Convert.ToInt64(strLatest[1]))))
                {
                    result = false;
                }
                else
                {
                    result = true;
                }
            }
            catch (Exception exc)
            {
                // A version that cannot be read tells nothing; CheckHTTPServer reports it.
                throw new InvalidDataException("Unreadable version: " + str_current + " / " + str_latest, exc);
            }

            return result;
        }


        public bool HTTPXmlDownload(String szDownRoot, String szHTTPRoot)
        {
            bool bUpStatus = false;
            // Setting the flag here clears any earlier stop request before the loop starts.
            m_bFiledown = true;

            Stream httpResponseStream = null;
            FileStream FileWrite = null;

            StreamReader stream = null;

            try
            {
                System.Net.HttpWebRequest httpWebRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(szHTTPRoot);

                // 응답은 기본적으로 Timeout 20 초
                httpWebRequest.Timeout = 20 * 1000;

                System.Net.HttpWebResponse hResponse = (System.Net.HttpWebResponse)httpWebRequest.GetResponse();

                httpResponseStream = hResponse.GetResponseStream();
                String SrcFileName = Path.GetFileName(httpWebRequest.RequestUri.AbsolutePath);
                // Always saves as PatchFileInfo.xml under szDownRoot, whatever name the URL
                // carries, because the later readers look for that fixed name.
                FileWrite = File.Create(szDownRoot + "/" + m_strPatchFileInfo);

                // When the URL path has no file name, the response is only wrapped and nothing is
                // written, so bUpStatus stays false and the created file stays empty.
                if (SrcFileName.Length == 0)
                {
                    stream = new StreamReader(httpResponseStream);
                }
                else
                {
                    long iSize = 0;

                    byte[] read_buffer = new byte[BUFFER];
                    while (m_bFiledown)
                    {
                        httpResponseStream.ReadTimeout = 5 * 1000;
                        iSize = httpResponseStream.Read(read_buffer, 0, read_buffer.Length);
                        if (iSize == 0)
                        {
                            break;
                        }
                        else
                        {
                            FileWrite.Write(read_buffer, 0, Convert.ToInt32(iSize));
                        }
                        // A 1 ms pause after each chunk.
                        System.Threading.Thread.Sleep(1);
                    }
                    // A download stopped by StopFileDown is cut short, so it does not count.
                    bUpStatus = m_bFiledown;
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                    stream.Dispose();
                    stream = null;
                }
                else if (httpResponseStream != null)
                {
                    // Closing the StreamReader also closes the stream under it, so only one of the
                    // two is closed.
                    httpResponseStream.Close();
                    httpResponseStream.Dispose();
                    httpResponseStream = null;
                }

                if (FileWrite != null)
                {
                    FileWrite.Close();
                    FileWrite.Dispose();
                    FileWrite = null;
                }
            }

            return bUpStatus;
        }


        /** @brief 		다운로드 할 file크기를 받아 옮.
         * 	@param  	szHTTPFilePath      HTTP 파일 경로
         */
        public long GetFileSize(String szHTTPFilePath)
        {
            long fileSize = 0;

            Stream httpResponseStream = null;

            try
            {
                System.Net.HttpWebRequest httpWebRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(szHTTPFilePath);

                // 응답은 기본적으로 Timeout 20 초
                httpWebRequest.Timeout = 20 * 1000;
                httpWebRequest.Method = "GET";

                System.Net.HttpWebResponse hResponse = (System.Net.HttpWebResponse)httpWebRequest.GetResponse();

                httpResponseStream = hResponse.GetResponseStream();

                // ContentLength is -1 when the server sends no length; any exception gives 0,
                // which HTTPFileDownload treats as failure.
                fileSize = hResponse.ContentLength;
            }
            catch (Exception)
            {
                fileSize = 0;
            }
            finally
            {
                if (httpResponseStream != null)
                {
                    httpResponseStream.Close();
                    httpResponseStream.Dispose();
                }
            }

            return fileSize;
        }


 
        /// <summary>
        /// Builds the target name the same way HTTPFileDownload does, so that it finds the file the
        /// download saved; both read the same saved XML.
        /// </summary>
        public bool ExecutePathFile()
        {
            // 읽어 옮 PatchFileInfo.xml 파일에서 Patch file 이름, PatchFile Version 을 읽어옴.
            string version = GetVersion(m_strDownloadDir + "/" + m_strPatchFileInfo);
            string title = GetMotelTitle(m_strDownloadDir + "/" + m_strPatchFileInfo);

            // 다운 로드 할 파일 명을 정함.
            string strTargetFileName = title + "_" + version + ".exe";

            // PatchFileInfo.xml 에서 파일 명을 읽어옴
            string strPatchFileName = GetPatchFileName(m_strDownloadDir + "/" + m_strPatchFileInfo);

            if ((strPatchFileName != null) && (strPatchFileName != ""))
            {
                // 파일 명 읽었으면 그 파일 명으로 대체
                strTargetFileName = strPatchFileName;
            }


            // 다운로드가 중지 상태면 다운로드 실패로 리턴 false
            if (m_bFiledown == false)
            {
                // The flag is false after a stop or after a download exception, so a cut-short or
                // failed file is never run.
                return false;
            }

            String strFilePath = m_strDownloadDir + "/" + strTargetFileName;

            // 다운로드를 끝마친 다운로드 파일이 있는 디렉토리에서 파일을 실행시킴.
            try
            {
                // When the registry host equals this one name, the installer starts with no
                // arguments; for any other host it gets the argument "Auto".
                if(m_strUpdaterServer == "update.vendor.example")
                {
                    System.Diagnostics.Process.Start(strFilePath);
                }
                else
                {
                    System.Diagnostics.Process.Start(strFilePath,"Auto");
                }
            }
            catch
            {
                // Process.Start failures, such as a missing file or a launch refused by the
                // system, are reported as false.
                return false;
            }

            return true;
        }

        /** @brief 		업데이트 서버에서 패치 파일을 다운 받아옮
         */
        public UPDATER_RES_CODE HTTPFileDownload()
        {
            // Clears any earlier stop request; after this only StopFileDown or the catch below can
            // clear it.
            m_bFiledown = true;
            bool bUpStatus = false;

            // 다운로드할 파일명 구함. 예: CALDAVIO_v1.0.0.0_09.exe
            string version = GetVersion(m_strDownloadDir + "/" + m_strPatchFileInfo);
            string title = GetMotelTitle(m_strDownloadDir + "/" + m_strPatchFileInfo);

            string strTargetFileName = title + "_" + version + ".exe";


            // PatchFileInfo.xml 로부터  굽기대상파일(타이틀+버전옆에 숫자 특정 번호) 가져옴. <PatchFileName></PatchFileName>
            string strPatchFileName = GetPatchFileName(m_strDownloadDir + "/" + m_strPatchFileInfo);

            // PatchFileName takes priority, and the title_version.exe name is used only when that
            // element is missing or empty.
            if ((strPatchFileName != null) && (strPatchFileName != ""))
            {
                // strPatchFileName 이 null이 아니면 그 파일을 굽기대상파일로 채택
                strTargetFileName = strPatchFileName;
            }

            // A name with a folder part would be written, and then run, outside the download folder.
            if (Path.GetFileName(strTargetFileName) != strTargetFileName)
            {
                // Rejected before any request, so nothing is created or deleted.
                return UPDATER_RES_CODE.UNABLE_GET_UPDATE_FILE;
            }

            // 타겟 파일명을 포함한 서버의 URL구함
            string szHttpFilePath = m_strUpdateURL + strTargetFileName;

            // 서버에서 해당하는 파일의 크기를 받아 옮.
            long bySize = GetFileSize(szHttpFilePath);

            // 바이트 단위
            long byTotRecvSize = 0;
            long byRecvSize = 0;
            int iProgressPos = 0;

            // 서버에서 파일을 받을 수 없으면 실패
            if (bySize == 0)
            {
                // Zero means GetFileSize failed or the server reported an empty file; no local
                // file has been created yet.
                return UPDATER_RES_CODE.UNABLE_GET_UPDATE_FILE;
            }

            // 타겟 파일을 다운로드 받기 위한 준비.
            Stream httpResponseStream = null;
            FileStream FileWrite = null;
            StreamReader stream = null;

            try
            {
                // 파일을 다운로드를 위해 파일 리퀘스트
                System.Net.HttpWebRequest httpWebRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(szHttpFilePath);

                // 응답은 기본적으로 Timeout 20 초
                httpWebRequest.Timeout = 20 * 1000;

                // 리퀘스트에 대한 리스폰스 처리
                System.Net.HttpWebResponse httpResponse = (System.Net.HttpWebResponse)httpWebRequest.GetResponse();

                httpResponseStream = httpResponse.GetResponseStream();
                String SrcFileName = Path.GetFileName(httpWebRequest.RequestUri.AbsolutePath);
                FileWrite = File.Create(m_strDownloadDir + "/" + strTargetFileName);

                if (SrcFileName.Length == 0)
                {
                    // 이름을 따로 가져오지 못하면 스트림 통째로 read
                    stream = new StreamReader(httpResponseStream);
                }
                else
                {

                    // 루프를 돌며 조금씩 파일을 다운받음
                    byte[] read_buffer = new byte[BUFFER];
                    while (m_bFiledown)
                    {
                        httpResponseStream.ReadTimeout = 5 * 1000;
                        byRecvSize = httpResponseStream.Read(read_buffer, 0, read_buffer.Length);
                        if (byRecvSize == 0)
                        {
                            break;  // 다운로드 끝
                        }
                        else
                        {
                            FileWrite.Write(read_buffer, 0, Convert.ToInt32(byRecvSize));
                            byTotRecvSize += byRecvSize;

                            // Reports on chunks 0, 47, 94 and so on, rather than on every chunk.
                            if ((iProgressPos % 47) == 0)
                            {
                                //iProgressPos 에 따라 한번씩 진행 상황 보여 줌.

                                string text = String.Format("{0:N}/{1:N} KByte", (byTotRecvSize) / 1024, ((bySize) / 1024));
                                // Example: after 3145728 of 10485760 bytes, {0:N} gives
                                // "3,072.00/10,240.00 KByte" in a culture that uses '.' as the
                                // decimal separator, and stripping ".00" leaves "3,072/10,240
                                // KByte".
                                text = text.Replace(".00", "");

                                // Same numbers: 3145728 * 1000 / 10485760 = 300, and 300 / 10 = 30
                                // percent; the multiplication is done in long to avoid int
                                // overflow on large files.
                                int ratio = (int)(byTotRecvSize * 1000L / bySize) / 10;

                                UpdaterMsgObject updateObj = new UpdaterMsgObject();
                                updateObj.m_nCode = UPDATER_RES_CODE.NOTIC_PROGRESS_DOWNLOAD;
                                updateObj.m_strAppName = "CALDAVIO";
                                updateObj.m_lstMsg.Add(text + " " + ratio + "%");

                                CallbackMsg(updateObj);
                            }
                            iProgressPos++;
                        }

                        // A 30 ms pause after each chunk, which limits the download rate.
                        System.Threading.Thread.Sleep(30);
                    }
                }
                if (m_bFiledown == false)
                {
                    bUpStatus = false;
                    // A stop request returns NONE; the finally block then deletes the partial file
                    // because the flag is false.
                    return UPDATER_RES_CODE.NONE;
                }
                else
                {
                    bUpStatus = true;
                    return UPDATER_RES_CODE.NOERROR;
                }
            }
            catch (Exception)
            {
                // Download 시 취소 or 타임아웃
                bUpStatus = false;
                // Clearing the flag makes ExecutePathFile refuse to run, and makes the finally
                // block delete the partial file.
                m_bFiledown = false;

                return UPDATER_RES_CODE.NETWORK_ERROR;
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                    stream.Dispose();
                    stream = null;
                }
                else if (httpResponseStream != null)
                {
                    httpResponseStream.Close();
                    httpResponseStream.Dispose();
                    httpResponseStream = null;
                }

                if (FileWrite != null)
                {
                    FileWrite.Close();
                    FileWrite.Dispose();
                    FileWrite = null;
                }

                // 다운로드가 취소 되었거나 에러로 인해 bUpStatus = false  일때, 
                //  다운로드 받다 만 파일을 지우기로 함.
                if ((m_bFiledown == false) || (bUpStatus == false))
                {
                    // Runs after the return value has been chosen, so the result code stays the
                    // same whatever happens to the file here.
                    File.Delete(m_strDownloadDir + "/" + strTargetFileName);
                }
            }
        }

        /// <summary>
        /// Patch 파일 안에들어 있는 실행파일명을 반환한다
        /// </summary>
        /// <param name="strXMLFilePath">patchfileinfo.xml 파일의 경로</param>
        public static string GetPatchFileName(string strXMLFilePath)
        {
            string strRes = null;

            try
            {
                XmlDocument xmlRef;

                xmlRef = new XmlDocument();
                // Each of these XML readers loads the file again; any failure, including a missing
                // file or missing element, is swallowed and leaves null.
                xmlRef.Load(strXMLFilePath);

                XmlElement xmlElemRoot = xmlRef.DocumentElement;

                XmlNodeList lstNode = xmlElemRoot.ChildNodes;

                if (lstNode != null)
                {
                    foreach (XmlNode xmlNode in lstNode)
                    {
                        switch (xmlNode.Name)
                        {
                            // When several FileInfo children exist, the last one wins.
                            case "FileInfo":
                                strRes = xmlNode["PatchFileName"].InnerText;
                                break;
                        }
                    }
                }
                else
                {
                    strRes = "";
                }
            }
            catch (Exception)
            {

            }

            return strRes;
        }

        /// <summary>
        /// 버전을 읽어 온다
        /// </summary>
        /// <param name="strXMLFilePath">patchfileinfo.xml 파일의 경로</param>
        public static string GetVersion(string strXMLFilePath)
        {
            String strRes = null;

            try
            {
                XmlDocument xmlRef;

                xmlRef = new XmlDocument();
                xmlRef.Load(strXMLFilePath);

                XmlElement xmlElemRoot = xmlRef.DocumentElement;

                XmlNodeList lstNode = xmlElemRoot.ChildNodes;

                if (lstNode != null)
                {
                    foreach (XmlNode xmlNode in lstNode)
                    {
                        switch (xmlNode.Name)
                        {
                            case "FileInfo":
                                // A FileInfo without a Version child makes the indexer return
                                // null, and reading InnerText then throws; the catch turns this
                                // into a null result.
                                strRes = xmlNode["Version"].InnerText;
                                break;
                        }
                    }
                }
                else
                {
                    strRes = "";
                }
            }
            catch (Exception)
            {

            }

            return strRes;
        }

        /// <summary>
        /// 타이틀을 읽어 온다
        /// </summary>
        /// <param name="strXMLFilePath">patchfileinfo.xml 파일의 경로</param>
        public static string GetMotelTitle(string strXMLFilePath)
        {
            String strRes = null;

            try
            {
                XmlDocument xmlRef;

                xmlRef = new XmlDocument();
                xmlRef.Load(strXMLFilePath);

                XmlElement xmlElemRoot = xmlRef.DocumentElement;
                XmlNodeList lstNode = xmlElemRoot.ChildNodes;

                if (lstNode != null)
                {
                    foreach (XmlNode xmlNode in lstNode)
                    {
                        switch (xmlNode.Name)
                        {
                            case "FileInfo":
                                // The ModelTitle text becomes the first part of the default
                                // installer name, title_version.exe.
                                strRes = xmlNode["ModelTitle"].InnerText;
                                break;
                        }
                    }
                }
                else
                {
                    strRes = "";
                }
            }
            catch (Exception)
            {

            }

            return strRes;
        }

        /// <summary>
        /// 레지스트리의 값을 읽어 온다
        /// </summary>
        /// <param name="str_val">원하는 키 값</param>
        public static string GetUpdaterRegValue(string str_val)
        {
            String value = "";
            // The key is read under "Updater\", and a missing value gives "" rather than null.
            if (CommUtil.GetRegValue("Updater\\" + str_val, ref value))
            {
                return value;
            }

            return "";
        }


    }
}
