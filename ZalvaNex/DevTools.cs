/*
 * Logging helpers: one appends timestamped lines to a file inside a folder it creates, serialized
 * by a lock; the other writes timestamped lines to the trace listeners.
 */
using System;
using System.IO;

namespace ZalvaNex
{
    public static class DevTools
    {
        private static readonly object SyncRoot = new object();

        /// <summary>
        /// 在指定目录的记录文件末尾追加一条带时间的记录
        /// </summary>
        public static void WriteNote(string message, string fileName, string folder)
        {
            try
            {
                // The lock keeps appends from different threads in this process from interleaving.
                // Any exception, including an invalid path, is caught and dropped, so logging
                // never throws to the caller.
                lock (SyncRoot)
                {
                    Directory.CreateDirectory(folder);
                    File.AppendAllText(Path.Combine(folder, fileName), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }
    }

    public static class DebugHelper
    {
        public static void AppendDebugInfo(string info)
        {
            System.Diagnostics.Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + info);
        }
    }
}
