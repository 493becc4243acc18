/*
 * Applies packages and checks the results on disk and in the INI, at three depths. Whole runs go
 * through MainRun or the agent executable against a local Server. DataParsingProcess is run over a
 * package written straight into the app data folder. The work classes DataParsingWorkForApp,
 * ParsingInfoMgr and VarInfoINIUpdater are called one method at a time. Xml builds each package's
 * ParsingInfo.xml, and Bytes supplies real executables so that a replaced program can be started
 * again. Tests that start processes or relaunch the agent call Agent.Kill on their folders in
 * finally blocks.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace PribeVex.Tests
{
    /// <summary>
    /// Applying a package, through DataParsingProcess, the work classes and FormMain, and the
    /// booter; and the rules they rest on.
    /// </summary>
    public class PatchTests
    {
        /// <summary>
        /// Builds ParsingInfo.xml text with the given type, the fixed EXE_NAME SampleApp.exe and an
        /// absolute HOME_DIR_INFO path, with more inserted before the closing PATCH tag. For
        /// example, Xml("APP", "/opt/app") gives a four-line document with no other entries.
        /// </summary>
        static string Xml(string type, string home, string more = "")
        {
            return "<PATCH>\n  <PARSING_INFO ParsingType=\"" + type + "\" EXE_NAME=\"SampleApp.exe\" />\n  <HOME_DIR_INFO AbsolutePath=\"" + home + "\" />\n" + more + "</PATCH>\n";
        }

        /// <summary>
        /// Reads a file that sits beside the tests in Agent.Dir. The server and booter executables
        /// serve as runnable programs whose bytes differ, so a patched program file can be told
        /// apart from the old one by content.
        /// </summary>
        static byte[] Bytes(string fileInTestFolder)
        {
            return File.ReadAllBytes(Path.Combine(Agent.Dir, fileInTestFolder));
        }

        /// <summary>
        /// Applies an unpacked package of the app data folder as the agent does after a download.
        /// </summary>
        static DataParsingProcess Parse(string package)
        {
            // The package is a folder name relative to Util.GetAppDataPath(), such as "02000200",
            // which the callers write there first.
            DataParsingProcess parsing = new DataParsingProcess(package);
            ManualResetEvent done = new ManualResetEvent(false);
            parsing.RunWorkerCompleted += (s, e) => done.Set();
            parsing.RunWorkerAsync();
            // Waits up to 60 s for the worker; false here means it never completed.
            Assert.True(done.WaitOne(60000));
            return parsing;
        }

        /// <summary>
        /// The tool's package 01_000200 for the program copied into dir: its config with the new
        /// serial and this FileList.ini. It ships no program file: the test host maps
        /// DRAVEZA-NTMS.exe, and the agent ends every other program that uses a program file of
        /// the package.
        /// </summary>
        static void AddToolPackage(Server server, string dir, string fileList)
        {
            // Raises the serial value in the copied config from 000100 to 000200, so the patched
            // config can be recognised afterwards. If the copy holds no <value>000100</value>,
            // Replace leaves it as it is and the later config assertion fails.
            string config = File.ReadAllText(Path.Combine(dir, "DRAVEZA-NTMS.exe.config"));
            server.Add("01_000200_0200_Y", new string[0], "ParsingInfo.xml", Xml("APP", dir),
                "HOME_UPDATE/DRAVEZA-NTMS.exe.config", config.Replace("<value>000100</value>", "<value>000200</value>"),
                "HOME_UPDATE/FileList.ini", fileList);
        }

        /// <summary>
        /// The running copy of SampleApp.exe must be ended, replaced by the booter's bytes and
        /// started again. new.txt must be added and keep.txt, which the package does not carry,
        /// must be kept.
        /// </summary>
        [Fact]
        public void AnAppPackage_EndsTheRunningTarget_PatchesIt_AndStartsIt()
        {
            string home = Agent.Write(Agent.NewDir(), "SampleApp.exe", Bytes("TmsServer.exe"), "keep.txt", "old");
            Process running = Agent.Run(home, "SampleApp.exe", "\"" + home + "\" 0");
            try
            {
                using (Server server = new Server())
                {
                    server.Add("02_000200_0200_Y", new string[0], "ParsingInfo.xml", Xml("APP", home),
                        "HOME_UPDATE/SampleApp.exe", Bytes("DRAVEZA-NTMS-Booter.exe"), "HOME_UPDATE/new.txt", "new");
                    // Installed at serial 000100 and version 0100, against the package's 000200
                    // and 0200. After the patch the PREV_ keys must hold the old pair and the
                    // current keys the new one.
                    Agent.Reset("[Option]", "LAST_SELECTEED_FILE_TYPE=02", "[02]", "FILE_SERIAL=000100", "FILE_VERSION=0100");
                    MainRun run = new MainRun();
                    run.PickLastTarget();
                    Agent.Click(Agent.WaitForm("FormSelectExecutePatch"), "btnPatch");
                    run.EndsWith("업데이트를 성공적으로 완료하였습니다.");
                }
                // The patch must have ended the process it found running. The run is already over,
                // so one second is enough.
                Assert.True(running.WaitForExit(1000));
                Assert.Equal(Bytes("DRAVEZA-NTMS-Booter.exe"), File.ReadAllBytes(Path.Combine(home, "SampleApp.exe")));
                Assert.Equal("new", File.ReadAllText(Path.Combine(home, "new.txt")));
                Assert.Equal("old", File.ReadAllText(Path.Combine(home, "keep.txt")));
                Assert.Equal(new[] { "000100", "0100", "000200", "0200" },
                    new[] { "PREV_FILE_SERIAL", "PREV_FILE_VERSION", "FILE_SERIAL", "FILE_VERSION" }.Select(k => Agent.Ini("02", k)));
                // The program that runs afterwards is the patched file, so the agent must have
                // started the target again after patching.
                Agent.WaitUntil(() => Agent.Running(Path.Combine(home, "SampleApp.exe")).Length > 0, "the patched program", 10000);
            }
            finally
            {
                Agent.Kill(home);
            }
        }

        /// <summary>
        /// For a MOD package the target is the TARGET_DIR_PATH argument, not the RelativePath
        /// "mods". mod.dll is replaced, other.dll is kept, and the home backup folder must be gone
        /// after success.
        /// </summary>
        [Fact]
        public void AModPackage_GoesIntoTheTargetDirPath()
        {
            string target = Agent.Write(Agent.NewDir(), "mod.dll", "old", "other.dll", "other");
            Agent.Reset("[Option]", "LAST_SELECTEED_FILE_TYPE=02");
            // The arguments are comma-separated KEY="value" pairs, here the file index and the
            // target folder.
            Assert.True(InfoData.Instance.ApplyArgsToVarInfo("FILE_INDEX=\"02\",TARGET_DIR_PATH=\"" + target + "\""));
            Agent.Write(Util.GetAppDataPath(), "02000200/ParsingInfo.xml",
                "<PATCH>\n  <PARSING_INFO ParsingType=\"MOD\" />\n  <HOME_DIR_INFO RelativePath=\"mods\" />\n</PATCH>\n", "02000200/HOME_UPDATE/mod.dll", "new");

            Assert.Equal(Define.E_RESULT_CODE.E_RC_SUCCESS, Parse("02000200").GetResCode());
            Assert.Equal("new", File.ReadAllText(Path.Combine(target, "mod.dll")));
            Assert.Equal("other", File.ReadAllText(Path.Combine(target, "other.dll")));
            Assert.False(Directory.Exists(Path.Combine(Util.GetAppDataPath(), Define.TEMP_HOMBACKUP_DIRECTORY)));
        }

        [Fact]
        public void FailedPatches_RollBack_AndEndWithTheirOwnMessage()
        {
            string home = Agent.Write(Agent.NewDir(), "SampleApp.exe", "old");
            string docs = Agent.Write(Agent.NewDir(), "manual.txt", "old");
            using (Server server = new Server())
            {
                // The documents' patch data is missing: the program's folder is restored from its backup.
                server.Add("02_000200_0200_Y", new string[0], "ParsingInfo.xml", Xml("APP", home, "  <DOC_DIR_INFO AbsolutePath=\"" + docs + "\" />\n"),
                    "HOME_UPDATE/SampleApp.exe", "new");
                Agent.Reset("[Option]", "LAST_SELECTEED_FILE_TYPE=02", "[02]", "FILE_SERIAL=000100");
                MainRun missingData = new MainRun();
                missingData.PickLastTarget();
                Agent.Click(Agent.WaitForm("FormSelectExecutePatch"), "btnPatch");
                // The home folder must be restored from its backup, so SampleApp.exe reads "old"
                // again and FILE_SERIAL stays 000100.
                missingData.EndsWith("패치 파일 손실 발생");
                Assert.Equal("old", File.ReadAllText(Path.Combine(home, "SampleApp.exe")));
                Assert.Equal("000100", Agent.Ini("02", "FILE_SERIAL"));

                // A package without ParsingInfo.xml. Reset puts the installed serial back to
                // 000100 before each run, so the outcome of one run does not carry into the next.
                server.Add("02_000300_0300_Y", new string[0], "HOME_UPDATE/SampleApp.exe", "new");
                Agent.Reset("[Option]", "LAST_SELECTEED_FILE_TYPE=02", "[02]", "FILE_SERIAL=000100");
                MainRun noParsingInfo = new MainRun();
                noParsingInfo.PickLastTarget();
                Agent.Click(Agent.WaitForm("FormSelectExecutePatch"), "btnPatch");
                noParsingInfo.EndsWith("패치 경로 파일 식별 불가");

                // A module that the stand-in server has loaded keeps the patch waiting; cancel ends it.
                server.Add("02_000400_0400_Y", new string[0], "ParsingInfo.xml", Xml("MOD", home), "HOME_UPDATE/mscorlib.dll", "new");
                Agent.Reset("[Option]", "LAST_SELECTEED_FILE_TYPE=02", "[02]", "FILE_SERIAL=000100");
                MainRun cancelled = new MainRun();
                cancelled.PickLastTarget();
                Agent.Click(Agent.WaitForm("FormSelectExecutePatch"), "btnPatch");
                // The busy form lists the programs that hold package files. The test waits for its
                // cancel button to become visible, checks that at least one program is listed, and
                // then cancels.
                Form busy = Agent.WaitForm("frmItemMustBeClose");
                Agent.WaitUntil(() => Agent.Get<Button>(busy, "btCancel").Visible, "the cancel button");
                Assert.True(Agent.Read(busy, () => Agent.Get<ListBox>(busy, "ltbApps").Items.Count) > 0);
                Agent.Click(busy, "btCancel");
                cancelled.EndsWith("사용자 업데이트 취소");
                // After the cancel, the home folder is untouched.
                Assert.Equal("old", File.ReadAllText(Path.Combine(home, "SampleApp.exe")));
            }

            // A relaunched run whose package fails with an unidentified error goes back to the previous serial and version.
            Agent.Reset("[Option]", "LAST_SELECTEED_FILE_TYPE=02", "REBOOTED=True", "[02]", "FILE_SERIAL=000200", "FILE_VERSION=0200", "PREV_FILE_SERIAL=000100", "PREV_FILE_VERSION=0100");
            // Unlike the other runs, no target is picked. With REBOOTED=True the run works on the
            // package already left in app data, here of type FW.
            Agent.Write(Util.GetAppDataPath(), "02000200/ParsingInfo.xml", Xml("FW", home));
            new MainRun().EndsWith("식별 불가능한 에러");
            // Serial and version must be back at their PREV_ values, and REBOOTED must be reset to
            // False so the next start is an ordinary one.
            Assert.Equal(new[] { "000100", "0100", "False" }, new[] { Agent.Ini("02", "FILE_SERIAL"), Agent.Ini("02", "FILE_VERSION"), Agent.Ini("Option", "REBOOTED") });
        }

        [Fact]
        public void TheToolsOwnPackage_IsPatchedAside_AndFinishedByTheRelaunchedAgent()
        {
            string dir = Agent.CopyProgram();
            try
            {
                using (Server server = new Server())
                {
                    // The new FileList.ini lists entry 01 and an entry 03 the INI did not have.
                    // After the relaunch, entry 03 is expected at serial 000000.
                    AddToolPackage(server, dir, "[01]\r\nFILE_INDEX=01\r\nFILE_NAME=DRAVEZA-NTMS.exe\r\n[03]\r\nFILE_INDEX=03\r\nFILE_NAME=Other.exe\r\n");
                    Agent.Run(dir, "DRAVEZA-NTMS.exe", "FILE_INDEX=\"01\"");
                    Agent.PressReturnOn("[업데이트 안내]");

                    // The booter starts the agent again, which deletes the originals set aside.
                    Agent.WaitUntil(() => Agent.TodaysLog().Contains("DeleteDummyFiles : " + dir) && Agent.Running(dir).Length == 0, "the relaunched agent", 90000);
                }
                // No DUMMY_ file may remain, REBOOTED must be False again, and entry 01 and the
                // config must carry the new serial 000200.
                Assert.Empty(Directory.GetFiles(dir, "DUMMY_*"));
                Assert.Equal("False", Agent.Ini("Option", "REBOOTED", dir));
                Assert.Equal("000200", Agent.Ini("01", "FILE_SERIAL", dir));
                Assert.Equal("000000", Agent.Ini("03", "FILE_SERIAL", dir));
                Assert.Contains("<value>000200</value>", File.ReadAllText(Path.Combine(dir, "DRAVEZA-NTMS.exe.config")));
            }
            finally
            {
                Agent.Kill(dir);
            }
        }

        [Fact]
        public void AnAppRequest_AnsweredWithTheToolsPackage_PatchesTheToolFirst_ThenTheApp()
        {
            string dir = Agent.CopyProgram();
            string home = Agent.NewDir();
            try
            {
                using (Server server = new Server())
                {
                    // Passes the copied FileList.ini unchanged, so the tool package adds no new
                    // entries here.
                    AddToolPackage(server, dir, File.ReadAllText(Path.Combine(dir, "FileList.ini")));
                    server.Add("02_000200_0200_Y", new string[0], "ParsingInfo.xml", Xml("APP", home), "HOME_UPDATE/SampleApp.exe", Bytes("DRAVEZA-NTMS-Booter.exe"));
                    Agent.Run(dir, "DRAVEZA-NTMS.exe", "FILE_INDEX=\"02\",FILE_SERIAL=\"000100\"");
                    Agent.PressReturnOn("[업데이트 안내]");
                    // A second dialog follows the update notice and has to be confirmed before the
                    // tool is patched and relaunched.
                    Agent.PressReturnOn("주의");

                    // After the relaunch, the pending application update asks again.
                    Agent.PressReturnOn("[업데이트 안내]", 90000);
                    // The app update counts as done when entry 02 reaches serial 000200 and no
                    // process of the agent's folder is left. Two AU requests mean one before the
                    // relaunch and one after it.
                    Agent.WaitUntil(() => Agent.Ini("02", "FILE_SERIAL", dir) == "000200" && Agent.Running(dir).Length == 0, "the application update", 60000);
                    Assert.Equal(2, server.Requests("AU"));
                }
                Assert.Equal("000200", Agent.Ini("01", "FILE_SERIAL", dir));
                // DO_APP_PATCH must be False once the pending app update has been applied.
                Assert.Equal("False", Agent.Ini("Option", "DO_APP_PATCH", dir));
                Assert.Equal(Bytes("DRAVEZA-NTMS-Booter.exe"), File.ReadAllBytes(Path.Combine(home, "SampleApp.exe")));
            }
            finally
            {
                Agent.Kill(dir);
                Agent.Kill(home);
            }
        }

        [Fact]
        public void OcxFiles_AreRegisteredAfterThePatch()
        {
            string home = Agent.NewDir();
            string marker = Path.Combine(home, "registered");
            // Two sources for shared libraries. In reg.c, DllRegisterServer creates the marker
            // file. In bad.c, DllRegisterServer returns a negative value, a failing HRESULT.
            string source = Agent.Write(Agent.NewDir(), "reg.c", "#include <stdio.h>\nint DllRegisterServer(void) { FILE *f = fopen(\"" + marker + "\", \"w\"); fclose(f); return 0; }\n",
                "bad.c", "int DllRegisterServer(void) { return (int)0x80004005; }\n");
            foreach (string name in new[] { "reg", "bad" })
                Process.Start(new ProcessStartInfo("gcc", "-shared -fPIC -o \"" + source + "/" + name + ".ocx\" \"" + source + "/" + name + ".c\"") { UseShellExecute = false }).WaitForExit();
            Agent.Reset("[Option]", "LAST_SELECTEED_FILE_TYPE=02");
            // Only reg.ocx is packaged, as Reg.ocx. After Parse, the marker file shows that
            // applying the package called its registration.
            Agent.Write(Util.GetAppDataPath(), "02000200/ParsingInfo.xml", Xml("APP", home), "02000200/HOME_UPDATE/Reg.ocx", File.ReadAllBytes(Path.Combine(source, "reg.ocx")));

            Assert.Equal(Define.E_RESULT_CODE.E_RC_SUCCESS, Parse("02000200").GetResCode());
            Assert.True(File.Exists(marker));

            // A registration that answers with a failure code is no success.
            Assert.True(Util.UpdateRegsvr32(Path.Combine(home, "Reg.ocx")));
            // The failing library is registered straight from the source folder and must give
            // false.
            Assert.False(Util.UpdateRegsvr32(Path.Combine(source, "bad.ocx")));
        }

        [Fact]
        public void TheBooter_WaitsUntilNoAgentRuns_ThenStartsIt()
        {
            string dir = Agent.CopyProgram();
            string agentExe = Path.Combine(dir, "DRAVEZA-NTMS.exe");
            try
            {
                // Given a program that does not exist, the booter must print the cannot-identify
                // message as its first output line.
                Process missing = Agent.Run(dir, "DRAVEZA-NTMS-Booter.exe", "x Missing.exe", true);
                Assert.Equal("실행파일을 식별할 수 없습니다.", missing.StandardOutput.ReadLine());

                Process first = Agent.Run(dir, "DRAVEZA-NTMS.exe");
                Agent.WaitUntil(() => Agent.Running(agentExe).Length == 1, "the agent");
                Process booter = Agent.Run(dir, "DRAVEZA-NTMS-Booter.exe", "", true);
                // Three seconds after the booter starts, only the first agent may run, so the
                // booter does not start another while one is alive.
                Thread.Sleep(3000);
                Assert.Equal(new[] { first.Id }, Agent.Running(agentExe));

                first.Kill();
                // Killing the first agent releases the booter. It must print its completion line
                // and start an agent with a new process id.
                Assert.Equal("작업을 완료하였습니다.", booter.StandardOutput.ReadLine());
                Agent.WaitUntil(() => Agent.Running(agentExe).Length == 1, "the started agent");
                Assert.NotEqual(first.Id, Agent.Running(agentExe)[0]);
            }
            finally
            {
                Agent.Kill(dir);
            }
        }

        [Fact]
        public void Dummies_AreRenamedAside_Reverted_AndDeleted()
        {
            // target holds a.txt, sub/b.txt and c.txt. patch holds replacements for the first two
            // and a new.txt with no original.
            string target = Agent.Write(Agent.NewDir(), "a.txt", "a", "sub/b.txt", "b", "c.txt", "c");
            string patch = Agent.Write(Agent.NewDir(), "a.txt", "A", "sub/b.txt", "B", "new.txt", "N");
            // A ParsingInfoMgr over an empty folder is enough, because the methods below take
            // their paths as arguments.
            DataParsingWorkForApp work = new DataParsingWorkForApp(new ParsingInfoMgr(Agent.NewDir()));

            // In folder mode (true), only target files that have a patch counterpart are renamed
            // to DUMMY_ names in their own folder. c.txt has no counterpart and stays as it is.
            Assert.True(work.RenameWorkFunc(target, patch, true));
            Assert.Equal("a", File.ReadAllText(Path.Combine(target, "DUMMY_a.txt")));
            Assert.Equal("b", File.ReadAllText(Path.Combine(target, "sub", "DUMMY_b.txt")));
            Assert.False(File.Exists(Path.Combine(target, "a.txt")));
            Assert.Equal("c", File.ReadAllText(Path.Combine(target, "c.txt")));

            // A failed patch: the patched files go, the originals come back.
            Util.DirectoryCopy(patch, target, true);
            // Revert removes the patched files, including new.txt, which had no original, and
            // renames each DUMMY_ file back.
            Assert.True(work.RevertDummyFiles(target, patch, true));
            Assert.Equal("a", File.ReadAllText(Path.Combine(target, "a.txt")));
            Assert.Equal("b", File.ReadAllText(Path.Combine(target, "sub", "b.txt")));
            Assert.False(File.Exists(Path.Combine(target, "new.txt")));
            Assert.Empty(Directory.GetFiles(target, "DUMMY_*", SearchOption.AllDirectories));

            // A patch that took: the originals set aside are deleted.
            Assert.True(work.RenameWorkFunc(target, patch, true));
            Util.DirectoryCopy(patch, target, true);
            Assert.True(work.DeleteDummyFiles(target, true));
            Assert.Empty(Directory.GetFiles(target, "DUMMY_*", SearchOption.AllDirectories));
            Assert.Equal("A", File.ReadAllText(Path.Combine(target, "a.txt")));

            // A file entry, whose patch file differs from it only in case: set aside, then reverted.
            string file = Path.Combine(target, "c.txt"), patchFile = Path.Combine(Agent.Write(Agent.NewDir(), "C.TXT", "C"), "C.TXT");
            // File mode (false). The patch file C.TXT differs from c.txt only in case, and the
            // original is set aside under its own name as DUMMY_c.txt.
            Assert.True(work.RenameWorkFunc(file, patchFile, false));
            Assert.Equal("c", File.ReadAllText(Path.Combine(target, "DUMMY_c.txt")));
            // File.Copy without overwrite succeeds because c.txt has been renamed away.
            File.Copy(patchFile, file);
            Assert.True(work.RevertDummyFiles(file, patchFile, false));
            Assert.Equal("c", File.ReadAllText(file));
            Assert.False(File.Exists(Path.Combine(target, "DUMMY_c.txt")));

            // A package without FileList.ini leaves the targets as they are.
            Agent.Reset("[Option]", "LAST_SELECTEED_FILE_TYPE=02");
            // An empty folder has no FileList.ini. The update must still report success and leave
            // the INI's entries 01 and 02 as they were.
            VarInfoINIUpdater noFileList = new VarInfoINIUpdater(Agent.NewDir());
            Assert.Equal(Define.E_RESULT_CODE.E_RC_SUCCESS, noFileList.ApplyVarInfoUpdateDatas());
            ((IDisposable)noFileList).Dispose();
            Assert.Equal(new[] { "01", "02" }, InfoData.Instance.PatchTargetInfos.Keys);
        }

        [Fact]
        public void Rollback_KeepsThePatchError_OrNamesTheLostBackup()
        {
            string home = Agent.Write(Agent.NewDir(), "app.txt", "old");
            string package = Agent.Write(Agent.NewDir(), "ParsingInfo.xml", Xml("APP", home));
            Agent.Reset("[Option]", "LAST_SELECTEED_FILE_TYPE=02");
            DataParsingWorkForApp work = new DataParsingWorkForApp(new ParsingInfoMgr(package));

            // Without a backup, the patch error is turned into the matching BACKUP_DIR_MISSING_W_
            // code for each of the two errors.
            Assert.Equal(Define.E_RESULT_CODE.E_RC_P_ERROR_BACKUP_DIR_MISSING_W_PATCH_DIR_OR_FILE_MISSING, work.Rollback(Define.E_RESULT_CODE.E_RC_P_ERROR_PATCH_DIR_OR_FILE_MISSING));
            Assert.Equal(Define.E_RESULT_CODE.E_RC_P_ERROR_BACKUP_DIR_MISSING_W_COPY_PATCH_TO_ORIGINAL, work.Rollback(Define.E_RESULT_CODE.E_RC_P_ERROR_COPY_PATCH_TO_ORIGINAL));

            Assert.Equal(Define.E_RESULT_CODE.E_RC_SUCCESS, work.Make_BackUp());
            // Simulates a half-applied patch. Rollback from the backup made just before must
            // return the given error unchanged and restore "old".
            File.WriteAllText(Path.Combine(home, "app.txt"), "half patched");
            Assert.Equal(Define.E_RESULT_CODE.E_RC_P_ERROR_COPY_PATCH_TO_ORIGINAL, work.Rollback(Define.E_RESULT_CODE.E_RC_P_ERROR_COPY_PATCH_TO_ORIGINAL));
            Assert.Equal("old", File.ReadAllText(Path.Combine(home, "app.txt")));
        }

        [Fact]
        public void ParsingInfo_GivesTheTypeAndThePathsOfEachEntry()
        {
            Agent.Reset("[Option]", "LAST_SELECTEED_FILE_TYPE=02");
            // An APP package with an absolute home, a relative DOC_DIR_INFO and an ETC_INFO file
            // entry with Position, Type and IsNew.
            string package = Agent.Write(Agent.NewDir(), "ParsingInfo.xml", Xml("APP", "/opt/app",
                "  <DOC_DIR_INFO RelativePath=\"docs\" />\n  <ETC_INFO AbsolutePath=\"/etc/app.conf\" Position=\"conf\" Type=\"F\" IsNew=\"True\" />\n"));
            ParsingInfoMgr app = new ParsingInfoMgr(package);
            Assert.Equal(Define.E_RESULT_CODE.E_RC_SUCCESS, app.eResultCode);
            Assert.Equal(Define.ParsingType.PTE_APP, app.parsingType);
            Assert.Equal("SampleApp.exe", app.GetExeFileName());
            PatchInfo home = app.GetPatchInfoByDirType(Define.ORDER_DIRECTORY_TYPE.HOME);
            // For home /opt/app, the expected paths are the target itself, the package's
            // HOME_UPDATE folder, and tmpHOMEDirectory under app data as the backup.
            Assert.Equal(new[] { "/opt/app", Path.Combine(package, "HOME_UPDATE"), Path.Combine(Util.GetAppDataPath(), "tmpHOMEDirectory") }, new[] { home.TargetPath, home.PatchDataPath, home.BackupPath });
            Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "docs"), app.GetPatchInfoByDirType(Define.ORDER_DIRECTORY_TYPE.DOCUMENTS).TargetPath);
            PatchInfo etc = app.PatchInfoList.Last();
            // For an ETC entry, the patch data lies under ETC_UPDATE and then its Position, so
            // "conf" gives package/ETC_UPDATE/conf.
            Assert.Equal(new[] { "/etc/app.conf", Path.Combine(package, "ETC_UPDATE", "conf"), "F" }, new[] { etc.TargetPath, etc.PatchDataPath, etc.FileType });
            Assert.True(etc.IsNew);

            File.WriteAllText(Path.Combine(package, "ParsingInfo.xml"), "<PATCH>\n  <PARSING_INFO ParsingType=\"MOD\" />\n  <HOME_DIR_INFO RelativePath=\"x\" />\n</PATCH>\n");
            ParsingInfoMgr mod = new ParsingInfoMgr(package);
            Assert.Equal(Define.ParsingType.PTE_MOD, mod.parsingType);
            // For MOD, the RelativePath "x" is not used. The expected home is
            // TMS_Downloader/SampleApp.exe under the Personal folder, even though this XML has no
            // EXE_NAME.
            Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "TMS_Downloader", "SampleApp.exe"), mod.GetPatchInfoByDirType(Define.ORDER_DIRECTORY_TYPE.HOME).TargetPath);

            File.WriteAllText(Path.Combine(package, "ParsingInfo.xml"), "<PATCH>\n  <PARSING_INFO ParsingType=\"XYZ\" />\n  <HOME_DIR_INFO />\n</PATCH>\n");
            ParsingInfoMgr unknown = new ParsingInfoMgr(package);
            Assert.Equal(Define.ParsingType.PTE_NONE, unknown.parsingType);
            // An unknown type gives PTE_NONE, and a HOME_DIR_INFO without a path gives the
            // missing-patch-dir error.
            Assert.Equal(Define.E_RESULT_CODE.E_RC_P_ERROR_PATCH_DIR_OR_FILE_MISSING, unknown.eResultCode);

            // A folder without ParsingInfo.xml gives the XML-not-found error.
            Assert.Equal(Define.E_RESULT_CODE.E_RC_P_ERROR_PATH_INFO_XML_NOT_FOUND, new ParsingInfoMgr(Agent.NewDir()).eResultCode);

            // An element with an end tag, and relative paths with no Environment attribute.
            File.WriteAllText(Path.Combine(package, "ParsingInfo.xml"), "<PATCH>\n  <PARSING_INFO ParsingType=\"APP\" EXE_NAME=\"SampleApp.exe\">\n    <NOTE />\n  </PARSING_INFO>\n"
                + "  <HOME_DIR_INFO RelativePath=\"app\" />\n  <SYS_DIR_INFO RelativePath=\"sys\" />\n</PATCH>\n");
            ParsingInfoMgr closed = new ParsingInfoMgr(package);
            Assert.Equal(Define.ParsingType.PTE_APP, closed.parsingType);
            Assert.Equal("SampleApp.exe", closed.GetExeFileName());
            // Relative paths without an Environment attribute resolve by entry: home under
            // ProgramFiles and system under System. A child element inside PARSING_INFO does not
            // disturb the type or the exe name.
            Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "app"), closed.GetPatchInfoByDirType(Define.ORDER_DIRECTORY_TYPE.HOME).TargetPath);
            Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "sys"), closed.GetPatchInfoByDirType(Define.ORDER_DIRECTORY_TYPE.SYSTEM).TargetPath);
        }
    }
}
