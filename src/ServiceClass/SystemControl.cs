/*
 * Lists and controls the components registered under a ServiceManager registry key, along with the
 * Windows services and processes they declare. Each registry subkey names one component, which
 * becomes service, executable or updater objects: CALDAVIO is built in code, and every other
 * component is read from an XML descriptor whose path and install folder are stored in its subkey.
 * The service helpers wrap ServiceController in short polling loops and can fall back to killing
 * the process found by its file name. GetIPInfoList walks the native adapter list from iphlpapi to
 * collect Ethernet adapters, whose bytes GetMacAddress formats. Every member except GetMacAddress
 * is static, and the class keeps no shared state.
 */
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Net.NetworkInformation;
using Microsoft.Win32;
using System.Xml;

using CommonLib;
using XmlLib;

using ServiceClass.CommonApp;
using ServiceClass.CALDAVIO;
using System.Threading;
using ServiceClass.CALDAVIO.SystemManager;

namespace ServiceClass
{
    public class SystemControl
    {
        /// <summary>
        /// Subkey names are compared to this with an exact, case-sensitive match to single out the
        /// component that is built in code rather than from a descriptor.
        /// </summary>
        static readonly string STRING_CALDAVIO = "CALDAVIO";
        public static readonly string WATCH_SERVICE = "WatchService";
        public static readonly string MEDIA_GATEWAY = "MediaGateway";
        public static readonly string SYSTEM_MANAGER = "SystemManager";
        public static readonly string VERSION = "Version";
        public static readonly string DISPLAY_VERSION = "DisplayVersion";
        /// <summary>
        /// These are value names looked up inside a component's subkey through
        /// GetServiceSubRegValue.
        /// </summary>
        public static readonly string SERVICE_XML_PATH = "ServiceXMLPath";
        public static readonly string UPDATE_XML_PATH = "UpdateXMLPath";
        public static readonly string INSTALLED_PATH = "InstalledPath";

