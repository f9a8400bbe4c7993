/*
 * Queues timestamped log lines in a static list shared by all instances and writes them to a file
 * from a background thread that the constructor starts. Callers enqueue messages, and the worker
 * drains the list every 500 ms, appending each line to the file and flushing it. Once the tracked
 * size passes 10,000,000 characters, the file is closed and renamed with a timestamp, and old
 * matching files in its directory are deleted. Shutdown sets a flag, waits for the worker to empty
 * the queue, then closes the writer.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;

namespace RalteVia
{
    internal class LogWriter
    {
        /// <summary>
        /// Read by the worker loop, which returns only once this is set and the queue is empty.
        /// </summary>
        private bool _shutdown;
        private static string _logfileName = "RalteVia.log";
        private readonly Thread _workerThread;
        private static StreamWriter _streamWriter;
        private static long _logfileSize;
        /// <summary>
        /// Adds and removals lock SyncRoot because callers and the worker thread touch the list
        /// concurrently.
        /// </summary>
        public static ArrayList Messages = new ArrayList();
        private bool _verboseLogging;

        public LogWriter()
        {
            _workerThread = new Thread(TreadStarter);
            _workerThread.Start();
        }

        /// <summary>
        /// Polls every 100 ms until the worker has taken every queued line; the last line may still
        /// be mid-write when this returns.
        /// </summary>
        public void Flush()
        {
            while (Messages.Count > 0)
                Thread.Sleep(100);
        }

        public void SetLogfile(string logfile)
        {
            _logfileName = logfile;
        }

        public void SetVerboseLogging(bool on)
        {
            _verboseLogging = on;
        }

        public void Shutdown()
        {
            _shutdown = true;
            _workerThread.Join();
            if (_streamWriter != null)
            {
                _streamWriter.Close();
                _streamWriter = null;
            }
        }

        /// <summary>
        /// Honors the caller's flag instead of the instance setting, so it can log even when
        /// verbose logging is off.
        /// </summary>
        public void AddMessage(string message, bool verboseLogging)
        {
            if (verboseLogging)
                AddLogMessage(message);
        }

        public void AddMessage(string message)
        {
            if (_verboseLogging)
                AddLogMessage(message);
        }

        private static void AddLogMessage(string message)
        {
            // Prefixes local time to milliseconds and " : ", e.g. "hello" becomes "<time> :
            // hello".
            String sendMessage = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " : " + message;
            lock (Messages.SyncRoot) Messages.Add(sendMessage);
        }

        private void TreadStarter()
        {
            while (true)
            {
                while (Messages.Count > 0)
                    WriteMessage();

                // Checked after draining, so lines queued before Shutdown are still written.
                if (_shutdown && Messages.Count == 0)
                {
                    return;
                }

                Thread.Sleep(500);
            }
        }

        private static void WriteMessage()
        {
            String message;
            lock (Messages.SyncRoot)
            {
                message = (String) Messages[0];
                Messages.RemoveAt(0);
            }
            try
            {
                if (String.IsNullOrEmpty(message))
                {
                    return;
                }

                if (_logfileSize > 10 * 1000*1000)
                {
                    RenameLogfile();
                }
                // On the first write or after a rename, counting resumes from the current file's
                // length, or from 0 if it cannot be read; the writer then appends.
                if (_streamWriter == null)
                {

                    try
                    {
                        _logfileSize = 0;
                        var oldlogdatainfo = new FileInfo(_logfileName);
                        if (oldlogdatainfo.Exists)
                            _logfileSize = oldlogdatainfo.Length;
                    }
                    catch (Exception)
                    {
                    }
                    _streamWriter = new StreamWriter(_logfileName, true);
                }

                _logfileSize += message.Length;
                _streamWriter.WriteLine(message);
                // Flushing per line keeps the file current for readers.
                _streamWriter.Flush();
            }
            catch (Exception)
            {
            }
        }

        private static void RenameLogfile()
        {
            // Reset even when no writer is open, so the size check does not trigger again at once.
            _logfileSize = 0;
            if (_streamWriter == null)
            {
                return;
            }
            try
            {
                _streamWriter.Close();
                _streamWriter.Dispose();
                _streamWriter = null;

                var logdatainfo = new FileInfo(_logfileName);

                string name = logdatainfo.Name;
                // Removes the extension, e.g. "RalteVia.log" gives base "RalteVia" and an archive
                // named "RalteVia yyyy-MM-dd HH.mm.ss.log".
                name = name.Replace(logdatainfo.Extension, "");

                string fname = logdatainfo.FullName;
                fname = fname.Replace(logdatainfo.Extension, "");
                fname += DateTime.Now.ToString(" yyyy-MM-dd HH.mm.ss");

                fname += logdatainfo.Extension;


                logdatainfo.MoveTo(fname);

                // Old files get deleted if they are older than 360 days AND have the logfile-name in it.

                var oldfilesinfo = new DirectoryInfo(logdatainfo.DirectoryName);
                FileInfo[] list = oldfilesinfo.GetFiles();
                foreach (FileInfo file in list)
                {
                    // Case-insensitive substring match on the base name, so both archives and the
                    // current file qualify.
                    if (file.Name.ToLower().IndexOf(name.ToLower()) == -1) continue;

                    if ((DateTime.Now - file.LastWriteTime).Days > 360)
                        file.Delete();
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
