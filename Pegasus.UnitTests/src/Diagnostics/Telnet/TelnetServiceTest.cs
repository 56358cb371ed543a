/*
 * Starts a TelnetService on a loopback port chosen by the OS, connects one TcpClient to it, and
 * drives a session by writing Latin-1 bytes and collecting the replies as ASCII text in
 * m_received. ReadUntil waits for expected text or for the server to close, so tests need no fixed
 * delays. The "listen" command is also checked through Trace.Listeners, which gains one entry and
 * must lose it when the session ends.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Pegasus.Diagnostics;
using Pegasus.Diagnostics.Telnet;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Pegasus.UnitTests.Diagnostics.Telnet
{
    /// <summary> Sessions of the telnet console on a free loopback port. </summary>
    [TestClass]
    public class TelnetServiceTest
    {
        private TelnetService m_service;
        private TcpClient m_client;
        private StringBuilder m_received = new StringBuilder();

        [TestInitialize]
        public void StartService()
        {
            // Binding port 0 makes the OS pick a free port; the listener stops at once so the
            // service can bind it.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            m_service = new TelnetService(port);
            m_service.Start();
            // the service opens its port on its own thread
            for (int i = 0; m_client == null; i++)
            {
                // Retries every 100 ms; once i passes 50 the SocketException is rethrown, after
                // about five seconds.
                try { m_client = new TcpClient("127.0.0.1", port); }
                catch (SocketException) { if (i > 50) throw; Thread.Sleep(100); }
            }
            // A Read that gets nothing for 5 s throws instead of hanging the test.
            m_client.ReceiveTimeout = 5000;
        }

        [TestCleanup]
        public void StopService()
        {
            m_client.Close();
            m_service.Stop();
        }

        [TestMethod]
        public void CommandsAnswer()
        {
            TraceSwitchEx.AllocateTraceSwitch("TelnetTest.Switch", "telnet test switch");
            // a client's option negotiation (IAC DO ECHO, IAC SB ... IAC SE) and a backspace on the
            // empty line are not part of the line
            Send("\xFF\xFD\x01\xFF\xFA\x18\x01\xFF\xF0\bversion\nhelp\nhelp tr\ntr telnettest.s\ntrace telnettest warn\nbogus\n# bogus2\nlisten\n");
            // The marker line is traced only after "Listening" arrives, because it reaches the
            // client only through the listener that "listen" adds.
            ReadUntil("Listening");
            Trace.WriteLine("telnet test marker");
            ReadUntil("telnet test marker");
            Send("listen off\nquit\n");
            // After quit, reading to the server's close captures every reply.
            ReadUntil(null);

            string text = m_received.ToString();
            StringAssert.Contains(text, "Support Assemblies" + Environment.NewLine + "  mscorlib");
            StringAssert.Contains(text, "quit       Close this telnet session.");
            StringAssert.Contains(text, "Usage: trace [ name | all ]");
            StringAssert.Contains(text, "Off     TelnetTest.Switch");
            StringAssert.Contains(text, "Changed TelnetTest.Switch from Off to Warn");
            StringAssert.Contains(text, "Unknown command bogus" + Environment.NewLine);
            Assert.IsFalse(text.Contains("bogus2"));
            StringAssert.Contains(text, "Bye.");
        }

        [TestMethod]
        public void ClosedClientEndsSession()
        {
            // A baseline count keeps the check independent of listeners added elsewhere.
            int listeners = Trace.Listeners.Count;
            Send("listen\n");
            ReadUntil("Listening");
            Assert.AreEqual(listeners + 1, Trace.Listeners.Count);

            // closing without quit must end the session, which takes its listener away
            m_client.Close();
            // Polls up to 50 × 100 ms for the server to notice the closed socket.
            for (int i = 0; i < 50 && Trace.Listeners.Count > listeners; i++)
            {
                Thread.Sleep(100);
            }
            Assert.AreEqual(listeners, Trace.Listeners.Count);
        }

        private void Send(string text)
        {
            // Code page 28591 is ISO-8859-1, which writes each char below U+0100 as one byte of
            // the same value, so \xFF goes out as 0xFF.
            byte[] bytes = Encoding.GetEncoding(28591).GetBytes(text);
            m_client.GetStream().Write(bytes, 0, bytes.Length);
        }

        /// <summary> Reads until the text holds marker, or to the end of the session when null. </summary>
        private void ReadUntil(string marker)
        {
            byte[] buffer = new byte[4096];
            // The whole of m_received is searched, so text read by an earlier call also satisfies
            // the marker.
            while (marker == null || !m_received.ToString().Contains(marker))
            {
                int n = m_client.GetStream().Read(buffer, 0, buffer.Length);
                if (n == 0)
                {
                    // A zero-byte read means the server closed; that passes only when waiting for
                    // the end.
                    Assert.IsNull(marker, "session ended before " + marker);
                    return;
                }
                m_received.Append(Encoding.ASCII.GetString(buffer, 0, n));
            }
        }
    }
}
