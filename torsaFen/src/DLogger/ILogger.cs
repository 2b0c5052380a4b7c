using System;

namespace DLogger
{
    public interface ILogger
    {
        void Info(string message);
        void Info(string message, Exception ex);
        void Warning(string message);
        void Warning(string message, Exception ex);
        void Error(string message);
        void Error(string message, Exception ex);
        /// <summary> Number of errors logged in this session. </summary>
        int GetErrorCount();
        /// <summary> Deletes this session's log file. </summary>
        void ClearLog();
    }
}
