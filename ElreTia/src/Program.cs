using System;
using System.Diagnostics; // 프로세스 실행하기 위해 필요함
using System.IO;
using System.Linq;
using System.Reflection;

namespace ElreTia
{
    class Program
    {
        

        static void Main(string[] args)
        {
            // The file name is read from the second argument, not the first. With zero or one
            // argument, the default name is used.
            string dstFile = args.Length > 1 ? args[1] : "DRAVEZA-NTMS.exe";
            string path = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

            if (File.Exists(Path.Combine(path, dstFile)))
            {
                
                // Launching waits until no other process with this name remains, checked every 200
                // ms plus the 300 ms pause inside the check.
                while (isProcess(dstFile))
                {
                    Delay(200);
                }

                var app = new Process()
                {
                    StartInfo = new ProcessStartInfo()
                    {
                        FileName = Path.Combine(path, dstFile),
                        Verb = "runas", // 이경우는 관리자 권한
                    }
                };
                app.Start();
                Console.WriteLine("작업을 완료하였습니다.");
            }
            else
                Console.WriteLine("실행파일을 식별할 수 없습니다.");
            // Keeps the console open for three seconds so the result message can be read.
            Delay(3000);
        }
        
        public static void Delay(int ms)
        {
            DateTime day = System.DateTime.Now;
            System.TimeSpan ts = new System.TimeSpan(0, 0, 0, 0, ms);
            // Busy-waits on the clock until the target time passes; for example, 200 ms keeps the
            // CPU spinning for 200 ms.
            for (DateTime time = day.Add(ts); time >= day; day = System.DateTime.Now) { }
        }

        /// @brief 현재 실행중인 프로세스명을 검색하여 TRUE/FALSE 를 반환합니다.
        /// @param (string name) : 검색할 프로세스명 (.exe 는 자동으로 무시되며, 대소문자 구분 없습니다.)
        /// @return 해당 프로세스를 찾았으면 TRUE  를, 아니면 FALSE 를 반환합니다.
        public static bool isProcess(string name)
        {
            try
            {
                // ".exe" in any case is cut, at its last occurrence, because
                // GetProcessesByName expects the name without the extension.
                if (name.IndexOf(".exe", StringComparison.OrdinalIgnoreCase) >= 0) name = name.Substring(0, name.LastIndexOf(".exe", StringComparison.OrdinalIgnoreCase));

                Process[] proArr = Process.GetProcessesByName(name);
                // Mono 에서는 관리 프로그램의 프로세스 이름이 런타임(mono) 이름이므로, mono 프로세스는 명령줄의 .exe 이름으로도 찾는다.
                if (Type.GetType("Mono.Runtime") != null)
                {
                    proArr = proArr.Concat(Process.GetProcesses().Where(pro =>
                    {
                        try
                        {
                            string exe = File.ReadAllText("/proc/" + pro.Id + "/cmdline").Split('\0').Skip(1).FirstOrDefault(arg => arg.EndsWith(".exe"));
                            return pro.ProcessName.StartsWith("mono") && exe != null && String.Compare(Path.GetFileNameWithoutExtension(exe), name, true) == 0;
                        }
                        catch (Exception)
                        {
                            return false;
                        }
                    })).ToArray();
                }
                Process current = Process.GetCurrentProcess();

                foreach (Process pro in proArr)
                {
                    // Skips this process itself, so a booter with the same name never blocks its
                    // own wait.
                    if (pro.Id != current.Id)
                    {
                        Delay(300); // 약간의 딜레이 필요함, 기존 프로세스가 완전히 종료되기전, 작업을 완료해 버릴 수 있음.
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                // On any error the process counts as not running, which ends the wait loop and
                // lets the launch proceed.
                return false;
            }

            return false;
        }
    }
}
