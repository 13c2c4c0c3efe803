using System;
using System.Collections.Generic;

namespace EventAggregator
{
    /// <summary>
    /// Event codes of UartEventNotifier.EventType; SeriaDataPro publishes 0 for its own send, so
    /// none of these is 0.
    /// </summary>
    public enum UART_EVENT
    {
        DATA_COMPONY_SEND = 1,
    }

    public enum Uart_Send_Event_Types
    {
        Send_Event_Seria = 2,
    }

    /// <summary>
    /// Event codes of UiEventNotifier.EventType, distinct from the UART codes and from 0.
    /// </summary>
    public enum UI_EVENT
    {
        UI_ENABLE_SINGLE_SEND = 3,
    }

    public enum UI_Event_Types
    {
        L_CANCEL = 4,
    }

    /// <summary>
    /// Data sent on the port: the bytes and the text they were made from.
    /// </summary>
    public class UartEventNotifier
    {
        public byte EventType;
        public byte[] DataArray;
        public string Str;
    }

    public class UiEventNotifier
    {
        public byte EventType;
        public string info;
    }

    /// <summary>
    /// One DFU frame as received: type, payload length, the frame as hex text and the payload.
    /// </summary>
    public class DfuEventNotifier
    {
        public int FrameType;
        public int FrameLen;
        public string CurMsg;
        public byte[] payloadbuf;
    }

    /// <summary>
    /// Hands each published notifier to the handlers subscribed to its type. Handlers run on the
    /// publisher's thread, so a window must marshal to its own thread.
    /// </summary>
    public class EventAggregater
    {
        private readonly Dictionary<Type, List<Delegate>> handlers = new Dictionary<Type, List<Delegate>>();
        private readonly object _objLock = new object();

        public void Subscribe<T>(Action<T> handler)
        {
            lock (_objLock)
            {
                List<Delegate> list;
                if (!handlers.TryGetValue(typeof(T), out list))
                {
                    list = new List<Delegate>();
                    handlers.Add(typeof(T), list);
                }
                list.Add(handler);
            }
        }

        public void Unsubscribe<T>(Action<T> handler)
        {
            lock (_objLock)
            {
                List<Delegate> list;
                if (handlers.TryGetValue(typeof(T), out list))
                    list.Remove(handler);
            }
        }

        public void Publish<T>(T eventToPublish)
        {
            List<Delegate> list;
            lock (_objLock)
            {
                if (!handlers.TryGetValue(typeof(T), out list))
                    return;
                list = new List<Delegate>(list);
            }
            foreach (Action<T> handler in list)
                handler(eventToPublish);
        }
    }
}
