/*
 * Checks an HTTP update server for a newer build of one model and, when there is one, downloads
 * and runs its patch file. The constructor reads the server URL and the name of a patch
 * description file from an XML file whose path is stored in the registry. DoUpdate downloads that
 * description into a folder named after the model under the current directory and compares its
 * Version with the installed one. It then downloads the named patch, reporting progress through
 * the callback, and starts it. The m_bFiledown flag is shared by the download loops and
 * StopFileDown, which clears it from another thread to cut a transfer short.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Xml;

namespace ServiceClass.CommonApp
{
	class CommonUpdater : ApplicationUpdateInfo
	{
		/// <summary>
		/// Set true at the start of each download and read before every chunk; false afterwards
		/// means the transfer was stopped or failed.
		/// </summary>
		private bool m_bFiledown = false;
        private int BUFFER = 32768;
        /// <summary>
        /// Replaced by the result of GetInfoFromXml after each version check; DoUpdate and
        /// PathFileDownloadViaHttp take the patch file name from it.
        /// </summary>
        private UpdaterPatchFileInfo m_UpdaterPatchFileInfo = new UpdaterPatchFileInfo();
        
		public CommonUpdater(String AppName) : base(AppName)
		{
            // When Init fails the display name is emptied, so GetDisplayedName returns an empty
            // string for an updater with no usable configuration.
            if (Init() == false)
            {
                m_strDisplayedName = "";
                return;
            }
		}

		~CommonUpdater()
		{ }

		
		private bool Init() 
		{
            try
            {
                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                // With no resolver, Load does not fetch external DTDs or entities that the file
                // refers to.
                xmlDoc.XmlResolver = null;
                // An empty or missing registry value makes Load throw, which Init reports as
                // false.
                String strPath = GetUpdaterRegValue(this.GetModelName, SystemControl.UPDATE_XML_PATH);
                xmlDoc.Load (strPath);

                XmlLib.UpdaterInfoXml infoXml = XmlLib.XMLSerializeManager.DeserializeObject<XmlLib.UpdaterInfoXml>(xmlDoc.InnerXml);

                if (infoXml == null) return false;

                m_strDisplayedName = infoXml.DisplayAppName;
                m_strUpdateServerURL = infoXml.UpdateURL;
                m_strPathFileInfoName = infoXml.PathFileInfoName;

                return true;
            }
            catch
            {
                return false;
            }
		}


        /// <summary>
        /// The patch is started only when both the check and the download succeed; NOERROR is
        /// returned as soon as SystemControl.ExecuteFile has been called.
        /// </summary>
        public override UPDATER_RES_CODE DoUpdate()
		{
            int nResult = CompareVersionViaHttp();
            if (nResult == 0)
            {
                UPDATER_RES_CODE res = PathFileDownloadViaHttp();

                if (res == UPDATER_RES_CODE.NOERROR)
                {
                    // This is the same path PathFileDownloadViaHttp wrote to: current directory,
                    // then model name, then patch file name.
                    SystemControl.ExecuteFile(Environment.CurrentDirectory + "\\" + this.GetModelName + "\\" + m_UpdaterPatchFileInfo.m_strPatchFileName);
                    return UPDATER_RES_CODE.NOERROR;
                }
                else
                {
                    return UPDATER_RES_CODE.UNABLE_GET_UPDATE_FILE;
                }
            }
            else if (nResult == 1)
            {
                return UPDATER_RES_CODE.ALREADY_INSTALLED_LASTEST_VER;
            }
            else if (nResult == 2)
            {
                return UPDATER_RES_CODE.NETWORK_ERROR;
            }
            else if (nResult == 3)
            {
                return UPDATER_RES_CODE.UPDATE_SERVER_ERROR;
            }
            else
            {
                return UPDATER_RES_CODE.NONE;
            }
		}

        public override string GetDisplayVersion()
        {
            return GetUpdaterRegValue(this.GetModelName, SystemControl.DISPLAY_VERSION);
        }

        public override string GetVersion()
        {
            return GetUpdaterRegValue(this.GetModelName, SystemControl.VERSION);		
        }


        
        /// <summary>
        /// return 0: get version is good, Must upgrade
        /// return 1: There is no more recent version on the server.
        /// return 2: Unable to reach the update server
        /// return 3: Unable to obtain version information from the server
        /// </summary>
        private int CompareVersionViaHttp()
        {
            // The server is contacted twice. This GET only proves that the description file can be
            // fetched, and PathFileInfoXmlDownloadViaHttp requests it again to save it. Errors
            // from this request land in the generic catch and give 2.
            int nRes = 0;
            System.IO.StreamReader streamReader = null;

            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(m_strUpdateServerURL + @"/" + m_strPathFileInfoName);
                req.ReadWriteTimeout = 10000;
                // 3000 * 100 = 300,000 ms, so getting the response may take up to five minutes,
                // while each read is limited to 10 seconds.
                req.Timeout = 3000 * 100;
                req.Method = "GET";
                HttpWebResponse resp = (HttpWebResponse)req.GetResponse();
                streamReader = new StreamReader(resp.GetResponseStream());

                nRes = 0;
                if (nRes == 0)
                {
                    if (PathFileInfoXmlDownloadViaHttp() == true)
                    {
                        // Fields absent from the downloaded file stay empty; an empty Version, or
                        // an installed version missing from the registry, makes CompareVersion
                        // throw, which ends as 3.
                        m_UpdaterPatchFileInfo = GetInfoFromXml(Environment.CurrentDirectory + "\\" + this.GetModelName + @"\" + m_strPathFileInfoName);
                        String strVersion = m_UpdaterPatchFileInfo.m_strVersion;

                        if (CompareVersion(this.GetVersion(), strVersion) == true)
                        {
                            nRes = 0;
                        }
                        else
                        {
                            nRes = 1;
                        }
                    }
                    else
                    {
                        nRes = 3;
                    }
                }
                
            }
            catch (InvalidDataException)
            {
                nRes = 3;
            }
            catch (Exception exc)
            {
                // Any other exception gives 2, such as a WebException from GetResponse when the
                // server cannot be reached.
                nRes = 2;
            }
            finally
            {
                if (streamReader != null)
                    streamReader.Close();
            }

            return nRes;
        }

        /// <summary>
        /// Skips the first character, keeps the next 11, removes dots and underscores, and compares
        /// the remaining digits as one Int64; true means the server copy is strictly newer.
        /// Example: "v1.02.03_045" becomes 10203045 and "v1.02.04_001" becomes 10204001, so the
        /// result is true. Strings shorter than 12 characters, or text that Convert.ToInt64 cannot
        /// parse, are rethrown as InvalidDataException.
        /// </summary>
        public bool CompareVersion(String str_current, String str_latest)
        {
            bool state = false;

            try
            {
                str_current = str_current.Substring(1, 11).Replace(".", "").Replace("_", "");
                str_latest = str_latest.Substring(1, 11).Replace(".", "").Replace("_", "");

                Int64 n64_Cur = System.Convert.ToInt64(str_current);
                Int64 n64_Latest = System.Convert.ToInt64(str_latest);

                if (n64_Cur >= n64_Latest)
                {
                    state = false;
                }
                else
                {
                    state = true;
                }
            }
            catch (Exception exc)
            {
                // A version that cannot be read tells nothing; CompareVersionViaHttp reports it.
                throw new InvalidDataException("Unreadable version: " + str_current + " / " + str_latest, exc);
            }

            return state;
        }


        /// <summary>
        /// Only clears the flag. The running loop sees it before its next read, so a read already
        /// waiting can still take up to its 5-second timeout.
        /// </summary>
        public override void StopFileDown()
		{
            this.m_bFiledown = false;
		}

        /// <summary>
        /// Saves the description file in the model folder under the current directory, creating the
        /// folder if needed and overwriting an older copy. Returns true only when the body was
        /// copied to its end; any exception gives false.
        /// </summary>
        private bool PathFileInfoXmlDownloadViaHttp()
        {
            System.IO.Stream input = null;
            System.IO.FileStream output = null;
            StreamReader streamReader = null;
            bool bIsGood = false;

            m_bFiledown = true;
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(m_strUpdateServerURL + @"/" + m_strPathFileInfoName);
                req.Timeout = 20000;
                HttpWebResponse resp = (HttpWebResponse)req.GetResponse();
                input = resp.GetResponseStream();

                String serverPatchFileName = System.IO.Path.GetFileName(req.RequestUri.AbsolutePath);


                if (!System.IO.Directory.Exists(Environment.CurrentDirectory + "\\" + this.GetModelName))
                {
                    System.IO.Directory.CreateDirectory(Environment.CurrentDirectory + "\\" + this.GetModelName);
                }

                output = System.IO.File.Create(Environment.CurrentDirectory + "\\" + this.GetModelName + @"\" + m_strPathFileInfoName);

                // The name is empty when the URL path ends in a slash, for example when
                // m_strPathFileInfoName is empty; then nothing is written and the method returns
                // false.
                if (serverPatchFileName.Length == 0)
                {
                    streamReader = new System.IO.StreamReader(input);
                }
                else
                {
                    long bytesProcessed = 0;
                    byte[] buffer = new byte[BUFFER];

                    // Copies in chunks of up to BUFFER bytes until Read returns 0 at the end of
                    // the body, with a 5-second limit on each read.
                    while (m_bFiledown)
                    {
                        input.ReadTimeout = 5000;
                        bytesProcessed = input.Read(buffer, 0, buffer.Length);

                        if (bytesProcessed == 0)
                            break;
                        else
                            output.Write(buffer, 0, Convert.ToInt32(bytesProcessed));

                        System.Threading.Thread.Sleep(1);
                    }

                    // A download stopped by StopFileDown is cut short, so it does not count.
                    bIsGood = m_bFiledown;
                }

            }
            catch (Exception exc)
            {
            }
            finally
            {
                // A StreamReader closes the stream it wraps, which is why input is closed only
                // when no reader was created.
                if (streamReader != null)
                {
                    streamReader.Close();
                    streamReader.Dispose();
                }
                else if (input != null)
                {
                    input.Close();
                    input.Dispose();
                }

                if (output != null)
                {
                    output.Close();
                    output.Dispose();
                }
            }
            return bIsGood;
        }


        /// <summary>
        /// Issues a full GET but reads only the Content-Length header before closing the body; any
        /// failure gives 0.
        /// </summary>
        private long GetFileSize(String szHTTPFilePath)
        {
            long fileSize = 0;
            System.IO.Stream input = null;
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(szHTTPFilePath);
                req.Timeout = 20000;
                req.Method = "GET";
                HttpWebResponse resp = (HttpWebResponse)req.GetResponse();

                input = resp.GetResponseStream();
                fileSize = resp.ContentLength;
            }
            catch (Exception ee)
            {
                fileSize = 0;
            }
            finally
            {
                if (input != null)
                    input.Close();
            }
            return fileSize;
        }

        private UPDATER_RES_CODE PathFileDownloadViaHttp()
        {
            m_bFiledown = true;
            bool bIsGood = false;

            //input stream, output stream for file downloading
            String strPatchFileName = m_UpdaterPatchFileInfo.m_strPatchFileName;

            // Rejects a patch name from the server that would resolve outside the model folder,
            // before any request is made.
            if (IsInsideModelFolder(strPatchFileName) == false)
            {
                return UPDATER_RES_CODE.UNABLE_GET_UPDATE_FILE;
            }

            //전체파일의 크기
            long nFileSize = GetFileSize(m_strUpdateServerURL + @"/" + strPatchFileName);
            long nTotalTransfer = 0;
            long nFrameTransfer = 0;
            int nProgressCnt = 0;

            // Zero, whether it comes from an error or an empty file, stops the update before the
            // download begins.
            if (nFileSize == 0)
            { 
                return UPDATER_RES_CODE.UNABLE_GET_UPDATE_FILE; 
            }


            Stream input = null;
            System.IO.FileStream output = null;
            StreamReader streamReader = null;

            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(m_strUpdateServerURL + @"/" + strPatchFileName);
                req.Timeout = 20000;
                HttpWebResponse resp = (HttpWebResponse)req.GetResponse();
                input = resp.GetResponseStream();

                String serverPatchFileName = System.IO.Path.GetFileName(req.RequestUri.AbsolutePath);

                // Relies on the model folder that PathFileInfoXmlDownloadViaHttp created during
                // the version check, which precedes this call in DoUpdate.
                output = System.IO.File.Create(Environment.CurrentDirectory + "\\" + this.GetModelName + @"\" + strPatchFileName);

                if (serverPatchFileName.Length == 0)
                {
                    streamReader = new System.IO.StreamReader(input);
                }
                else
                {
                    long bytesProcessed = 0;
                    byte[] buffer = new byte[BUFFER];

                    while (m_bFiledown)
                    {
                        input.ReadTimeout = 5000;
                        bytesProcessed = input.Read(buffer, 0, buffer.Length);

                        if (bytesProcessed == 0)
                            break;
                        else
                            output.Write(buffer, 0, Convert.ToInt32(bytesProcessed));

                        nFrameTransfer += bytesProcessed;


                        // Reports on chunks 0, 47, 94 and so on, so the first chunk always
                        // produces a message. Example with a 1,048,576-byte file after the first
                        // 32,768-byte chunk: 32768 / 1024 = 32 is formatted "32.00" and trimmed to
                        // "32", and the total becomes "1,024". The percent is 32768 * 1000 /
                        // 1048576 = 31, then 31 / 10 = 3, giving "32/1,024 KByte 3%" under a
                        // culture that uses "." and ",".
                        if (nProgressCnt % 47 == 0)
                        {
                            String str_filesize = String.Format("{0:N}", (nTotalTransfer + nFrameTransfer) / 1024)
                                                  + "/" +
                                                  String.Format("{0:N}", nFileSize / 1024) + " KByte";

                            str_filesize = str_filesize.Replace(".00", "");
                            int percent = (int)((nTotalTransfer + nFrameTransfer) * 1000 / nFileSize) / 10;

                            UpdaterMsgObject obj = new UpdaterMsgObject();
                            obj.m_nCode = UPDATER_RES_CODE.NOTIC_PROGRESS_DOWNLOAD;
                            obj.m_strAppName = this.GetModelName;
                            obj.m_lstMsg.Add(str_filesize + " " + percent + "%");
                            CallbackMsg(obj);
                        }

                        nProgressCnt++;

                        // At one chunk per 30 ms, the loop moves at most about 1 MB per second.
                        System.Threading.Thread.Sleep(30);
                    }
                }

                if (m_bFiledown == false)
                {
                    bIsGood = false;
                    return UPDATER_RES_CODE.UNABLE_GET_UPDATE_FILE;
                }
                else
                {
                    bIsGood = true;
                    return UPDATER_RES_CODE.NOERROR;
                }
            }
            catch (Exception exc)
            {
                bIsGood = false;
                m_bFiledown = false;
                return UPDATER_RES_CODE.NETWORK_ERROR;
            }
            finally
            {
                if (streamReader != null)
                    streamReader.Close();
                else if (input != null)
                    input.Close();

                if (output != null)
                    output.Close();

                // Runs after every return inside the try, so each failed or stopped transfer
                // leaves no partial patch file behind.
                if ((m_bFiledown == false) || (bIsGood == false))
                {
                    System.IO.File.Delete(Environment.CurrentDirectory + "\\" + this.GetModelName + @"\" + strPatchFileName);
                }
            }
        }


        /// <summary>
        /// Both paths go through GetFullPath, so ".." segments are resolved before the prefix test.
        /// Example with model "A": "..\x.exe" resolves to the current directory itself plus x.exe,
        /// which lacks the prefix ending in "\A\", so the result is false. An empty name resolves
        /// to the folder itself, which is not longer than the prefix, so it is also false. Names
        /// that GetFullPath rejects throw and give false.
        /// </summary>
        private bool IsInsideModelFolder(String strFileName)
        {
            try
            {
                String baseDir = System.IO.Path.GetFullPath(Environment.CurrentDirectory + "\\" + this.GetModelName).TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
                String fullPath = System.IO.Path.GetFullPath(Environment.CurrentDirectory + "\\" + this.GetModelName + @"\" + strFileName);
                return fullPath.Length > baseDir.Length && fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }


        #region Registry 정보 읽기
        /// <summary>
        /// Opens the application's subkey under HKEY_LOCAL_MACHINE read-only. An absent key, an
        /// absent value (GetValue gives null, so ToString throws) or any other error gives an empty
        /// string.
        /// </summary>
        private static String GetUpdaterRegValue(String AppName, String str_val)
        {
            string regPath = "SOFTWARE\\Quavilor\\Velnelor\\TSM-2100\\ServiceManager\\" + AppName;

            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regPath, false);
            String strData = "";

            try
            {
                if (key != null)
                {
                    strData = key.GetValue(str_val).ToString();
                }
                else
                    return "";

            }
            catch
            {
                strData = "";
            }
            finally
            {
                if (key != null)
                {
                    key.Close();
                    key.Dispose();
                    key = null;
                }
            }

            return strData;
        }

        /// <summary>
        /// Reads only the direct children of the root element, matching names case-sensitively;
        /// unknown elements are ignored and a repeated one keeps its last value. It never returns
        /// null: on any error the fields read so far are kept and the rest stay empty.
        /// </summary>
        public static UpdaterPatchFileInfo GetInfoFromXml(String strXMLFilePath)
        {
            UpdaterPatchFileInfo info = new UpdaterPatchFileInfo();

            try
            {
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.XmlResolver = null;
                xmldoc.Load(strXMLFilePath);

                XmlElement xmlElemRoot = xmldoc.DocumentElement;

                XmlNodeList lstNode = xmlElemRoot.ChildNodes;

                if (lstNode != null)
                {
                    foreach (XmlNode node in lstNode)
                    {
                        switch (node.Name)
                        {
                            case "ModelTitle": info.m_strModelTitle = node.InnerText; break;
                            case "Version": info.m_strVersion = node.InnerText; break;
                            case "DisplayVersion": info.m_strDisplayVersion = node.InnerText; break;
                            case "PatchFileName": info.m_strPatchFileName = node.InnerText; break;
                        }
                    }
                }

            }
            catch (Exception exc)
            {

            }

            return info;
        }
        #endregion
	}
}
