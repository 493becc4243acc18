using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace PribeVex.Tests
{
    /// <summary>
    /// Runs the agent as the program joins its parts: FormMain on a UI thread of this process, or
    /// DRAVEZA-NTMS.exe as a process of its own, both beside FileList.ini in the test output folder.
    /// </summary>
    static class Agent
    {
        public static readonly string Dir = Path.GetDirectoryName(typeof(FormMain).Assembly.Location);
        public static readonly string LogDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "KISLOG");

        public static string VerInfo { get { return Path.Combine(Dir, "VerInfo.ini"); } }

        /// <summary>
        /// A fresh start: VerInfo.ini holds only the given lines, the singletons read the files
        /// again, and the app data folder is empty.
        /// </summary>
        public static void Reset(params string[] verInfoLines)
        {
            // Forms that a failed test left open are closed. The UI thread comes first: the forms
            // that the agent makes on other threads post to it.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
            {
                try { form.BeginInvoke((Action)form.Close); } catch (Exception) { }
            }
            Ui.Invoke(() => { });
            File.Delete(VerInfo);
            if (verInfoLines.Length > 0)
                File.WriteAllLines(VerInfo, verInfoLines);
            typeof(InfoData).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            typeof(DravezaSpec).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            if (Directory.Exists(Util.GetAppDataPath()))
                Directory.Delete(Util.GetAppDataPath(), true);
            Directory.CreateDirectory(Util.GetAppDataPath());
        }

        public static string Ini(string section, string key, string dir = null)
        {
            return DLLFuntion.GetIniValue(section, key, "", Path.Combine(dir ?? Dir, "VerInfo.ini"));
        }

        public static string TodaysLog()
        {
            string path = Path.Combine(LogDir, "TMSLOG-" + DateTime.Now.ToString("yyyyMMdd") + ".DAT");
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        public static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ntms-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Writes files (text or bytes) by their paths inside the folder.
        /// </summary>
        public static string Write(string folder, params object[] pathsAndContents)
        {
            for (int i = 0; i < pathsAndContents.Length; i += 2)
            {
                string path = Path.Combine(folder, (string)pathsAndContents[i]);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                if (pathsAndContents[i + 1] is string text)
                    File.WriteAllText(path, text);
                else
                    File.WriteAllBytes(path, (byte[])pathsAndContents[i + 1]);
            }
            return folder;
        }

        public static void WaitUntil(Func<bool> condition, string what, int ms = 30000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (!condition())
            {
                if (DateTime.Now > end)
                    throw new TimeoutException(what);
                Thread.Sleep(50);
            }
        }

        // ---- Forms in this process ----

        public static T Get<T>(object owner, string field)
        {
            return (T)owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        public static Form WaitForm(string typeName, int ms = 30000)
        {
            Form found = null;
            WaitUntil(() =>
            {
                try
                {
                    found = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == typeName && f.Visible);
                }
                catch (InvalidOperationException)
                {
                }
                return found != null;
            }, typeName, ms);
            return found;
        }

        /// <summary>
        /// Reads a control on its thread, once its form has taken its content.
        /// </summary>
        public static T Read<T>(Control control, Func<T> read, int ms = 30000)
        {
            IAsyncResult done = control.BeginInvoke(read);
            Assert.True(done.AsyncWaitHandle.WaitOne(ms), control.Name + " is busy");
            return (T)control.EndInvoke(done);
        }

        public static void Click(Form form, string button)
        {
            Read(form, () => { Get<Button>(form, button).PerformClick(); return button; });
        }

        /// <summary>
        /// Closes a dialog until the run that it holds goes on: Mono loses a Close that comes
        /// before the dialog's own loop has started.
        /// </summary>
        public static void CloseUntil(Form dialog, Func<bool> goesOn)
        {
            WaitUntil(() =>
            {
                try { dialog.BeginInvoke((Action)dialog.Close); } catch (Exception) { }
                return goesOn();
            }, dialog.Text + " to close");
        }

        // ---- DRAVEZA-NTMS.exe and the other programs as processes ----

        /// <summary>
        /// A copy of the program folder, so that a process patches and relaunches itself there.
        /// </summary>
        public static string CopyProgram()
        {
            string dir = NewDir();
            foreach (string file in Directory.GetFiles(Dir).Where(f => Path.GetFileName(f) != "VerInfo.ini"))
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            return dir;
        }

        /// <summary>
        /// Starts the program under Mono; the test ends it with Kill.
        /// </summary>
        public static Process Run(string dir, string exe, string args = "", bool output = false)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(dir, exe) + "\" " + args)
            {
                WorkingDirectory = dir,
                UseShellExecute = false,
                RedirectStandardOutput = output
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(info);
        }

        /// <summary>
        /// Processes whose command line names this file, or a file in this folder.
        /// </summary>
        public static int[] Running(string path)
        {
            return Directory.GetDirectories("/proc").Select(Path.GetFileName).Where(d => d.All(char.IsDigit)).Where(pid =>
            {
                try { return File.ReadAllText("/proc/" + pid + "/cmdline").Split('\0').Any(a => a.StartsWith(path)); }
                catch (IOException) { return false; }
            }).Select(int.Parse).ToArray();
        }

        public static void Kill(string path)
        {
            foreach (int pid in Running(path))
            {
                try { Process.GetProcessById(pid).Kill(); } catch (Exception) { }
            }
        }

        static string Shell(string file, string args)
        {
            Process p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true });
            string text = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return text;
        }

        /// <summary>
        /// Waits for a window that shows this text: xwininfo lists each control's window by its text.
        /// </summary>
        public static void WaitWindow(string text, int ms = 60000)
        {
            WaitUntil(() => Shell("xwininfo", "-root -tree").Contains("\"" + text), text, ms);
            Thread.Sleep(500);
        }

        /// <summary>
        /// Presses Return, which the focused button of the dialog that shows this text takes.
        /// </summary>
        public static void PressReturnOn(string text, int ms = 60000)
        {
            WaitWindow(text, ms);
            Shell("xdotool", "key Return");
        }

        /// <summary>
        /// Clicks the window that shows this text.
        /// </summary>
        public static void ClickOn(string text)
        {
            string line = Shell("xwininfo", "-root -tree").Split('\n').First(l => l.Contains("\"" + text + "\""));
            Shell("xdotool", "mousemove --window " + line.Trim().Split(' ')[0] + " 5 5 click 1");
        }
    }

    /// <summary>
    /// The TmsServer stand-in on 127.0.0.1:10301, serving the packages added to its folder.
    /// </summary>
    sealed class Server : IDisposable
    {
        public readonly string Packages = Agent.NewDir();
        readonly Process process;

        readonly System.Collections.Concurrent.ConcurrentQueue<string> requests = new System.Collections.Concurrent.ConcurrentQueue<string>();

        public Server()
        {
            process = Agent.Run(Agent.Dir, "TmsServer.exe", "\"" + Packages + "\"", true);
            process.OutputDataReceived += (s, e) => { if (e.Data != null) requests.Enqueue(e.Data); };
            process.BeginOutputReadLine();
            Agent.WaitUntil(() => Requests("TmsServer:") == 1 || process.HasExited, "the TMS stand-in");
            Assert.False(process.HasExited, "the TMS stand-in did not start");
        }

        /// <summary>
        /// How many requests of this type (VC, AU, DT) the stand-in has answered.
        /// </summary>
        public int Requests(string type)
        {
            return requests.Count(r => r.StartsWith(type));
        }

        /// <summary>
        /// A package TYPE_SERIAL_VERSION_E.tar.gz made with `tar czf` of a folder holding these
        /// files, with its update messages beside it.
        /// </summary>
        public void Add(string name, string[] messages, params object[] pathsAndContents)
        {
            string folder = Agent.Write(Agent.NewDir(), pathsAndContents);
            Process.Start(new ProcessStartInfo("tar", "czf \"" + Path.Combine(Packages, name + ".tar.gz") + "\" -C \"" + folder + "\" .") { UseShellExecute = false }).WaitForExit();
            File.WriteAllLines(Path.Combine(Packages, name + ".txt"), messages);
        }

        public static string ParsingInfo(string type, string exeName, string home)
        {
            return "<PATCH>\n  <PARSING_INFO ParsingType=\"" + type + "\" EXE_NAME=\"" + exeName + "\" />\n"
                + "  <HOME_DIR_INFO AbsolutePath=\"" + home + "\" />\n</PATCH>\n";
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit(10000);
        }
    }

    /// <summary>
    /// The one UI thread of the tests. Mono's WindowsFormsSynchronizationContext posts every
    /// BackgroundWorker completion to the thread that first made a control, so the forms of all
    /// tests live on this thread, which makes the first control.
    /// </summary>
    static class Ui
    {
        static readonly Control marshal = Start();

        static Control Start()
        {
            Control control = null;
            ManualResetEvent created = new ManualResetEvent(false);
            Thread thread = new Thread(() =>
            {
                control = new Control { Name = "The UI thread" };
                control.CreateControl();
                created.Set();
                Application.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            using (ExecutionContext.SuppressFlow())
            {
                thread.Start();
            }
            created.WaitOne();
            return control;
        }

        public static void Invoke(Action action)
        {
            Agent.Read(marshal, () => { action(); return true; }, 60000);
        }
    }

    /// <summary>
    /// FormMain as Program.Main runs it, on the UI thread.
    /// </summary>
    sealed class MainRun
    {
        public FormMain Form;
        readonly ManualResetEvent closed = new ManualResetEvent(false);

        public MainRun()
        {
            Ui.Invoke(() =>
            {
                Form = new FormMain();
                Form.FormClosed += (s, e) => closed.Set();
                Form.Show();
            });
        }

        public string State { get { return Agent.Get<TextBox>(Form, "txtStateMsg").Text; } }

        /// <summary>
        /// Waits until the state text shows this, then until the program closes.
        /// </summary>
        public void EndsWith(string state, int ms = 60000)
        {
            Agent.WaitUntil(() => State.Contains(state) || closed.WaitOne(0), state, ms);
            Assert.Contains(state, State);
            Assert.True(closed.WaitOne(ms), "FormMain did not close");
        }

        public bool Closed(int ms)
        {
            return closed.WaitOne(ms);
        }

        /// <summary>
        /// The option dialog that a start with no usable argument shows: picks the target that
        /// VerInfo.ini last selected and goes on.
        /// </summary>
        public void PickLastTarget()
        {
            Agent.Click(Agent.WaitForm("FormOption"), "btnPatch");
        }
    }
}
