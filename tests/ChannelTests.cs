/*
 * Tests the two socket channels, AutoScan over UDP and TCPConnection over TCP, each through its
 * static sender on the loopback address. Each test starts a listener and keeps sending until the
 * callback sees the message. It then checks a message that fills the whole buffer, and finally
 * releases the listener and checks that its port is free or refuses connections.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace ServiceClass.Tests
{
    public class ChannelTests : TestEnv
    {
        [Fact]
        public void AutoScanDeliversDatagramsToTheSetAddress()
        {
            string strMsg = Updater.UpdaterApplication.m_strAutoScanMsg;
            List<string> lstReceived = new List<string>();
            // The callback runs off the test's thread, so the list is locked both here and
            // wherever the test reads it.
            AutoScan scan = new AutoScan(str => { lock (lstReceived) lstReceived.Add(str); }, 16001);
            SetReg("Updater", "AutoScanAddress", "127.0.0.1");
            scan.StartUDPThread();

            // Sending is retried because a datagram sent before the listener is bound is simply
            // lost.
            WaitFor(() =>
            {
                Assert.Equal(CONNECTION_RES_CODE.NOERROR, AutoScan.SendUDPMessage(strMsg));
                lock (lstReceived) return lstReceived.Count > 0;
            }, 5000);
            Assert.Equal(strMsg, lstReceived[0]);
            // A datagram that fills the whole buffer arrives too, and the listener goes on.
            string strLong = new string('x', 1024);
            AutoScan.SendUDPMessage(strLong);
            Assert.True(WaitFor(() => { lock (lstReceived) return lstReceived.Contains(strLong); }, 5000));

            // After Release, binding port 16001 again would throw SocketException if the listener
            // still held it.
            scan.Release();
            // The port is free again once the listener has stopped.
            using (UdpClient client = new UdpClient(16001)) { }
        }

        [Fact]
        public void TcpConnectionPassesEachMessageAndItsSocket()
        {
            int nPort = FreePort();
            string strReceived = null;
            bool bSocket = false;
            TCPConnection tcp = new TCPConnection((str, sock) => { bSocket = sock != null && sock.Connected; strReceived = str; }, nPort);
            // Nothing listens yet, so the connection is refused and the send reports FAIL.
            Assert.Equal(CONNECTION_RES_CODE.FAIL, TCPConnection.SendTCPMessage("127.0.0.1", nPort, "before"));
            tcp.StartTCPThread();

            // The non-ASCII text checks that multi-byte characters survive the encoding on both
            // ends.
            WaitFor(() => TCPConnection.SendTCPMessage("127.0.0.1", nPort, "hello 안녕") == CONNECTION_RES_CODE.NOERROR, 5000);
            WaitFor(() => strReceived != null, 5000);
            Assert.Equal("hello 안녕", strReceived);
            Assert.True(bSocket);
            // A message that fills the whole buffer reaches the callback too.
            strReceived = null;
            TCPConnection.SendTCPMessage("127.0.0.1", nPort, new string('x', 300));
            WaitFor(() => strReceived != null, 5000);
            Assert.Equal(new string('x', 300), strReceived);

            tcp.Release();
            // Once released, the port refuses connections again, so the send fails as it did
            // before the start.
            Assert.Equal(CONNECTION_RES_CODE.FAIL, TCPConnection.SendTCPMessage("127.0.0.1", nPort, "after"));
        }
    }
}
