using System;
using System.IO;
using System.Text;

namespace ZALREVIA_Logo
{
    /// <summary>
    /// 日志：每条消息前加时间，追加到日志文件
    /// </summary>
    public class CLog
    {
        // One lock for every CLog, so several Motion objects can log to the same file at once.
        static readonly object m_Lock = new object();

        string m_strPath;
        string m_strFile;

        public CLog(string strPath, string strFile)
        {
            m_strPath = strPath;
            m_strFile = strFile;
        }

        public void SendLogMsg(string msg)
        {
            lock (m_Lock)
            {
                Directory.CreateDirectory(m_strPath);
                File.AppendAllText(Path.Combine(m_strPath, m_strFile),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + msg + Environment.NewLine, Encoding.UTF8);
            }
        }
    }
}
