/*
 * Event data that carries the RGBMesResult a message box ended with.
 */
using System;

namespace ZalvaNex.Controls
{
    public class CommandExecutedEventArgs : EventArgs
    {
        public CommandExecutedEventArgs(RGBMesResult result)
        {
            Result = result;
        }

        public RGBMesResult Result { get; private set; }
    }
}
