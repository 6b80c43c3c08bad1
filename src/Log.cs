/*
 * Appends one timestamped line to dalvizo.log in the program folder; a failed write is swallowed,
 * so logging never stops the menu.
 */
using System;
using System.IO;

namespace DalviZo
{
    internal static class Log
    {
        public static void Write(string text)
        {
            try
            {
                File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dalvizo.log"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + text + Environment.NewLine);
            }
            catch { }
        }
    }
}
