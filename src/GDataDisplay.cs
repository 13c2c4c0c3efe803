/*
 * Holds a lock-guarded queue of display entries. UpdateLogInfo with update true appends one entry.
 * With update false it hands back every queued entry and empties the queue, or returns null when
 * the queue is empty. The colour list, rich text box, hex flag, notifiers and idx_pro are only
 * stored here.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using EventAggregator;

namespace GUart
{
    public class GDataDisplay
    {
        public List<cDisplayInfo> GDataInfo;
        public List<Color> LogTypeColorList;
        public RichTextBox userRichBox;
        public bool bUserLogHex;

        public UartEventNotifier SendEvent = new UartEventNotifier();
        public UiEventNotifier UiEvent = new UiEventNotifier();

        private readonly object _objLock = new object();

        public int idx_pro = 0;

        public GDataDisplay()
        {
            GDataInfo = new List<cDisplayInfo>();
            LogTypeColorList = new List<Color>(65);
            bUserLogHex = true;
        }

  
        public void UpdateLogInfoClear( )
        {
            lock (_objLock)
            {
                GDataInfo.Clear();
            }
        }
        /// <summary>
        /// Copying and clearing under the same lock means each entry goes to exactly one caller,
        /// even when entries are added from another thread.
        /// </summary>
        public List<cDisplayInfo> UpdateLogInfo(bool update,cDisplayInfo info)
        {
            lock (_objLock)
            {
                if (update)
                {
                    GDataInfo.Add(info);
                    return null;
                }
                else
                {
                    if (GDataInfo.Count == 0)
                    {
                        return null;
                    }
            
                        List<cDisplayInfo> tempLog = new List<cDisplayInfo>(GDataInfo);
                        GDataInfo.Clear();
                        return tempLog;
                   
                    
                }
            }
        }
    }
}