        /// <summary>
        /// Sequential layout mirrors the native adapter record filled by GetAdaptersInfo, and
        /// records are chained through Next. Field order and sizes must stay as declared for
        /// PtrToStructure to read each record correctly.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct IP_ADAPTER_INFO
        {
            public IntPtr Next;
            public int ComboIndex;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string AdapterName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 132)]
            public string AdapterDescription;
            /// <summary>
            /// Tells how many of the eight Address bytes the adapter actually uses.
            /// </summary>
            public uint AddressLength;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_ADAPTER_ADDRESS_LENGTH)]
            public byte[] Address;
            public int Index;
            public uint Type;
            public uint DhcpEnabled;
            public IntPtr CurrentIpAddress;
            public IP_ADDR_STRING IpAddressList;
            public IP_ADDR_STRING GatewayList;
            public IP_ADDR_STRING DhcpServer;
            public bool HaveWins;
            public IP_ADDR_STRING PrimaryWinsServer;
            public IP_ADDR_STRING SecondaryWinsServer;
            public int LeaseObtained;
            public int LeaseExpires;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct IP_ADDRESS_STRING
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string Address;
        }

        /// <summary>
        /// One node of the native address list: the first entry is embedded in the adapter record,
        /// and any further entries hang off Next.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct IP_ADDR_STRING
        {
            public IntPtr Next;
            public IP_ADDRESS_STRING IpAddress;
            public IP_ADDRESS_STRING IpMask;
            public Int32 Context;
        }

        private const int MAX_ADAPTER_DESCRIPTION_LENGTH = 128;
        /// <summary>
        /// GetAdaptersInfo returns this when the buffer is too small, after writing the size it
        /// needs back into the length argument.
        /// </summary>
        private const int ERROR_BUFFER_OVERFLOW = 111;
        private const int MAX_ADAPTER_NAME_LENGTH = 256;
        private const int MAX_ADAPTER_ADDRESS_LENGTH = 8;
        private const int MIB_IF_TYPE_OTHER = 1;
        /// <summary>
        /// GetIPInfoList keeps only adapters of this type.
        /// </summary>
        private const int MIB_IF_TYPE_ETHERNET = 6;
        private const int MIB_IF_TYPE_TOKENRING = 9;
        private const int MIB_IF_TYPE_FDDI = 15;
        private const int MIB_IF_TYPE_PPP = 23;
        private const int MIB_IF_TYPE_LOOPBACK = 24;
        private const int MIB_IF_TYPE_SLIP = 28;

        /// <summary>
        /// Ansi matches the single-byte text fields of IP_ADAPTER_INFO. The length is passed by
        /// reference so the call can report the size it needs.
        /// </summary>
        [DllImport("iphlpapi.dll", CharSet = CharSet.Ansi)]
        private static extern int GetAdaptersInfo(IntPtr pAdapterInfo, ref Int64 pBufOutLen);

        /// <summary>
        /// Returns component names as the subkeys of the ServiceManager key under LocalMachine,
        /// opened read-only. Null means the key is absent or unreadable, which callers treat as no
        /// components; the key is closed in finally on every path.
        /// </summary>
        private static string[] GetSubKeys()
        {
            RegistryKey key = null;

            try
            {
                string Pos = @"SOFTWARE\Quavilor\Velnelor\TSM-2100\ServiceManager";
                key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Pos, false);

                if (key != null)
                {
                    return key.GetSubKeyNames();
                }
                else
                {
                    return null;
                }

            }
            catch
            {
                return null;
            }
            finally
            {
                if (key != null) { key.Close(); key.Dispose(); key = null; }
            }
        }

        /// <summary>
        /// Reads one value from a component subkey as text. Returns an empty string when the subkey
        /// is missing, the value is absent or any read fails.
        /// </summary>
        public static string GetServiceSubRegValue( string keyName, string Name )
        {
            RegistryKey key = null;

            try
            {
                string Pos = @"SOFTWARE\Quavilor\Velnelor\TSM-2100\ServiceManager\" + keyName;
                key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Pos, false);

                if (key != null)
                {
                    object obj = null;

                    // GetValue gives null for an absent name, so ToString throws here and the
                    // catch turns that case into an empty string too.
                    obj = key.GetValue(Name).ToString();
                    if (obj == null) return "";
                    return obj.ToString();
                }
                else return "";
            }
            catch
            {
                return "";
            }
            finally
            {
                if (key != null) { key.Close(); key.Dispose(); key = null; }
            }
        }

        /// <summary>
        /// Builds the service list with the CALDAVIO entries first, then every other registered
        /// component in registry order. A component whose descriptor fails to load is skipped, not
        /// fatal.
        /// </summary>
        public static List<BaseServiceClass> GetInstalledServices()
        {
            string[] keyNames = GetSubKeys();
            List<BaseServiceClass> listServices = new List<BaseServiceClass>();

            // Without the ServiceManager key the result is empty, and CALDAVIO is left out as
            // well, even though its list does not come from the registry.
            if (keyNames == null) return listServices;

			List<BaseServiceClass> caldavioList = GetServiceClass( STRING_CALDAVIO );
            if(caldavioList != null)
            {
                for( int idx = 0; idx < caldavioList.Count; idx++ )
                    listServices.Add( caldavioList[idx] );
            }

            for (int idx = 0; idx < keyNames.Length; idx++)
            {
                // CALDAVIO was already added above from its own source; skipping it here keeps it from
                // appearing twice.
                if (keyNames[idx] == STRING_CALDAVIO) continue;
				
                // A null list means the descriptor path is missing or loading it failed; that
                // component then contributes nothing.
                List<BaseServiceClass> listClass = GetServiceClass( keyNames[idx] );

                if (listClass != null)
                {
					for(int classidx = 0; classidx < listClass.Count ; classidx++)
					{
						listServices.Add(listClass[classidx]);
					}
                }
            }
            return listServices;
        }

        /// <summary>
        /// Same ordering rule as GetInstalledServices: CALDAVIO first, then the rest. Components whose
        /// updater has no display name are dropped.
        /// </summary>
        public static List<ApplicationUpdateInfo> GetInstalledUpdater()
        {
            List<ApplicationUpdateInfo> updaterList = new List<ApplicationUpdateInfo>();

            string[] keyNames = GetSubKeys();
            // As in GetInstalledServices, a missing ServiceManager key leaves even CALDAVIO out of
            // the result.
            if (keyNames == null) return updaterList;

            List<ApplicationUpdateInfo> tempUpdaterList = new List<ApplicationUpdateInfo>();

            ApplicationUpdateInfo caldavioUpdater = GetUpdater(STRING_CALDAVIO);
            if (caldavioUpdater != null) tempUpdaterList.Add(caldavioUpdater);

            for (int idx = 0; idx < keyNames.Length; idx++)
            {
                if (keyNames[idx] == STRING_CALDAVIO) continue;

                ApplicationUpdateInfo updater = GetUpdater(keyNames[idx]);
                if (updater != null) tempUpdaterList.Add(updater);
            }

            //Current Sort will be : CALDAVIO, others
            if (tempUpdaterList.Count > 0)
            {
                // Index 0 is CALDAVIO only when GetUpdater(CALDAVIO) returned an object. The first entry is
                // removed either way, so if it is not CALDAVIO it is lost from the result.
                if (tempUpdaterList[0].GetModelName == STRING_CALDAVIO)
                {
                    updaterList.Add(tempUpdaterList[0]);
                }
                tempUpdaterList.RemoveAt(0);
            }

            // Whatever remains after the first entry is appended in registry order.
            for (int updaterIdx = 0; updaterIdx < tempUpdaterList.Count; updaterIdx++)
            {
                updaterList.Add(tempUpdaterList[updaterIdx]);
            }
            return updaterList;
        }

        /// <summary>
        /// CALDAVIO is described in code by CALDAVIOApplication; every other component is read from the XML
        /// descriptor named in its registry subkey. Null means there is no descriptor path, or the
        /// load or parse failed.
        /// </summary>
        private static List<BaseServiceClass> GetServiceClass(string name)
        {
            // This is an ordinal, case-sensitive comparison, so a subkey spelled with other casing
            // is read from the registry like any other component.
            if (name.Equals(STRING_CALDAVIO) == true)
            {
                return CALDAVIOApplication.GetServiceClass();
            }
            try
            {
                List<BaseServiceClass> listServiceClass = new List<BaseServiceClass>();

                // Both values come back as empty strings when absent. An empty install path makes
                // each setup path start with a bare backslash.
                string xmlFileName = GetServiceSubRegValue(name, SERVICE_XML_PATH);
                string installedPath = GetServiceSubRegValue(name, INSTALLED_PATH);

                // Only the descriptor path is required here; a missing install path does not stop
                // the load.
                if (xmlFileName == "") return null;

                XmlDocument xmlDoc = new XmlDocument();
                // Load errors, malformed XML and a descriptor without a WatchServices array all
                // throw into the catch, which returns null rather than a partial list.
                xmlDoc.Load(xmlFileName);
                ServiceManagerInfoXml managerInfo = XMLSerializeManager.DeserializeObject<ServiceManagerInfoXml>(xmlDoc.InnerXml);

                for (int idx=0; idx<managerInfo.WatchServices.Length; idx++)
                {
                    // Each WatchServices entry becomes one CommonService, with its setup path
                    // joined to the install folder: for example, C:\Prog and Setup\s.exe give
                    // C:\Prog\Setup\s.exe.
                    CommonService commonService = new CommonService(managerInfo.WatchServices[idx].ServiceName, managerInfo.WatchServices[idx].ServiceDisplayName, managerInfo.WatchServices[idx].ServiceFileName, installedPath + @"\" + managerInfo.WatchServices[idx].SetupExePath);
                    // WaitTime is narrowed to int by this cast before it is passed on.
                    commonService.SetOption(managerInfo.WatchServices[idx].ShowServiceNameToUser, (int)managerInfo.WatchServices[idx].WaitTime);
                    listServiceClass.Add(commonService);
                }
                return listServiceClass;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null for CALDAVIO, which has no descriptor, and for a missing or unreadable
        /// descriptor.
        /// </summary>
        public static List<BaseExeClass> GetExeClass(string name)
        {
            if (name.Equals(STRING_CALDAVIO) == true)
            {
                return null;
            }
            try
            {
                List<BaseExeClass> listExeClass = new List<BaseExeClass>();

                string xmlFileName = GetServiceSubRegValue(name, SERVICE_XML_PATH);

                if (xmlFileName == "") return null;

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(xmlFileName);
                ServiceManagerInfoXml managerInfo = XMLSerializeManager.DeserializeObject<ServiceManagerInfoXml>(xmlDoc.InnerXml);

                // The install folder is read only after the descriptor has loaded, and is prefixed
                // with a backslash to each WatchProcess file path.
                string installedPath = GetServiceSubRegValue(name, INSTALLED_PATH);

                for (int idx = 0; idx < managerInfo.WatchProcess.Length; idx++)
                {
                    // Each WatchProcess entry becomes one CommonExe.
                    CommonExe commonExe = new CommonExe(installedPath+@"\"+managerInfo.WatchProcess[idx].FilePath, managerInfo.WatchProcess[idx].DisplayFileName);
                    listExeClass.Add(commonExe);
                }
                return listExeClass;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Starts the file directly rather than through the shell, so the path must name an
        /// executable. The call does not wait, disposing the Process object leaves the started
        /// program running, and failures are only written to the trace output.
        /// </summary>
        public static void ExecuteFile(string strFilePath)
        {
            try
            {
                Process p = new Process();
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.FileName = strFilePath;
                p.Start();
                p.Dispose();
            }
            catch (Exception err)
            {
                Trace.WriteLine("[BaseExeClass][ExecuteFile] " + err.Message);
            }
        }

        /// <summary>
        /// CALDAVIO always yields a new CALDAVIOApplication. Any other name yields a CommonUpdater
        /// built from that name, or null when its displayed name is empty, which is how
        /// GetInstalledUpdater drops it.
        /// </summary>
        private static ApplicationUpdateInfo GetUpdater(string name)
        {
            if (name.Equals(STRING_CALDAVIO) == true)
            {
                return new CALDAVIOApplication();
            }
            else
            {
                CommonUpdater updater = new CommonUpdater(name);
                if (updater.GetDisplayedName == "") return null;
                return updater;
            }
        }

        /// <summary>
        /// A name counts as valid when ServiceController can read its status. Reading Status throws
        /// for an unknown service, and that exception gives false; the controller is released in
        /// finally.
        /// </summary>
        public static bool isValidName(string service_name)
        {
            ServiceController controller = null;

            try
            {
                controller = new ServiceController(service_name);
                string tmp = controller.Status.ToString();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (controller != null) { controller.Close(); controller.Dispose(); controller = null; }
            }
        }

        /// <summary>
        /// Any failure, including an unknown service name, is reported as Stopped, so callers
        /// cannot tell a missing service from a stopped one.
        /// </summary>
        public static ServiceControllerStatus GetStatusWin32Service(string strServiceName)
        {
            ServiceController sc = null;
            try
            {
                sc = new ServiceController(strServiceName);
                return sc.Status;
            }
            catch (Exception)
            {
                return ServiceControllerStatus.Stopped;
            }
            finally
            {
                if( sc != null ) { sc.Close(); sc.Dispose(); sc = null; }
            }
        }

        /// <summary>
        /// Starts the service and polls up to 10 times at 200 ms, so about 2 s. A service still
        /// stopping is first given as long to stop. Already running or other pending states count
        /// as success without waiting.
        /// </summary>
        public static bool StartWin32Service(string strServiceName)
        {
            // This is constructed before the try, so an exception thrown here reaches the caller
            // instead of turning into false.
            ServiceController sc = new ServiceController(strServiceName);
            int i = 0;

            try
            {
                if (sc.Status.Equals(ServiceControllerStatus.Stopped) || sc.Status.Equals(ServiceControllerStatus.StopPending))
                {
                    // A service still stopping can be started only once it has stopped.
                    for (int j = 0; j < 10 && sc.Status.Equals(ServiceControllerStatus.StopPending); j++) { Thread.Sleep(200); sc.Refresh(); }
                    sc.Start();
                    for (; i < 10; i++)
                    {
                        // Status is a cached snapshot, and only the Refresh after each sleep lets
                        // this check see the new state.
                        if (sc.Status.Equals(ServiceControllerStatus.Running))
                        {
                            sc.Dispose();
                            return true;
                        }
                        Thread.Sleep(200);
                        sc.Refresh();
                    }
                }
                else return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (sc != null) { sc.Dispose(); sc.Refresh(); sc = null; }
            }

            // After the loop, i is 10: a service that has not started within the poll window
            // returns false, as does an exception.
            if (i < 10) return true;
            return false;
        }

        /// <summary>
        /// Mirror of StartWin32Service. It polls for Stopped for about 2 s, and returns false on
        /// timeout or when an exception is thrown.
        /// </summary>
        public static bool StopWin32Service(string strServiceName)
        {
            // Created outside the try, as in StartWin32Service, so a constructor exception reaches
            // the caller.
            ServiceController sc = new ServiceController(strServiceName);

            int i = 0;

            try
            {
                // Stopped or StopPending counts as done at once, without waiting for a pending
                // stop to finish.
                if (!sc.Status.Equals(ServiceControllerStatus.Stopped) && !sc.Status.Equals(ServiceControllerStatus.StopPending))
                {
                    sc.Stop();
                    for (; i < 10; i++)
                    {
                        if (sc.Status.Equals(ServiceControllerStatus.Stopped))
                        {
                            sc.Dispose();
                            return true;
                        }
                        Thread.Sleep(200);
                        sc.Refresh();
                    }
                }
                else return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                if (sc != null) { sc.Dispose(); sc.Refresh(); sc = null ; }
            }

            // i reaches 10 only when the poll loop ran out; a stop seen in time has already
            // returned true inside the loop.
            if (i < 10) return true;
            return false;
        }

        /// <summary>
        /// Asks a running service to stop, then checks once a second until it reports Stopped,
        /// allowing nInterval milliseconds in whole seconds before killing the process named by
        /// strProcessName. For example, nInterval 5000 gives j = 5: after the stop request i goes
        /// 1, 2, 3, 4, and on the pass where i is 5 the wait ends, after five one-second sleeps
        /// plus the stop call's own polling. Values under 1000 give j = 0, so the deadline is
        /// reached after the first sleep.
        /// </summary>
        public static bool WaitStopService(string strServiceName, string strProcessName, int nInterval)
        {
            int i = 0;
            int j = nInterval / 1000;
            bool bRet = false;

            while (true)
            {
                // The stop is requested only on the first pass, and only when the service is
                // Running; a pending service is just waited on. The extra i++ counts that pass
                // toward the deadline.
                if (GetStatusWin32Service(strServiceName) == ServiceControllerStatus.Running && i == 0)
                {
                    StopWin32Service(strServiceName);
                    i++;
                }

                Thread.Sleep(1000);
                if (i >= j)
                {
                    // At the deadline, if the service is still not Stopped, the kill result
                    // becomes the return value.
                    if (GetStatusWin32Service(strServiceName) != ServiceControllerStatus.Stopped)
                        bRet = KillWin32Process(strProcessName);
                    break;
                }
                else
                {
                    if (GetStatusWin32Service(strServiceName) == ServiceControllerStatus.Stopped)
                    {
                        bRet = true;
                        break;
                    }
                }
                i++;
            }

            return bRet;
        }

        /// <summary>
        /// Same loop as the overload above, with a fixed deadline of 20 passes, about 20 one-second
        /// sleeps before the process is killed.
        /// </summary>
        public static bool WaitStopService(string strServiceName, string strProcessName)
        {
            int i = 0;
            bool bRet = false;

            while (true)
            {
                if (GetStatusWin32Service(strServiceName) == ServiceControllerStatus.Running && i == 0)
                {
                    StopWin32Service(strServiceName);
                    i++;
                }

                Thread.Sleep(1000);
                if (i >= 20)
                {
                    if (GetStatusWin32Service(strServiceName) != ServiceControllerStatus.Stopped)
                        bRet = KillWin32Process(strProcessName);
                    break;
                }
                else
                {
                    if (GetStatusWin32Service(strServiceName) == ServiceControllerStatus.Stopped)
                    {
                        bRet = true;
                        break;
                    }
                }
                i++;
            }
            return bRet;
        }

        /// <summary>
        /// Turns a file path into a process name by dropping the folder and the last extension, so
        /// C:\Svc\agent.exe becomes agent, then kills every process with that name.
        /// </summary>
        public static bool KillWin32Process(string strPathName)
        {
            string strName;
            string strProc;
            try
            {
                strName = strPathName.Substring(strPathName.LastIndexOf("\\") + 1);
                // A name with no dot makes LastIndexOf return -1, so Substring throws and the
                // method returns false.
                strProc = strName.Substring(0, strName.LastIndexOf("."));
                Process[] p = Process.GetProcessesByName(strProc);

                int j;
                // Each process gets up to 10 Kill attempts, 100 ms apart, until it reports that it
                // has exited. True is returned whenever no exception escapes, including when no
                // process matched.
                foreach (Process q in p)
                {
                    j = 0;
                    while (!q.HasExited)
                    {
                        if (j == 10) break;
                        q.Kill();
                        Thread.Sleep(100);
                        j++;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// True while a process of that program's name runs, false when none does.
        /// </summary>
        public static bool IsRunning(string strPathName)
        {
            string strName;
            string strProc;
            try
            {
                // Uses the same path-to-name rule as KillWin32Process; a path with no dot lands in
                // the catch and reads as not running.
                strName = strPathName.Substring(strPathName.LastIndexOf("\\") + 1);
                strProc = strName.Substring(0, strName.LastIndexOf("."));
                Process[] p = Process.GetProcessesByName(strProc);

                foreach (Process q in p)
                {
                    if (!q.HasExited)
                        return true;
                }
            }
            catch (Exception)
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// Returns the Ethernet adapters from the native list, or an empty list on any failure,
        /// because the catch swallows the exception thrown for a nonzero result.
        /// </summary>
        public static List<IP_ADAPTER_INFO> GetIPInfoList()
        {
            try
            {
                List<IP_ADAPTER_INFO> listIPs = new List<IP_ADAPTER_INFO>();

                // The first call offers room for only one record. With more adapters the API
                // answers ERROR_BUFFER_OVERFLOW and writes the required size into ulOutBufLen,
                // which the second allocation then uses.
                Int64 ulOutBufLen = Marshal.SizeOf(typeof(IP_ADAPTER_INFO));
                IntPtr pIpAdapterInfo = Marshal.AllocHGlobal(new System.IntPtr(ulOutBufLen));

                int nRetVal = GetAdaptersInfo(pIpAdapterInfo, ref ulOutBufLen);

                if (nRetVal == ERROR_BUFFER_OVERFLOW)
                {
                    Marshal.FreeHGlobal(pIpAdapterInfo);
                    pIpAdapterInfo = Marshal.AllocHGlobal(new System.IntPtr(ulOutBufLen));
                    nRetVal = GetAdaptersInfo(pIpAdapterInfo, ref ulOutBufLen);
                }

                if (nRetVal == 0)
                {
                    // Each record's Next points into the same unmanaged block, so the walk stops
                    // at a zero pointer and the block is freed only after the last record has been
                    // copied out.
                    IntPtr pointer = pIpAdapterInfo;

                    do
                    {
                        SystemControl.IP_ADAPTER_INFO IpAdapter = (SystemControl.IP_ADAPTER_INFO)Marshal.PtrToStructure(pointer, typeof(SystemControl.IP_ADAPTER_INFO));
                        // Adapters whose description contains this virtual-adapter text are
                        // dropped.
                        if (IpAdapter.AdapterDescription.IndexOf("VMware Virtual Ethernet Adapter") < 0) //이름에 VMware Virtual Ethernet Adapter 가 붙은 어뎁터는 제외
                        {
                            // continue in a do-while jumps to the loop condition, so pointer must
                            // be advanced first, or the same record would be read again forever.
                            if (IpAdapter.AdapterDescription.IndexOf("Bluetooth") >= 0) { pointer = IpAdapter.Next; continue; }  //iSignal 때문에
                            // Only Ethernet-type entries are kept; loopback, PPP and every other
                            // type are skipped.
                            if (IpAdapter.Type == MIB_IF_TYPE_ETHERNET)
                            {
                                listIPs.Add(IpAdapter);
                            }
                        }

                        pointer = IpAdapter.Next;
                    } while (pointer != IntPtr.Zero);

                    Marshal.FreeHGlobal(pIpAdapterInfo);
                    return listIPs;
                }
                else
                {
                    Marshal.FreeHGlobal(pIpAdapterInfo);
                    throw new InvalidOperationException("GetAdaptersInfo failed: " + nRetVal);
                }
            }
            catch
            {
                return new List<IP_ADAPTER_INFO>();
            }
        }

        /// <summary>
        /// Formats the first six address bytes as upper-case hex pairs joined by hyphens: for
        /// example, bytes 0, 26, 43, 60, 77, 94 give 00-1A-2B-3C-4D-5E. An idx outside the list
        /// throws from the indexer.
        /// </summary>
        public string GetMacAddress(ref List<IP_ADAPTER_INFO> listIP, int idx)
        {
            if (null != listIP[idx].Address)
            {
                return string.Format("{0:X2}-{1:X2}-{2:X2}-{3:X2}-{4:X2}-{5:X2}", listIP[idx].Address[0], listIP[idx].Address[1]
                                                                                           , listIP[idx].Address[2], listIP[idx].Address[3]
                                                                                           , listIP[idx].Address[4], listIP[idx].Address[5]);
            }

            return null;
        }
    }
}
