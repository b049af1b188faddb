using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Brivono.Algorithm.CSP.Tests
{
    /// <summary>
    /// Frames over TCP: SocketClient connects to a server, sends text, and hands each received
    /// 1024-byte frame to a ReadShmImg queue of BaseSvr.ReadThreads, whose threads InitBLL starts and
    /// whose ProcRun consumes (logs) them.
    /// </summary>
    public class SocketTests
    {
        /// <summary>Waits up to 5 s for text in the captured log.</summary>
        private static bool Logged(TextWriter sync, StringWriter log, string text)
        {
            for (int i = 0; i < 100; i++)
            {
                lock (sync) if (log.ToString().Contains(text)) return true;
                Thread.Sleep(50);
            }
            return false;
        }

        /// <summary>
        /// Starts the reader threads (InitBLL) and a server at ip, connects a SocketClient to it, and
        /// runs talk with the client, the server's end and a wait for text in the log.
        /// </summary>
        private static void Serve(string ip, Action<SocketClient, NetworkStream, Func<string, bool>> talk)
        {
            TextWriter oldOut = Console.Out;
            StringWriter log = new StringWriter();
            TextWriter sync = TextWriter.Synchronized(log);
            TcpListener server = new TcpListener(IPAddress.Parse(ip), 0);
            using (Wafer w = new Wafer())
            {
                w.Cfg.save_ng = false;
                w.Save();
                w.Init(out _, out _);
                Console.SetOut(sync);
                server.Start();
                try
                {
                    SocketClient client = new SocketClient();
                    Assert.True(client.Connect(ip, ((IPEndPoint)server.LocalEndpoint).Port));
                    using (TcpClient peer = server.AcceptTcpClient())
                    {
                        NetworkStream s = peer.GetStream();
                        s.ReadTimeout = 5000;
                        talk(client, s, text => Logged(sync, log, text));
                    }
                }
                finally
                {
                    Console.SetOut(oldOut);
                    server.Stop();
                }
            }
        }

        [Fact]
        public void SentTextArrivesReceivedFramesAreConsumedAndCloseEndsBothThreads()
        {
            Serve("127.0.0.1", (client, s, logged) =>
            {
                client.Send("{\"cmd\":\"start\"}");
                byte[] got = new byte[15];
                for (int n = 0; n < got.Length;) n += s.Read(got, n, got.Length - n);
                Assert.Equal("{\"cmd\":\"start\"}", Encoding.UTF8.GetString(got));

                for (int i = 0; i < 3; i++)
                {
                    byte[] frame = new byte[1024];
                    Encoding.UTF8.GetBytes("frame" + i).CopyTo(frame, 0);
                    s.Write(frame, 0, frame.Length);
                }
                for (int i = 0; i < 3; i++)
                    Assert.True(logged("读取线程(Read-" + (i + 1) + ")第" + i + "帧，长度1024：frame" + i), "frame " + i);

                client.Close();
                Assert.True(logged("接收客户端消息线程退出"));
                Assert.True(logged("发送消息线程退出"));
            });
        }

        [Fact]
        public void FrameSplitAcrossReadsReachesReadersIntact()
        {
            // Any server but 127.0.0.1 sends 1024-byte frames; 127.0.0.2 is this machine too.
            Serve("127.0.0.2", (client, s, logged) =>
            {
                // Frames of 'a' and 'b': the first 500 bytes alone, then the other 524 with the whole second frame.
                byte[] frames = Encoding.ASCII.GetBytes(new string('a', 1024) + new string('b', 1024));
                s.Write(frames, 0, 500);
                Assert.True(logged("socket丢包：500"));
                s.Write(frames, 500, 1548);
                Assert.True(logged("第0帧，长度1024：" + new string('a', 1024)));
                Assert.True(logged("第1帧，长度1024：" + new string('b', 1024)));
                client.Close();
            });
        }

        [Fact]
        public void ServerClosingEndsReceiveThreadAndSendsOverTheDroppedLinkEndSendThread()
        {
            Serve("127.0.0.1", (client, s, logged) =>
            {
                s.Close();
                Assert.True(logged("接收客户端消息线程退出"));
                // The first write draws the server's reset, the second fails.
                client.Send("a");
                client.Send("b");
                Assert.True(logged("发送消息出错"));
                Assert.True(logged("发送消息线程退出"));
                client.Close();
            });
        }
    }
}
