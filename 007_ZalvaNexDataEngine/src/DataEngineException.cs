/*
 * Exception that builds a trail of error messages in a StringBuilder. Each pushed message goes on
 * a new line behind an indented arrow, and GetStackErrorInfo returns the whole trail; the base
 * Exception receives no message text.
 */
using System;
using System.Linq;
using System.Text;

namespace ZalvaNex.DataEngine
{
    /// <summary>
    /// 引擎异常
    /// </summary>
    public class DataEngineException : Exception
    {
        StringBuilder errorStack = new StringBuilder();

        public DataEngineException(string errorInfo = null)
        {
            if(!string.IsNullOrEmpty(errorInfo))errorStack.Append(errorInfo);
        }
        public void PushErrorInfo(string error)
        {
            errorStack.Append("\n    ----->");
            errorStack.Append(error);
        }
        public string GetStackErrorInfo()
        {
            return errorStack.ToString();
        }
    }
}
