/*
 * Queues log lines from any thread and writes them to a daily file on a single background thread.
 * Callers enqueue with RequestLogWrite, and RunThread starts the writer, which polls the queue and
 * appends each line with a timestamp under the user's documents folder in KISLOG. Dispose stops
 * the loop, waits for the writer to exit, writes the lines still queued, and clears the shared
 * instance so that a later Instance call starts over.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace PribeVex
{
    class LogWriteQueueManager : IDisposable
    {
        #region Singleton 객체 정의
        static LogWriteQueueManager instance = null;

        public Boolean IsAlive { get; private set; }
        public Boolean IsBusy { get; private set; }

        ConcurrentQueue<String> LogWriteWaitQueue;
        private Thread LogWriteThread;

        public static LogWriteQueueManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new LogWriteQueueManager();
                }
                return instance;
            }
        }
        private LogWriteQueueManager()
        {
            LogWriteWaitQueue = new ConcurrentQueue<String>();

            IsAlive = true;
            IsBusy = false;
        }
        #endregion

        /// <summary>
        /// Takes the same lock the writer holds while writing, so an enqueue waits until any line
        /// being written is finished.
        /// </summary>
        public void RequestLogWrite(String _LogString)
        {
            lock (LogWriteWaitQueue)
            {

                LogWriteWaitQueue.Enqueue(_LogString);
            }
        }
        private void DoLogWrite()
        {
            IsBusy = true;

            while (IsAlive)
            {
                if (LogWriteWaitQueue.Count <= 0)
                {
                    // The writer thread has no window, so it sleeps without pumping messages: under
                    // Mono, DoEvents here races the UI thread on the X connection and hangs it.
                    Util.Delay(10, false);
                    continue;
                }

                lock (LogWriteWaitQueue)
                {
                    String LogString = "";
                    if (LogWriteWaitQueue.TryDequeue(out LogString))
                    {
                        WriteLog(LogString);
                    }
                }
            }
            IsBusy = false;
        }

        public void RunThread()
        {
            // One writer thread per instance; after Dispose has cleared IsAlive, no thread is
            // started.
            if (LogWriteThread == null && IsAlive && !IsBusy)
            {
                LogWriteThread = new Thread(new ThreadStart(DoLogWrite));
                LogWriteThread.Start();
            }
        }
            
        #region Misc Functions
        /// <summary>
        /// Log_txt 파일 저장
        /// </summary>
        /// <param name="szLog"></param>
        private void WriteLog(String szLog)
        {
            String currentPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),"KISLOG");
            DateTime now_time = DateTime.Now;
            // Hours, minutes, seconds and milliseconds, e.g. 9:05:03 and 42 ms becomes
            // "09:05:03:042".
            String time = String.Format("{0:D2}:{1:D2}:{2:D2}:{3:D3}", now_time.Hour, now_time.Minute, now_time.Second, now_time.Millisecond);
            String for_save = String.Format("{0}{1}data : {2}{3}", time, "\t", szLog, Environment.NewLine);
            Byte[] log_arr = System.Text.Encoding.UTF8.GetBytes(for_save);
            if (!Directory.Exists(currentPath))
            {
                Directory.CreateDirectory(currentPath);
            }
            // Names the file TMSLOG-YYYYMMDD.DAT with zero-padded parts (month 3 gives "03"), so
            // each day's lines are appended to a file of their own.
            String fullPath = String.Format("{3}\\\\{4}-{0:D4}{1:D2}{2:D2}.DAT", now_time.Year, now_time.Month, now_time.Day, currentPath, "TMSLOG");
            try
            {
                using (FileStream file = new FileStream(fullPath, FileMode.Append, FileAccess.Write))
                {
                    file.Write(log_arr, 0, log_arr.Length);
                    file.Flush();
                }
            }
            catch (Exception ex)
            {
                // A failed write is reported in a message box, and that line is not written again.
                MessageBox.Show(ex.ToString(), "경고", MessageBoxButtons.OK);
            }
        }
        #endregion
        #region IDisposable Support
        // 중복 호출을 검색하려면
        private Boolean disposedValue;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    IsAlive = false;
                    ConcurrentQueue<String> WaitQueue = LogWriteWaitQueue;
                    // IsBusy stays true until the writer leaves its loop after its current sleep
                    // or write; if RunThread never ran, IsBusy is already false and nothing waits.
                    while (IsBusy)
                        Application.DoEvents();

                    // The writer has stopped: the lines still waiting are written before the queue goes.
                    String LogString;
                    while (WaitQueue.TryDequeue(out LogString))
                        WriteLog(LogString);

                    LogWriteThread = null;

                    LogWriteWaitQueue = null;

                    // The next Instance access builds a new manager, which needs RunThread again
                    // before its queue is written.
                    instance = null;
                }

                disposedValue = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
        }

        #endregion
    }
}
