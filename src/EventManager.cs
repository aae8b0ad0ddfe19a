using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// App-wide event hub, alive from the first Awake on and across scene loads. Listeners are kept per
/// event name in registration order; a GameEvent reaches the listeners of the string of its name.
/// A typed fire also reaches the listeners registered without an argument.
/// </summary>
public class EventManager
{
    public enum GameEvent
    {
        OnAppInitialized,
        OnReefInfoInitialized
    }

    private static EventManager m_instance = new EventManager();
    public static EventManager instance { get { return m_instance; } }

    private readonly Dictionary<string, List<Delegate>> m_listeners = new Dictionary<string, List<Delegate>>();

    public void register(string eventName, Action listener) { add(eventName, listener); }
    public void register<T>(string eventName, Action<T> listener) { add(eventName, listener); }
    public void register(GameEvent gameEvent, Action listener) { add(gameEvent.ToString(), listener); }

    public void unregister(string eventName, Action listener) { remove(eventName, listener); }
    public void unregister<T>(string eventName, Action<T> listener) { remove(eventName, listener); }
    public void unregister(GameEvent gameEvent, Action listener) { remove(gameEvent.ToString(), listener); }

    public void fire(string eventName) { dispatch<object>(eventName, null, false); }
    public void fire<T>(string eventName, T arg) { dispatch(eventName, arg, true); }
    public void fire<T>(GameEvent gameEvent, T arg) { dispatch(gameEvent.ToString(), arg, true); }

    private void add(string eventName, Delegate listener)
    {
        if (listener == null) return;
        List<Delegate> list;
        if (!m_listeners.TryGetValue(eventName, out list))
            m_listeners[eventName] = list = new List<Delegate>();
        list.Add(listener);
    }

    private void remove(string eventName, Delegate listener)
    {
        List<Delegate> list;
        if (listener != null && m_listeners.TryGetValue(eventName, out list))
            list.Remove(listener);
    }

    // Calls a snapshot, so listeners may (un)register during the fire; one removed meanwhile is
    // skipped.
    private void dispatch<T>(string eventName, T arg, bool hasArg)
    {
        List<Delegate> list;
        if (!m_listeners.TryGetValue(eventName, out list) || list.Count == 0) return;
        foreach (Delegate d in list.ToArray())
        {
            if (!list.Contains(d)) continue;
            if (d is Action a) a();
            else if (!hasArg) continue;
            else if (d is Action<T> at) at(arg);
            else
            {
                Type p = d.GetType().GetGenericArguments()[0];
                if (arg == null ? !p.IsValueType : p.IsInstanceOfType(arg)) d.DynamicInvoke(arg);
            }
        }
    }
}
