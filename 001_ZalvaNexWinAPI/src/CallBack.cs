using System;
namespace ZalvaNex.WinAPI {
    /// <summary>
    /// A callback method to pass IntPtrs to
    /// </summary>
    /// <param name="hwnd">A window handle pointer</param>
    /// <param name="lParam">A parameter similar to the C++ lParam</param>
    /// <returns>Whether the message was handled or not</returns>
    public delegate bool CallBack(IntPtr hwnd, int lParam);
}
