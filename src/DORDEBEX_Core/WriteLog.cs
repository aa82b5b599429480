using System;
using System.IO;

namespace DORDEBEX_Core.Log
{
    /// <summary>
    /// A log that appends dated lines to Log/{name}.txt in the current folder.
    /// </summary>
    public class WriteLog
    {
        private string _name;

        public static WriteLog Info(string name)
        {
            return GetLog(name);
        }

        public static WriteLog GetLog(string name)
        {
            return new WriteLog { _name = name };
        }

        public void Write(string message, string title)
        {
            Directory.CreateDirectory("Log");
            File.AppendAllText(Path.Combine("Log", _name + ".txt"), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} [{title}] {message}{Environment.NewLine}");
        }
    }
}
