using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Event bus: receivers register a handler per event name and owner; Raise calls them in order.
/// </summary>
public static class SimpleEvents
{
    class Receiver
    {
        public object owner;
        public Action<object> callback;
        public float minInterval;
        public float lastCallTime = float.MinValue;
    }

    static Dictionary<string, List<Receiver>> receivers = new Dictionary<string, List<Receiver>>();

    /// <summary>
    /// With minInterval above 0 the handler is called at most once per minInterval seconds;
    /// events in between are dropped for it.
    /// </summary>
    public static void RegisterEventReceiver(string eventName, object owner, Action<object> callback, float minInterval = 0)
    {
        List<Receiver> list;
        if (!receivers.TryGetValue(eventName, out list))
        {
            list = new List<Receiver>();
            receivers[eventName] = list;
        }

        list.Add(new Receiver { owner = owner, callback = callback, minInterval = minInterval });
    }

    public static void UnregisterEventReceiver(string eventName, object owner)
    {
        List<Receiver> list;
        if (receivers.TryGetValue(eventName, out list))
        {
            list.RemoveAll(r => r.owner == owner);
        }
    }

    public static void Raise(string eventName, object data = null)
    {
        List<Receiver> list;
        if (!receivers.TryGetValue(eventName, out list))
        {
            return;
        }

        // A copy, because a handler may unregister receivers while it runs; removed ones are
        // skipped.
        foreach (Receiver receiver in list.ToArray())
        {
            if (!list.Contains(receiver))
            {
                continue;
            }

            if (receiver.minInterval > 0 && Time.time - receiver.lastCallTime < receiver.minInterval)
            {
                continue;
            }

            receiver.lastCallTime = Time.time;
            receiver.callback(data);
        }
    }
}
