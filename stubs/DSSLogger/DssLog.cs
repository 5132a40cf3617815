// Stand-in for the suite's logging library DSS.DSSLogger: the members that OptionManagement calls.
// Each call appends one line (time, level, class, method, message) to the log file of its
// component, in the folder DSSLogger under the temp folder.
using System;
using System.IO;

namespace DSS.DSSLogger
{
    /// <summary>Components that own a log file.</summary>
    public enum ComponentType
    {
        System = 1
    }

    /// <summary>Logger of one component.</summary>
    public interface IDssLog
    {
        void Debug(string strClassName, string strMethodName, string strMessage);
        void Info(string strClassName, string strMethodName, string strMessage);
        void Error(string strClassName, string strMethodName, string strMessage);
        void Error(string strClassName, string strMethodName, string strMessage, Exception e);
        void Fatal(string strClassName, string strMethodName, string strMessage);
    }

    /// <summary>Hands out the file logger of a component.</summary>
    public static class LogManager
    {
        public static IDssLog GetFileLogger(ComponentType emComponent)
        {
            string strFolder = Path.Combine(Path.GetTempPath(), "DSSLogger");
            Directory.CreateDirectory(strFolder);
            return new FileLogger(Path.Combine(strFolder, emComponent + ".log"));
        }

        private class FileLogger : IDssLog
        {
            private static readonly object Sync = new object();
            private readonly string strFilePath_;

            public FileLogger(string strFilePath)
            {
                strFilePath_ = strFilePath;
            }

            public void Debug(string strClassName, string strMethodName, string strMessage)
            {
                Write("DEBUG", strClassName, strMethodName, strMessage);
            }

            public void Info(string strClassName, string strMethodName, string strMessage)
            {
                Write("INFO", strClassName, strMethodName, strMessage);
            }

            public void Error(string strClassName, string strMethodName, string strMessage)
            {
                Write("ERROR", strClassName, strMethodName, strMessage);
            }

            public void Error(string strClassName, string strMethodName, string strMessage, Exception e)
            {
                Write("ERROR", strClassName, strMethodName, strMessage + " " + e.GetType().Name + ": " + e.Message);
            }

            public void Fatal(string strClassName, string strMethodName, string strMessage)
            {
                Write("FATAL", strClassName, strMethodName, strMessage);
            }

            private void Write(string strLevel, string strClassName, string strMethodName, string strMessage)
            {
                string strLine = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff}\t{1}\t{2}\t{3}\t{4}{5}",
                    DateTime.Now, strLevel, strClassName, strMethodName, strMessage, Environment.NewLine);
                lock (Sync)
                {
                    File.AppendAllText(strFilePath_, strLine);
                }
            }
        }
    }
}
