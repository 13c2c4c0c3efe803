/*
 * Appends text logs under the application's startup folder: error reports go to one file per day
 * in DebugLog, and protocol lines go to a timestamp-named file in HLog that rolls over by size.
 * Both methods create the folder and the file when missing, then append through a writer that is
 * disposed at the end of each call.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace GUart
{
    public class DebugCheck
    {
        /// <summary>
        /// Path of the current HLog file, shared by all callers; empty until the first
        /// WriteHeightLog call picks a name, and replaced when the file grows past the size limit.
        /// </summary>
        public static string strHlogName = "";
        /// <summary>
        /// 错误日志
        /// </summary>
        /// <param name="title">描述</param>
        /// <param name="error">错误信息</param>
        public static void WriteErrLog(string title, Exception error)
        {
            string directory = Application.StartupPath + @"\DebugLog";
            //判断目录是否存在
            if (!Directory.Exists(directory))
                Directory.CreateDirectory(directory);
            // The file is named from today's date in year_month_day form, so every error logged on
            // the same day lands in the same file.
            string strFile = String.Format("{0}\\{1}.log", directory, DateTime.Now.ToString("yyyy_MM_dd"));

            if (!File.Exists(strFile))
            {
                File.Create(strFile).Close();
            }

            StringBuilder strError = new StringBuilder();
            // A null exception still writes a block, with the title as the message and no stack
            // trace.
            if (error != null)
            {
                strError.Append("------------------------------------------------------\r\n");
                strError.Append("Date:       " + DateTime.Now.ToString() + "\r\n");
                strError.Append("Log_Positon:" + title + "\r\n");
                strError.Append("Log_Info:   " + error.Message + "\r\n");
                strError.Append("Log_Info:   " + error.StackTrace + "\r\n");
                strError.Append("------------------------------------------------------\r\n");
            }
            else
            {
                strError.Append("------------------------------------------------------\r\n");
                strError.Append("Date:       " + DateTime.Now.ToString() + "\r\n");
                strError.Append("Log_Info   :" + title + "\r\n");
                strError.Append("------------------------------------------------------\r\n");
            }

            using (StreamWriter word = File.AppendText(strFile))
            {
                word.Write(strError);
                word.Flush();
                word.Close();
            }
        }

        /// <summary>
        /// 协议解析日志
        /// </summary>
        /// <param name="strLog">日志内容</param>
        public static void WriteHeightLog(string strLog)
        {
            string directory = Application.StartupPath + @"\HLog";
            //判断目录是否存在
            if (!Directory.Exists(directory))
                Directory.CreateDirectory(directory);

            if (strHlogName == "")
            {
                // The name has one-second resolution and the field starts empty in each process,
                // so each program run opens a new file on its first protocol line.
                strHlogName = String.Format("{0}\\{1}.Heightlog", directory, DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
            }
 
            if (!File.Exists(strHlogName))
            {
                File.Create(strHlogName).Close();             
            }
            else
            {
                //判断文件大小
                FileInfo fInfo = new FileInfo(strHlogName);
                // The rollover threshold is 10 * 1024 * 1024 = 10,485,760 bytes; the size is
                // checked before writing, so the old file can end slightly above it by the last
                // line appended.
                if (fInfo.Length > 10 * 1024 * 1024)
                {
                    strHlogName = String.Format("{0}\\{1}.Heightlog", directory, DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
                    if (!File.Exists(strHlogName))
                    {
                        File.Create(strHlogName).Close();
                    }
                }
                
            }
            StringBuilder strError = new StringBuilder();
            // Each call writes exactly one line ending in CR LF.
            strError.Append(strLog + "\r\n");

            using (StreamWriter word = File.AppendText(strHlogName))
            {
                word.Write(strError);
                word.Flush();
                word.Close();
            }
        }
    }
}
