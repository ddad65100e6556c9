/*
 * Runs a small TCP server on a background thread and offers static helpers that send one message
 * to such a server. The listener binds to the given port on all addresses and accepts one
 * connection at a time. For each connection it does one receive of up to 300 bytes, decodes it as
 * UTF-8, passes the text and the client socket to the callback, and then closes that socket.
 * Release closes the shared listening socket, which makes Accept throw and the loop stop.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Text;

namespace ServiceClass
{
	public class TCPConnection
	{
        /// <summary>
        /// The socket is closed as soon as the callback returns, so any reply must be sent inside
        /// the callback.
        /// </summary>
        public delegate void D_Callback(String str, Socket hClientSocket);

		private Thread th_TCP;
        private Socket m_hSock = null;
        private D_Callback d_callback = null;
        private int m_nPortNum = 0;

		private TCPConnection() { }
        public TCPConnection(D_Callback func, int nPortNum)
        {
            this.d_callback = func;
            m_nPortNum = nPortNum;
        }
        
		public void Release()
		{
            if (m_hSock != null)
            {
                m_hSock.Close();
                m_hSock.Dispose();
                m_hSock = null;
            }
            
            if (th_TCP != null)
            {
                // The thread ends by itself once the socket is closed; it is aborted only when it
                // does not, since aborting a thread as it ends can bring Mono down.
                if (th_TCP.Join(1000) == false)
                {
                    th_TCP.Abort();
                    th_TCP.Join();
                }
            }
            
		}

		public void StartTCPThread()
		{
			this.th_TCP = new Thread(new ThreadStart(RunTCPThread));
			this.th_TCP.Start(); 	
		}
		
		private void RunTCPThread()
		{
			IPEndPoint serverEP=null;
            byte[] bytes = new Byte[300];
            int bytesRec = 0;
            try
            {
                serverEP = new IPEndPoint(IPAddress.Any, m_nPortNum);
                m_hSock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // ReuseAddress lets the port be bound again while an earlier socket on it is still
                // in TIME_WAIT.
                m_hSock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
                Console.WriteLine("RunTCP");
                m_hSock.Bind(serverEP);
                m_hSock.Listen(1);
            }
            catch (Exception)
            {
                // If setup fails, m_hSock ends up null, the loop below never runs and the thread
                // ends without a report.
                if (m_hSock != null)
                    m_hSock.Close();
                m_hSock = null;
                return;
            }

            // Release sets m_hSock to null after closing it. The Accept failure that follows goes
            // to the catch, and this check then ends the loop; any other failure only drops that
            // one connection.
            while (m_hSock != null)
            {
                Socket handler = null;
                try
                {
                    handler = m_hSock.Accept();

                    // Only one Receive is made per connection, so a longer message, or one split
                    // across packets, reaches the callback only in part.
                    if ((bytesRec = handler.Receive(bytes)) > 0)
                    {
                        // A message that fills the buffer leaves no room for the terminator.
                        if (bytesRec < bytes.Length) bytes[bytesRec] = 0;

                        UTF8Encoding decode = new System.Text.UTF8Encoding();
                        string msg = decode.GetString(bytes, 0, bytesRec);
                        if (d_callback != null) d_callback(msg, handler);
                    }
                    handler.Close();
                }
                catch
                {
                    if (handler != null) handler.Close();
                }
            }
		}


        /// <summary>
        /// IPAddress.Parse is outside any try, so a malformed address throws to the caller instead
        /// of giving FAIL.
        /// </summary>
        public static CONNECTION_RES_CODE SendTCPMessage(String ip, int port, String strCmd)
        {
            IPEndPoint serverEp = new IPEndPoint(IPAddress.Parse(ip), port);

            return SendTCPMessage(serverEp, strCmd);
        }

        public static CONNECTION_RES_CODE SendTCPMessage(IPEndPoint RemoteEP, String strCmd)
        {
            Socket sock =null;
            
            try
            {
                sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                IAsyncResult result = sock.BeginConnect(RemoteEP, null, null);
                // Waits at most 3 seconds for the connection; on timeout the finally block closes
                // the socket, which ends the pending attempt.
                bool success = result.AsyncWaitHandle.WaitOne(3000, true);

                if (success == false)
                {
                    return CONNECTION_RES_CODE.FAIL;
                }

                UTF8Encoding encode = new System.Text.UTF8Encoding();
                byte[] message = encode.GetBytes(strCmd);

                // The wait handle is also signalled when the connection is refused; Send then
                // throws and the catch returns FAIL.
                sock.Send(message);
                sock.Close();

            }
            catch
            {
                return CONNECTION_RES_CODE.FAIL;
            }
            finally
            {
                if (sock != null)
                {
                    sock.Close();
                    sock.Dispose();
                }
            }
                
            return CONNECTION_RES_CODE.NOERROR;
        }

	}
}
