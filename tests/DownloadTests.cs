/*
 * Drives the version check and the download against a local Server, which serves packages
 * registered under keys such as 02_000200_0200_N, while Agent prepares the INI and reads results
 * back. Whole runs go through MainRun and the FormSelectExecutePatch dialog, or through the agent
 * executable in a copied folder. The lower levels are called directly: VersionCheckProcess,
 * UpgradeProcess and DravezaSpec, whose Instance holds the parsed answer fields between calls. The
 * CRC test answers on Define.TMS_SERVER_PORT_REAL with its own TcpListener instead of a Server.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace PribeVex.Tests
{
    /// <summary>
    /// The version check, the download and the exit button, against the TMS stand-in; and the
    /// error paths they rest on.
    /// </summary>
    public class DownloadTests
    {
        /// <summary>
        /// A minimal ParsingInfo.xml that names only the APP type and SampleApp.exe. These tests
        /// put it in a package but never apply it, and the download test compares the unpacked copy
        /// with it as text.
        /// </summary>
        const string ParsingInfo = "<PATCH>\n  <PARSING_INFO ParsingType=\"APP\" EXE_NAME=\"SampleApp.exe\" />\n</PATCH>\n";

        [Fact]
        public void AnOptionalUpdate_ShowsItsMessages_AndDecliningSavesTheCheckSerial()
        {
            using (Server server = new Server())
            {
                // The string array holds the message lines sent with the answer, and the dialog
                // must show them as the first two lines of txtMessage. The key carries type 02,
                // serial 000200 and version 0200.
                server.Add("02_000200_0200_N", new[] { "새 버전 0200 이 있습니다.", "업데이트 하시겠습니까?" }, "ParsingInfo.xml", ParsingInfo);
                // Agent.Reset writes INI lines in order, section headers and then keys. Type 02 is
                // installed at serial 000100, below the package's 000200, so an update is offered.
                Agent.Reset("[Option]", "LAST_SELECTEED_FILE_TYPE=02", "[02]", "FILE_SERIAL=000100");
                MainRun run = new MainRun();
                run.PickLastTarget();

                Form ask = Agent.WaitForm("FormSelectExecutePatch");
                Assert.Equal(new[] { "새 버전 0200 이 있습니다.", "업데이트 하시겠습니까?" }, Agent.Read(ask, () => Agent.Get<TextBox>(ask, "txtMessage").Lines.Take(2).ToArray()));
                // Declining must store the offered serial as CHECK_SERIAL and leave FILE_SERIAL at
                // 000100. The asserts after the server is disposed check both values.
                Agent.Click(ask, "btnCancel");
                run.EndsWith("[업데이트 취소]");
            }
            Assert.Equal("000200", Agent.Ini("02", "CHECK_SERIAL"));
            Assert.Equal("000100", Agent.Ini("02", "FILE_SERIAL"));
        }

        [Fact]
        public void TheVersionCheck_EndsAsTheServerAnswers()
        {
            using (Server server = new Server())
            {
                server.Add("02_000200_0200_N", new string[0], "ParsingInfo.xml", ParsingInfo);

                // The installed serial equals the package serial, 000200, so the run must end at
                // the up-to-date message.
                Agent.Reset("[Option]", "LAST_SELECTEED_FILE_TYPE=02", "[02]", "FILE_SERIAL=000200");
                MainRun upToDate = new MainRun();
                upToDate.PickLastTarget();
                upToDate.EndsWith("[최신버전]");

                // The stand-in has no package of the tool's type: its code is shown.
                Agent.Reset("[Option]", "LAST_SELECTEED_FILE_TYPE=01");
                MainRun noPackage = new MainRun();
                noPackage.PickLastTarget();
                noPackage.EndsWith("[9002]");
            }

            // The Server is disposed and nothing listens any more, so the same type 02 request
            // must end with the failure message instead.
            Agent.Reset("[Option]", "LAST_SELECTEED_FILE_TYPE=02");
            MainRun noServer = new MainRun();
            noServer.PickLastTarget();
            noServer.EndsWith("통신실패!!");
        }

        [Fact]
        public void UpdateCheck_ComparesTheServerSerialWithTheInstalledOne()
        {
            // Installed serial 000100 and a CHECK_SERIAL of 000300, as a decline leaves it. Only
            // the VC fields of the spec change between the calls below, so each result depends
            // only on the server serial and the essential flag.
            Agent.Reset("[Option]", "LAST_SELECTEED_FILE_TYPE=02", "RESERVED_VERSION_CHECK=True", "[02]", "FILE_SERIAL=000100", "CHECK_SERIAL=000300");
            VersionCheckProcess check = new VersionCheckProcess();
            DravezaSpec spec = DravezaSpec.Instance;

            // Expected mapping: 000100 equals the installed serial, so no update. 000300 equals
            // CHECK_SERIAL, so check update. 000200 is newer and not the checked serial; it is
            // essential only for an upper-case Y, so "y" gives a select update. 000050 is older,
            // so no update.
            spec.VC_FILE_SERIAL = "000100";
            Assert.Equal(Define.VERSION_CHECK_RESULT_NO_UPDATE, check.UpdateCheck());
            spec.VC_FILE_SERIAL = "000300";
            Assert.Equal(Define.VERSION_CHECK_RESULT_CHECK_UPDATE, check.UpdateCheck());
            spec.VC_FILE_SERIAL = "000200";
            spec.VC_FILE_ESSENTIAL = "Y";
            Assert.Equal(Define.VERSION_CHECK_RESULT_ESSENTIAL_UPDATE, check.UpdateCheck());
            spec.VC_FILE_ESSENTIAL = "y";
            Assert.Equal(Define.VERSION_CHECK_RESULT_SELECT_UPDATE, check.UpdateCheck());
            spec.VC_FILE_SERIAL = "000050";
            Assert.Equal(Define.VERSION_CHECK_RESULT_NO_UPDATE, check.UpdateCheck());
        }

        [Fact]
        public void AnAnswerWhoseCrcDoesNotMatch_FailsTheVersionCheck()
        {
            Agent.Reset("[Option]", "LAST_SELECTEED_FILE_TYPE=02");
            // Answers a single version check itself, on loopback at the real TMS port, which is
            // where the process under test connects.
            TcpListener listener = new TcpListener(IPAddress.Loopback, Define.TMS_SERVER_PORT_REAL);
            listener.Start();
            Thread server = new Thread(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    stream.Read(new byte[1024], 0, 1024);
                    // Builds a 435-byte answer of spaces. The header text goes at the start, byte
                    // 3 at index 432, and a CRC16 over the first 433 bytes in the last two.
                    // Flipping every bit of the first CRC byte makes only the checksum wrong; the
                    // length and framing stay correct.
                    byte[] answer = Enumerable.Repeat((byte)' ', 435).ToArray();
                    System.Text.Encoding.ASCII.GetBytes("\x02VC0433").CopyTo(answer, 0);
                    answer[432] = 3;
                    byte[] crc = new byte[3];
                    DLLFuntion.MakeCRC16(answer, 433, crc);
                    answer[433] = (byte)(crc[0] ^ 0xFF);
                    answer[434] = crc[1];
                    stream.Write(answer, 0, answer.Length);
                }
            });
            server.Start();
            try
            {
                VersionCheckProcess check = new VersionCheckProcess();
                ManualResetEvent done = new ManualResetEvent(false);
                check.RunWorkerCompleted += (s, e) => done.Set();
                check.RunWorkerAsync();
                // The check runs as a background worker and gets 30 s. The result must be the
                // socket CRC error, not a communication failure.
                Assert.True(done.WaitOne(30000));
                Assert.Equal(Define.E_RESULT_CODE.E_RC_ID_ERROR_SOC_CRC, check.GetResultCode());
            }
            finally
            {
                // Joins before stopping, so the accepting thread has finished. The listener is
                // stopped even when an assertion above fails.
                server.Join(10000);
                listener.Stop();
            }
        }

        [Fact]
        public void ADataBlockAnswer_ReadsNumbersPaddedWithZeroBytes()
        {
            // C# has no octal escapes, so "\012" is a zero char followed by "12". The bytes at
            // offset 45 are "000001", two zero bytes and "12". They must parse as block index 1
            // and block size 12, so zero bytes have to count as padding.
            byte[] answer = Enumerable.Repeat((byte)' ', 8329).ToArray();
            System.Text.Encoding.ASCII.GetBytes("\u0002DT8327020000").CopyTo(answer, 0);
            System.Text.Encoding.ASCII.GetBytes("000001\0\012").CopyTo(answer, 45);
            DravezaSpec.Instance.ParsingDataDownload(answer);
            Assert.Equal(new[] { 1, 12 }, new[] { DravezaSpec.Instance.DT_BLOCK_INDEX, DravezaSpec.Instance.DT_BLOCK_SIZE });
        }

        [Fact]
        public void TheDownload_TakesEveryBlock_ChecksTheMd5_AndUnpacksThePackage()
        {
            // Random bytes barely compress, so the gzip package needs several 8192-byte blocks and
            // the multi-block path is exercised.
            byte[] data = new byte[40000];
            new Random(4).NextBytes(data);
            using (Server server = new Server())
            {
                server.Add("02_000200_0200_Y", new string[0], "ParsingInfo.xml", ParsingInfo, "HOME_UPDATE/data.bin", data);
                Agent.Reset("[Option]", "LAST_SELECTEED_FILE_TYPE=02");
                UpgradeProcess upgrade = new UpgradeProcess { WorkerReportsProgress = true };
                ManualResetEvent done = new ManualResetEvent(false);
                upgrade.RunWorkerCompleted += (s, e) => done.Set();
                upgrade.RunWorkerAsync();
                Assert.True(done.WaitOne(60000));

                Assert.Equal(Define.E_RESULT_CODE.E_RC_SUCCESS, upgrade.GetResultCode());
                Assert.Equal("0000", DravezaSpec.Instance.AU_RESCODE);
                Assert.Equal("DT00", DravezaSpec.Instance.DT_RESCODE);
                // The package folder in app data is named from type and serial: 02 and 000200 give
                // 02000200. Its .gz is still there after unpacking, because its length is read
                // below.
                string package = Path.Combine(Util.GetAppDataPath(), upgrade.GetUpdateFilePath());
                Assert.Equal("02000200", upgrade.GetUpdateFilePath());
                // The block count is the .gz length divided by 8192, rounded up. For example, a
                // 20000-byte file gives (20000 + 8191) / 8192 = 3.
                Assert.Equal((new FileInfo(package + ".gz").Length + 8191) / 8192, upgrade.GetBlockTotalCount());
                Assert.True(upgrade.GetBlockTotalCount() > 1);
                Assert.Equal(data, File.ReadAllBytes(Path.Combine(package, "HOME_UPDATE", "data.bin")));
                Assert.Equal(ParsingInfo, File.ReadAllText(Path.Combine(package, "ParsingInfo.xml")));
            }
        }

        [Fact]
        public void TheExitButton_DuringTheDownload_StopsTheAgent()
        {
            // Six million random bytes come to about 732 blocks of 8192, so the exit button is
            // pressed long before the download ends.
            byte[] data = new byte[6000000];
            new Random(11).NextBytes(data);
            string dir = Agent.CopyProgram();
            // This is the .gz path the copied agent writes under ApplicationData. It is deleted
            // first so that the final check sees only what this run left.
            string appData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DRAVEZA-NTMS", "DRAVEZA-NTMS", "1.0.0", "02000200");
            File.Delete(appData + ".gz");
            using (Server server = new Server())
            {
                server.Add("02_000200_0200_Y", new string[0], "ParsingInfo.xml", ParsingInfo, "HOME_UPDATE/data.bin", data);
                try
                {
                    var agent = Agent.Run(dir, "DRAVEZA-NTMS.exe", "FILE_INDEX=\"02\",FILE_SERIAL=\"000100\"");
                    Agent.PressReturnOn("[업데이트 안내]");
                    // Waiting for more than ten DT requests makes sure the download is under way
                    // when exit is pressed.
                    Agent.WaitUntil(() => server.Requests("DT") > 10, "the download");
                    Agent.ClickOn("업데이트 중단");
                    Assert.True(agent.WaitForExit(10000));
                    // Fewer DT requests than data.Length / 8192, which is 732, shows the download
                    // stopped early. After exit, the partial .gz must be gone and FILE_SERIAL must
                    // still be 000100.
                    Assert.True(server.Requests("DT") < data.Length / 8192);
                }
                finally
                {
                    Agent.Kill(dir);
                }
            }
            Assert.False(File.Exists(appData + ".gz"));
            Assert.Equal("000100", Agent.Ini("02", "FILE_SERIAL", dir));
        }
    }
}
