/*
 * Small shared helpers: one opens a link through the shell, and the other is a mutable holder that
 * lets several places share one value by reference.
 */
using System;
using System.Diagnostics;

namespace ZalvaNex
{
    public static class AppServices
    {
        /// <summary>
        /// 用系统默认浏览器打开网址
        /// </summary>
        public static void OpenUri(Uri uri)
        {
            // UseShellExecute routes the link to its registered handler instead of starting it as
            // a program.
            Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
        }
    }

    /// <summary>
    /// 可在多处共享并修改的值，如运行标志
    /// </summary>
    public class BasicDataObject<T>
    {
        public T Data { get; set; }
    }
}
