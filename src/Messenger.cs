/*
 * Routes string-named events to registered delegates through one dictionary shared by the
 * parameterless Messenger and the one-argument Messenger<T>, so each event name carries a single
 * delegate type. Every add, remove and broadcast also calls MessengerInternal for bookkeeping and
 * error creation.
 */
using System;
using System.Collections.Generic;

public static class Messenger
{
    // Callbacks list
    static Dictionary<string, Delegate> eventTable = MessengerInternal.eventTable;

    //No parameters
    public static void AddListener(string eventType, Callback handler)
    {
        MessengerInternal.OnListenerAdding(eventType, handler);
        // The indexer read needs the key to exist once OnListenerAdding returns, since Dictionary
        // throws on a missing key. The cast throws if the stored delegate has another signature,
        // and adding the same handler twice makes it run twice.
        eventTable[eventType] = (Callback)eventTable[eventType] + handler;
    }

    public static void RemoveListener(string eventType, Callback handler)
    {
        if (eventTable.ContainsKey(eventType))
        {
            MessengerInternal.OnListenerRemoving(eventType, handler);
            // Delegate subtraction removes only the last matching invocation, so one removal
            // undoes one add.
            eventTable[eventType] = (Callback)eventTable[eventType] - handler;
            MessengerInternal.OnListenerRemoved(eventType);
        }
    }

    //Broadcast Events
    public static void Broadcast(string eventType)
    {
        Broadcast(eventType, MessengerInternal.DEFAULT_MODE);
    }
    public static void Broadcast(string eventType, MessengerMode mode)
    {
        MessengerInternal.OnBroadcasting(eventType, mode);

        Delegate d;
        // An unknown event name is ignored here. A stored delegate of another type, or a null left
        // under the key, fails the as-cast and throws.
        if (eventTable.TryGetValue(eventType, out d))
        {
            Callback callback = d as Callback;

            if (callback != null)
                callback();
            else
                throw MessengerInternal.CreateBroadcastSignatureException(eventType);
        }
    }
}

//One parameter
public static class Messenger<T>
{
    // Callbacks list
    static Dictionary<string, Delegate> eventTable = MessengerInternal.eventTable;

    public static void AddListener(string eventType, _MessengerCallbacks.Callback<T> handler)
    {
        MessengerInternal.OnListenerAdding(eventType, handler);
        eventTable[eventType] = (_MessengerCallbacks.Callback<T>)eventTable[eventType] + handler;
    }

    public static void RemoveListener(string eventType, _MessengerCallbacks.Callback<T> handler)
    {
        if (eventTable.ContainsKey(eventType))
        {
            MessengerInternal.OnListenerRemoving(eventType, handler);
            eventTable[eventType] = (_MessengerCallbacks.Callback<T>)eventTable[eventType] - handler;
            MessengerInternal.OnListenerRemoved(eventType);
        }
    }

    public static void Broadcast(string eventType, T arg1)
    {
        Broadcast(eventType, arg1, MessengerInternal.DEFAULT_MODE);
    }
    /// <summary>
    /// The mode is passed only to OnBroadcasting; the broadcast itself does not read it.
    /// </summary>
    public static void Broadcast(string eventType, T arg1, MessengerMode mode)
    {
        MessengerInternal.OnBroadcasting(eventType, mode);

        Delegate d;
        if (eventTable.TryGetValue(eventType, out d))
        {
            _MessengerCallbacks.Callback<T> callback = d as _MessengerCallbacks.Callback<T>;

            if (callback != null)
                callback(arg1);
            else
                throw MessengerInternal.CreateBroadcastSignatureException(eventType);
        }
    }
}

public enum MessengerMode : int
{
    DONT_REQUIRE_LISTENER,
    REQUIRE_LISTENER,
}

public delegate void ServerMessageCallback(String arg);
