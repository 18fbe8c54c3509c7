using System;
using System.IO;

namespace SYROFEN
{
    public class Logger
    {
        private StreamWriter logFile = null;
        private bool isActivated = false;
        public static Logger Instance
        {
            get { return thisInstance; }
        }
        private static Logger thisInstance = new Logger();

        public bool IsActivated
        {
            set
            {
                isActivated = value;
                if (isActivated && logFile == null)
                {
                    Directory.CreateDirectory(DirectoryName);
                    // DirectoryName must be set before activating, since the folder is created
                    // relative to the current directory. A file with the same name, from a start
                    // in the same minute, is appended to.
                    string filename = string.Format("{0}\\{1}\\log_{1}_{2}_{3}.txt",Directory.GetCurrentDirectory(), DirectoryName, DateTime.Today.ToString("ddMMyyyy"), DateTime.Now.ToString("HHmm"));
                    logFile = new StreamWriter(filename, true);
                    // Each line reaches disk at once, even if Close is never called.
                    logFile.AutoFlush = true;
                }
                if (!isActivated && logFile != null)
                {
                    logFile.Close();
                    logFile = null;
                }
            }
        }

        public string DirectoryName { get; set; }

        ~Logger()
        {
            try
            {
                // logFile is null whenever logging is off, so the catch also covers that case.
                logFile.Close();
            }
            catch (Exception) { }
        }

        public void Log(string logMessage)
        {
            if (isActivated)
                logFile.WriteLine(DateTime.Now.ToString("hh:mm:ss") + " : " + logMessage);
        }
    }
}
