/*
 * Holds one TCP connection to the TMS server, with the address taken from the application settings
 * and the port from Define. ConnectSocket must run first, since it creates the client and the
 * stream that SendData and ReadData use; CloseSocket ends the connection. Connect, send and read
 * log each failure through Util.AgentLogPrint and report it as a return code instead of throwing,
 * so a call made before connecting also returns -1.
 */
using System;
using System.IO;
using System.Net.Sockets;

namespace PribeVex
{
    /// <summary>
    /// TMS 서버(설정 TMS_SERVER_IP : Define.TMS_SERVER_PORT_REAL)와의 TCP 통신
    /// </summary>
    class DravezaSocket
    {
        /// <summary>
        /// Serves both as the connect wait and as the send and receive timeout, so a silent server
        /// makes ReadData return 0 after 10 seconds.
        /// </summary>
        private const int TIMEOUT_MS = 10000;

        private TcpClient client;
        private NetworkStream stream;

        /// <summary>
        /// 접속 성공 0, 실패 -1
        /// </summary>
        public int ConnectSocket()
        {
            try
            {
                client = new TcpClient();
                client.ReceiveTimeout = TIMEOUT_MS;
                client.SendTimeout = TIMEOUT_MS;
                // The send and receive timeouts do not bound a connect, so the wait is limited
                // here. A refused connection makes Wait throw, which the catch below turns into
                // -1.
                if (!client.ConnectAsync(Properties.Settings.Default.TMS_SERVER_IP, Define.TMS_SERVER_PORT_REAL).Wait(TIMEOUT_MS))
                {
                    Util.AgentLogPrint("Err : ConnectSocket timeout");
                    return -1;
                }
                stream = client.GetStream();
                return 0;
            }
            catch (Exception e)
            {
                Util.AgentLogPrint(String.Format("Err : ConnectSocket : {0}", e.Message));
                return -1;
            }
        }

        /// <summary>
        /// len 바이트를 모두 보내면 0, 실패 -1
        /// </summary>
        public int SendData(byte[] data, int len)
        {
            try
            {
                stream.Write(data, 0, len);
                return 0;
            }
            catch (Exception e)
            {
                Util.AgentLogPrint(String.Format("Err : SendData : {0}", e.Message));
                return -1;
            }
        }

        /// <summary>
        /// 읽은 바이트 수, Timeout 0, 오류 또는 연결 끊김 -1
        /// </summary>
        public int ReadData(ref byte[] buf)
        {
            try
            {
                int len = stream.Read(buf, 0, buf.Length);
                // Read gives 0 only when the peer has closed the connection, so that case is
                // reported as -1 and 0 is kept for a timeout.
                return (len > 0) ? len : -1;
            }
            catch (IOException e) when ((e.InnerException as SocketException)?.SocketErrorCode == SocketError.TimedOut)
            {
                Util.AgentLogPrint("Err : ReadData timeout");
                return 0;
            }
            catch (Exception e)
            {
                Util.AgentLogPrint(String.Format("Err : ReadData : {0}", e.Message));
                return -1;
            }
        }

        public void CloseSocket()
        {
            if (client != null)
            {
                client.Close();
            }
        }
    }
}
