/*
 * Provides named events per GameObject. EventObject keeps one multicast delegate per name, and
 * Events adds MonoBehaviour extensions that find the object's EventObject and forward to it, doing
 * nothing when there is none. Once wraps a listener so it removes itself after its first call, and
 * the coroutine forms wait for one firing. Collect puts a shared countdown on many objects and
 * calls back after each has fired once. Disable blocks new registrations but keeps existing
 * listeners and triggering.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Butcher.Core
{

public static class Events
{
    #region [Static]

    private const string eventObjectNullError = "{0}: event object is null (event name: {1})";

    /// <summary>
    /// A coroutine of this method is invoked by EventController,
    /// so items you want to observe must contain EventController component.
    /// Only one event will be used for collecting multiple items. Create
    /// additional Collect() if you need another event too.
    /// </summary>
    public static IEnumerator Collect(ICollection<MonoBehaviour> observedItems, string eventName)
    {
        bool finished = false;
        // The callback only raises the flag this loop waits on.
        Collect(observedItems, eventName, delegate { finished = true; });

        // With no items, nothing is registered and the callback has fired already; the wait ends
        // here.
        if (observedItems.Count == 0)
            finished = true;

        while (!finished)  yield return null;
    }
    #endregion

    public static void OnceEvent(this MonoBehaviour obj, string eventName, EventCallback listener)
    {
        // Unity's == also treats a destroyed object as null, so this throws for destroyed objects
        // too.
        if (obj == null)
            throw new System.Exception(string.Format(eventObjectNullError, "Once", eventName));
        EventObject eo = obj.GetComponent<EventObject>();
        if (eo != null)
            eo.Once(eventName, listener);
    }

    public static void OnEvent(this MonoBehaviour obj, string eventName, EventCallback listener)
    {
        if (obj == null)
            throw new System.Exception(string.Format(eventObjectNullError, "On", eventName));
        EventObject eo = obj.GetComponent<EventObject>();
        if (eo != null)
            eo.On(eventName, listener);
    }

    public static void OffEvent(this MonoBehaviour obj, string eventName, EventCallback listener)
    {
        if (obj == null)
            throw new System.Exception(string.Format(eventObjectNullError, "On", eventName));
        EventObject eo = obj.GetComponent<EventObject>();
        if (eo != null)
            eo.Off(eventName, listener);
    }

    public static Coroutine OnEvent(this MonoBehaviour obj, string eventName)
    {
        if (obj == null)
            throw new System.Exception(string.Format(eventObjectNullError, "On", eventName));
        EventObject eo = obj.GetComponent<EventObject>();
        // The coroutine runs on obj; when there is no EventObject, null is returned, and a caller
        // yielding it resumes next frame instead of waiting.
        if (eo != null)
            return obj.StartCoroutine(eo.On(eventName));
        return null;
    }

    public static void TriggerEvent(this MonoBehaviour obj, string eventName, object data)
    {
        if (obj == null)
            throw new System.Exception(string.Format(eventObjectNullError, "Trigger", eventName));
        EventObject eo = obj.GetComponent<EventObject>();
        if (eo != null)
            eo.Trigger(eventName, data);
    }

    public static void TriggerEvent(this MonoBehaviour obj, string eventName)
    {
        TriggerEvent(obj, eventName, null);
    }

    public static void Collect(ICollection<MonoBehaviour> observedItems, string eventName, CollectiveEventListener collectiveCallback)
    {
        int target = 0;
        // Shared countdown: each registered item fires this once, and the callback runs when the
        // last one has fired, or at once when no item was registered.
        EventCallback cb = delegate(EventObject sender, object data)
        {
            target--;
            if (target == 0)
                collectiveCallback.Invoke();
        };
        // Null or destroyed items, and items without an enabled EventObject, are not counted.
        foreach (var item in observedItems)
            if (item != null && item.gameObject != null)
            {
                EventObject eventController = item.GetComponent<EventObject>();
                // Disabled objects are skipped because Once would ignore them and the count would
                // never reach zero.
                if (eventController != null && !eventController.IsDisabled)
                {
                    target++;
                    // Once detaches cb after its first call, so each item decrements the count at
                    // most once.
                    eventController.Once(eventName, cb);
                }
            }
        if (target == 0)
            collectiveCallback.Invoke();
    }
}


public class EventObject : MonoBehaviour
{
    /// <summary>
    /// One combined delegate per event name; an entry stays in the map even after all listeners are
    /// removed.
    /// </summary>
    Dictionary<string, EventCallback> listenersMap = new Dictionary<string, EventCallback>();

    bool isDisabled = false;
    public bool IsDisabled { get { return isDisabled; } }

    void Awake()
    {

    }

    public void Once(string eventName, EventCallback listener)
    {
        if (isDisabled)
            return;
        // Declared before assignment so the wrapper can refer to itself when removing itself.
        // Delegates are immutable, so removing it during a trigger does not disturb the ongoing
        // call.
        EventCallback wrapper = null;
        wrapper = delegate(EventObject sender, object data)
        {
            listener.Invoke(sender, data);
            Off(eventName, wrapper);
        };
        On(eventName, wrapper);
    }

    public IEnumerator On(string eventName)     // Coroutine wrapper
    {
        // Ends at once when disabled rather than waiting forever.
        if (isDisabled)
            yield break;

        bool finished = false;
        Once(eventName, delegate { finished = true; });
        while (!finished)
            yield return null;
    }

    public void On(string eventName, EventCallback listener)
    {
        if (isDisabled)
            return;
        if (!listenersMap.ContainsKey(eventName))
            listenersMap.Add(eventName, null);
        // The key is first stored as null so that += can combine onto it.
        listenersMap[eventName] += listener;
    }

    public void Off(string eventName, EventCallback listener)
    {
        if (listenersMap.ContainsKey(eventName))
            listenersMap[eventName] -= listener;
    }

    public void Trigger(string eventName)
    {
        Trigger(eventName, null);
    }

    public void Trigger(string eventName, object data)
    {
        // The null check covers names whose listeners were all removed.
        if (listenersMap.ContainsKey(eventName) && listenersMap[eventName] != null)
            listenersMap[eventName].Invoke(this, data);
    }

    public void Disable()
    {
        // One-way; there is no call to re-enable.
        isDisabled = true;
    }
}
}
