/*
 * Keeps a lock-guarded queue of log entries that works like GDataDisplay's, plus a 65-slot colour
 * table and a list of GlogPara items. Draining with update false returns a copy of all queued
 * entries and empties the queue, or returns null when nothing is queued.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using EventAggregator;

namespace GUart
{
    public class GLogDisplay
    {
        public List<cDisplayInfo> GLogInfo;
        public List<Color> LogTypeColorList;
        public RichTextBox userRichBox;
        public bool bUserLogHex;

        public List<GlogPara> GLogParaList;
        public UartEventNotifier SendEvent = new UartEventNotifier();
        public UiEventNotifier UiEvent = new UiEventNotifier();

        private readonly object _objLock = new object();

        public int idx_pro = 0;

        public GLogDisplay()
        {
            GLogInfo = new List<cDisplayInfo>();
            LogTypeColorList = new List<Color>(65);
            GLogParaList = new List<GlogPara>();
            Color itemColor;
            // The colour is read from Global.usersets.seriacfg.bGlogWhiteBack once, here, while
            // the object is built.
            if (Global.usersets.seriacfg.bGlogWhiteBack)
                itemColor = System.Drawing.Color.Black;
            else
                itemColor = System.Drawing.Color.White;
            // All 65 colour slots start with the colour that shows on the log view's background,
            // black on white or white on black, matching the capacity of 65.
            for (int i = 0; i < 65; i++)
                LogTypeColorList.Add(itemColor);

        
        bUserLogHex = true;
        }

        /// <summary>
        /// Update true appends and returns null. Update false takes the whole queue under the lock,
        /// so each entry reaches only one caller.
        /// </summary>
        public List<cDisplayInfo> UpdateLogInfo(bool update, cDisplayInfo info)
        {
            lock (_objLock)
            {
                if (update)
                {
                    GLogInfo.Add(info);
                    return null;
                }
                else
                {
                    if (GLogInfo.Count == 0)
                    {
                        return null;
                    }

                    List<cDisplayInfo> tempLog = new List<cDisplayInfo>(GLogInfo);
                    GLogInfo.Clear();
                    return tempLog;
                }
            }
        }
    }
}
