/*
 * Listens for UDP datagrams on a chosen port, and can also send one datagram to a configured host
 * or to the broadcast address. StartUDPThread starts a background loop that binds the socket,
 * receives datagrams into a 1024-byte buffer, decodes each with the system default code page and
 * passes the text to the callback given at construction. Release closes the shared socket, which
 * makes the blocked receive throw so the loop ends, and then stops the thread. SendUDPMessage is
 * static and uses its own short-lived socket.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CommonLib;

namespace ServiceClass
{
	public class AutoScan
	{
        public delegate void D_Callback(String str);

		IPEndPoint serverEP;
        Socket ReceiverSocket;
        private Thread th_UDP;
        /// <summary>
        /// Called on the receiver thread, not on the thread that created the object; when null,
        /// datagrams are only written to the console.
        /// </summary>
        private D_Callback d_callback = null;
        private int m_nPortNum = 0;
        

        private AutoScan() { }
        public AutoScan(D_Callback func, int nPortNum)
        {
            this.d_callback = func;
            this.m_nPortNum = nPortNum;
        }

        public void StartUDPThread()
		{
            this.th_UDP = new Thread(new ThreadStart(RunUDPThread));
            this.th_UDP.Start();	

		}

        /// <summary>
        /// The socket is closed before the thread is touched because that makes a pending
        /// ReceiveFrom fail, so the loop leaves through its catch.
        /// </summary>
        public virtual void Release()
        {
            if (ReceiverSocket != null)
            {
                ReceiverSocket.Close();
                ReceiverSocket.Dispose();
                ReceiverSocket = null;
            }

            if (th_UDP != null)
            {
                if (th_UDP.IsAlive == true)
                {
                    th_UDP.Abort();
                    th_UDP.Join();
                }
            }
        }

        private void RunUDPThread()
        {
            try
            {
                serverEP = new IPEndPoint(IPAddress.Any, m_nPortNum);
                ReceiverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                ReceiverSocket.Bind(serverEP);

                IPEndPoint clientEP = new IPEndPoint(IPAddress.Any, 0);
                // ReceiveFrom needs an EndPoint passed by ref; each call overwrites it with the
                // sender's address, which is not passed on.
                EndPoint clientEPTemp = clientEP;

                byte[] bytes = new Byte[1024];

                while (true)
                {
                    Thread.Sleep(10);

                    int bytesRec = ReceiverSocket.ReceiveFrom(bytes, ref clientEPTemp);

                    // A datagram that fills the buffer leaves no room for the terminator.
                    if (bytesRec < bytes.Length) bytes[bytesRec] = 0;
                    string msg = Encoding.Default.GetString(bytes, 0, bytesRec);
                    Console.WriteLine("UDP 받은 메시지: " + msg);

                    if (d_callback != null)
                    d_callback(msg);
                }
            }
            catch (Exception)
            {
                // Any error ends the thread without a report, whether it is a failed Bind or the
                // socket being closed by Release.
                return;
            }

        }


        public static CONNECTION_RES_CODE SendUDPMessage(String strCmd)
        {
            // Updater\AutoScanAddress, when set, names the target; else the datagram is broadcast.
            string strAddress = "";
            IPEndPoint servEP = new IPEndPoint(CommUtil.GetRegValue("Updater\\AutoScanAddress", ref strAddress) ? IPAddress.Parse(strAddress) : IPAddress.Broadcast, 16001);
            Socket sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // The Broadcast option is needed for the case where no address is configured and the
            // datagram goes to IPAddress.Broadcast.
            sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);

            byte[] msg = Encoding.UTF8.GetBytes(strCmd);

            sock.SendTo(msg, servEP);
            sock.Close();

            // Errors from IPAddress.Parse or SendTo are not caught, so callers get an exception
            // rather than a failure code.
            return CONNECTION_RES_CODE.NOERROR;
        }

	}

}
