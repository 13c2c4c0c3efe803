/*
 * Static helpers for paths, the calling method's name, new GUIDs, the newline and the current
 * application domain. GetPath always returns an empty string, and GetFullPath returns its input
 * unchanged.
 */
using System;

namespace GUart
{
    public static class SysHelper
    {
        public static string GetPath(string virtualPath)
        {
            return "";
        }
        public static string GetFullPath(string virtualPath)
        {
            return virtualPath;
        }

        /// <summary>
        /// level counts stack frames from this method, so 0 names GetMethodName and 1 names its
        /// caller.
        /// </summary>
        public static string GetMethodName(int level)
        {
            System.Diagnostics.StackTrace ss = new System.Diagnostics.StackTrace();
            return ss.GetFrame(level).GetMethod().Name;
        }

        public static string NewGUID
        {
            get { return Guid.NewGuid().ToString(); }
        }

        public static string NewLine
        {
            get { return Environment.NewLine; }
        }

        public static AppDomain CurrentAppDomain
        {
            get { return System.Threading.Thread.GetDomain(); }
        }
    }
}
