/*
 * Drives the updater end to end through the Agent helpers: each test resets or copies the program,
 * starts it, steers its windows, then reads back the log and the ini sections to check what was
 * saved. The last test calls InfoData directly to pin the rules for choosing a target, filling
 * defaults and building the agent's argument string.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace PribeVex.Tests
{
    /// <summary>
    /// The start, the choice of the target and the log; and the InfoData rules that the targets
    /// rest on.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void Start_OpensTheMainWindow_AndASecondStartSaysItIsRunning()
        {
            Agent.Reset();
            string exe = Path.Combine(Agent.Dir, "DRAVEZA-NTMS.exe");
            Agent.Run(Agent.Dir, "DRAVEZA-NTMS.exe");
            try
            {
                // Waits for both the worker's log line and a live process, so the second start
                // below meets a first instance that is already up.
                Agent.WaitUntil(() => Agent.TodaysLog().Contains("Run : mainStartWorker_DoWork") && Agent.Running(exe).Length > 0, "first start");
                MainRun second = new MainRun();
                Form box = Agent.WaitForm("MessageBoxForm");
                // The box's text is read from its msgbox_text member rather than from the screen.
                Assert.Equal("이미 실행 중 입니다.", Agent.Get<string>(box, "msgbox_text"));
                // Closes the box until the second run ends within 1000 ms.
                Agent.CloseUntil(box, () => second.Closed(1000));
            }
            finally
            {
                // Killing in finally keeps a running first instance from leaking into later tests,
                // even when an assertion fails.
                Agent.Kill(exe);
            }
        }

        [Fact]
        public void AnArgument_ChoosesTheTarget_AndIsSavedToVerInfo()
        {
            // Works in its own copy of the program, so the ini values read back below come from
            // this run alone.
            string dir = Agent.CopyProgram();
            try
            {
                // No server runs: the version check that follows fails and the program ends.
                Assert.True(Agent.Run(dir, "DRAVEZA-NTMS.exe", "FILE_INDEX=\"02\",FILE_SERIAL=\"000150\",FILE_VERSION=\"0150\",CAT_ID=\"12345678\"").WaitForExit(30000));
            }
            finally
            {
                Agent.Kill(dir);
            }
            // Read only after the process has exited, so the program has finished writing its ini.
            Assert.Equal("02", Agent.Ini("Option", "LAST_SELECTEED_FILE_TYPE", dir));
            Assert.Equal("000150", Agent.Ini("02", "FILE_SERIAL", dir));
            Assert.Equal("0150", Agent.Ini("02", "FILE_VERSION", dir));
        }

        [Fact]
        public void AnUnknownTarget_FallsBackToTheOptionDialog()
        {
            string dir = Agent.CopyProgram();
            try
            {
                var agent = Agent.Run(dir, "DRAVEZA-NTMS.exe", "FILE_INDEX=\"99\"");
                // The dialog's close button ends the program without saving a choice.
                Agent.WaitWindow("[업데이트 대상 선택]");
                Agent.ClickOn("닫기");
                Assert.True(agent.WaitForExit(30000));
            }
            finally
            {
                Agent.Kill(dir);
            }
            // Closing the dialog leaves the stored choice at "00": neither the rejected "99" nor a
            // pick was saved.
            Assert.Equal("00", Agent.Ini("Option", "LAST_SELECTEED_FILE_TYPE", dir));
        }

        [Fact]
        public void TheOptionDialog_ListsFileListTargets_AndSavesThePick()
        {
            Agent.Reset();
            MainRun run = new MainRun();
            Form option = Agent.WaitForm("FormOption");
            ListBox targets = Agent.Get<ListBox>(option, "ltbTargets");
            Assert.Equal(new[] { "[01] DRAVEZA-NTMS.exe", "[02] SampleApp.exe" }, Agent.Read(option, () => targets.Items.Cast<string>().ToArray()));
            // Index 1 is the "[02] SampleApp.exe" entry listed above.
            Agent.Read(option, () => targets.SelectedIndex = 1);
            Agent.Click(option, "btnPatch");

            // The pick is saved, and its version check finds no server.
            run.EndsWith("통신실패");
            // Without a directory argument, Ini reads the default program directory that Reset
            // prepared.
            Assert.Equal("02", Agent.Ini("Option", "LAST_SELECTEED_FILE_TYPE"));
        }

        [Fact]
        public void TheLog_TakesLinesWhenActive_AndDropsFilesOlderThan30Days()
        {
            Agent.Reset();
            Directory.CreateDirectory(Agent.LogDir);
            string old = Path.Combine(Agent.LogDir, "TMSLOG-OLD.DAT"), recent = Path.Combine(Agent.LogDir, "TMSLOG-RECENT.DAT");
            File.WriteAllText(old, "");
            File.WriteAllText(recent, "");
            // 31 and 29 days sit on either side of the 30-day limit, so exactly one file should
            // go.
            File.SetLastWriteTime(old, DateTime.Now.AddDays(-31));
            File.SetLastWriteTime(recent, DateTime.Now.AddDays(-29));

            MainRun run = new MainRun();
            Agent.Click(Agent.WaitForm("FormOption"), "btnClose");
            Assert.True(run.Closed(10000));
            Assert.False(File.Exists(old));
            Assert.True(File.Exists(recent));
            File.Delete(recent);
            // The count of 1 confirms that only the older file was removed.
            Assert.Contains("data : DeleteLogFile Complate, Count : 1", Agent.TodaysLog());

            // With logging switched off, a line printed through Util must not reach today's log.
            Agent.Reset("[Option]", "ACTIVATE_LOG=False");
            Util.AgentLogPrint("inactive log line");
            Assert.DoesNotContain("inactive log line", Agent.TodaysLog());
        }

        [Fact]
        public void InfoData_TakesTargetsFromFileList_AndTheirStateFromVerInfo()
        {
            // VerInfo gives target 01 the serial 999999 and target 02 the serial 000123, with 02
            // as the last choice.
            Agent.Reset("[Option]", "LAST_SELECTEED_FILE_TYPE=02", "[01]", "FILE_SERIAL=999999", "[02]", "FILE_SERIAL=000123");
            InfoData info = InfoData.Instance;

            // The tool's own serial comes from its config, never from VerInfo.ini; missing values take defaults.
            Assert.Equal(new[] { "01", "02" }, info.PatchTargetInfos.Keys);
            Assert.Equal("000100", info.PatchTargetInfos["01"].GetElement("FILE_SERIAL"));
            Assert.Equal("000123", info.GetSelectedTargetElement("FILE_SERIAL"));
            // Neither value is set for 02, so they come back as "0000" and "000000".
            Assert.Equal("0000", info.GetSelectedTargetElement("FILE_VERSION"));
            Assert.Equal("000000", info.GetSelectedTargetElement("CHECK_SERIAL"));

            // An unknown index fails and keeps the choice; a path argument rides along but stays out of the agent's arguments.
            Assert.False(info.ApplyArgsToVarInfo("FILE_INDEX=\"99\""));
            Assert.Equal("02", info.LastSelectedFileType);
            Assert.False(info.ApplyArgsToVarInfo("FILE_INDEX=\"99\",FILE_SERIAL=\"000999\",FILE_VERSION=\"0999\""));
            // The failed call wrote neither the serial nor the version it carried.
            Assert.Equal(new[] { "000123", "0000" }, new[] { Agent.Ini("02", "FILE_SERIAL"), Agent.Ini("02", "FILE_VERSION") });
            Assert.True(info.ApplyArgsToVarInfo("FILE_INDEX=\"02\",TARGET_DIR_PATH=\"/tmp/mods\""));
            Assert.Equal("/tmp/mods", info.GetSelectedTargetElement("TARGET_DIR_PATH"));
            Assert.DoesNotContain("TARGET_DIR_PATH", info.MakeArgsByVarInfo());
            // The argument string still carries the selected target's serial from VerInfo.
            Assert.Contains("FILE_SERIAL=\"000123\"", info.MakeArgsByVarInfo());

            // Saving writes the chosen target's section only.
            Assert.Equal("999999", Agent.Ini("01", "FILE_SERIAL"));
            // Section 01 keeps its 999999, while section 02 has gained the default check serial.
            Assert.Equal("000000", Agent.Ini("02", "CHECK_SERIAL"));
        }
    }
}
