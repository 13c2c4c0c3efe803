using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using GUart;
using Xunit;

// All tests share Global's state and the ptys, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GUart.Tests
{
    /// <summary>
    /// The cables that tests/run.sh lays in $GUART_TEST_DIR: on the raw pair the test itself is
    /// the peer (a SerialPort on the far end); on the dev pair stubs/device.py is the board.
    /// </summary>
    public static class TestBoard
    {
        public static readonly string Dir = Environment.GetEnvironmentVariable("GUART_TEST_DIR");
        public static readonly string RawPort = Path.Combine(Dir, "raw-tool");
        public static readonly string DevicePort = Path.Combine(Dir, "dev-tool");
        private static SerialPort peer;

        static TestBoard()
        {
            UserSetPro.FileName = Path.Combine(Dir, "settings.xml");
            // The program's loops and timers run on the thread pool, and the tests leave more of
            // them waiting than one run of the program does.
            ThreadPool.SetMinThreads(64, 64);
        }

        /// <summary>
        /// The far end of the raw pair, opened once, emptied of what earlier tests left.
        /// </summary>
        public static SerialPort Peer
        {
            get
            {
                if (peer == null)
                {
                    peer = new SerialPort(Path.Combine(Dir, "raw-peer"), 115200);
                    peer.ReadTimeout = 3000;
                    peer.Open();
                }
                Thread.Sleep(50);
                peer.DiscardInBuffer();
                return peer;
            }
        }

        /// <summary>
        /// Reads what the tool sent until count bytes came or nothing more comes.
        /// </summary>
        public static byte[] PeerRead(int count)
        {
            byte[] buf = new byte[count];
            int got = 0;
            WaitFor(() =>
            {
                if (peer.BytesToRead > 0)
                    got += peer.Read(buf, got, Math.Min(peer.BytesToRead, count - got));
                return got == count;
            });
            Array.Resize(ref buf, got);
            return buf;
        }

        public static void PeerWrite(string strText)
        {
            byte[] data = Encoding.ASCII.GetBytes(strText);
            peer.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Polls the condition, keeping the window's messages flowing, until it holds or time is up.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int timeoutMs = 5000)
        {
            Stopwatch stw = Stopwatch.StartNew();
            while (!condition())
            {
                if (stw.ElapsedMilliseconds > timeoutMs)
                    return false;
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return true;
        }

        public static void ClosePort()
        {
            Global.serialproc.CloseSeriaPort();
            // The receive loop of the last opening ends when it next sees the port closed.
            Thread.Sleep(50);
        }

        /// <summary>
        /// Opens Global.serialproc on the port as the window does, with fresh settings.
        /// </summary>
        public static void OpenPort(string strPort, bool bGData)
        {
            ClosePort();
            Global.usersets = new UserSet();
            UserSetSeria cfg = Global.usersets.seriacfg;
            cfg.strParaValid = "true";
            cfg.stUartPara.strPortName = strPort;
            cfg.bGData = bGData;
            Global.serialproc.SetSeriaPara(cfg);
            Global.logStream = new LogSteamPro(Path.Combine(Dir, "stream"), 3000);
            Assert.True(Global.serialproc.OpenSeriaPort());
        }
    }
}
