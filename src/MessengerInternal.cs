/*
 * A string-keyed event hub. Every Messenger variant uses the one table in MessengerInternal, which
 * maps an event name to a multicast delegate. Adding a listener creates the key if needed and
 * checks that its delegate type matches those already stored, so each name has one signature.
 * Removing checks the same and drops the key once the last listener is gone. Broadcasting casts
 * the stored delegate to the caller's signature and throws on a mismatch; under the default mode,
 * a name with no listeners is skipped.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// These delegate types are what the table stores, so a broadcast reaches only listeners added with
/// the same delegate type.
/// </summary>
public static class _MessengerCallbacks
{
    public delegate void Callback<T>(T arg1);
    public delegate void Callback<T, U>(T arg1, U arg2);
    public delegate void Callback<T, U, V>(T arg1, U arg2, V arg3);
}

/// <summary>
/// The table and the signature checks that every Messenger class shares.
/// </summary>
public static class MessengerInternal
{
    /// <summary>
    /// Static and shared, so one event name used with different type arguments runs into the
    /// signature checks instead of getting separate tables.
    /// </summary>
    public static readonly Dictionary<string, Delegate> eventTable = new Dictionary<string, Delegate>();
    /// <summary>
    /// In this mode OnBroadcasting never throws, so broadcasting to an unknown name does nothing.
    /// </summary>
    public const MessengerMode DEFAULT_MODE = MessengerMode.DONT_REQUIRE_LISTENER;

    public static void OnListenerAdding(string eventType, Delegate listenerBeingAdded)
    {
        if (!eventTable.ContainsKey(eventType))
        {
            // A null value stands for a name with no listeners yet.
            eventTable.Add(eventType, null);
        }

        Delegate d = eventTable[eventType];
        // Exact runtime types are compared, e.g. Callback<int, string> against Callback<int, int>
        // throws; a null entry accepts any type.
        if (d != null && d.GetType() != listenerBeingAdded.GetType())
        {
            throw new ListenerException(string.Format("Attempting to add listener with inconsistent signature for event type {0}. Current listeners have type {1} and listener being added has type {2}", eventType, d.GetType().Name, listenerBeingAdded.GetType().Name));
        }
    }

    public static void OnListenerRemoving(string eventType, Delegate listenerBeingRemoved)
    {
        // The indexer throws KeyNotFoundException for an unknown name, so callers check
        // ContainsKey first.
        Delegate d = eventTable[eventType];
        if (d == null)
        {
            throw new ListenerException(string.Format("Attempting to remove listener for event type {0} but current listener is null.", eventType));
        }
        if (d.GetType() != listenerBeingRemoved.GetType())
        {
            throw new ListenerException(string.Format("Attempting to remove listener with inconsistent signature for event type {0}. Current listeners have type {1} and listener being removed has type {2}", eventType, d.GetType().Name, listenerBeingRemoved.GetType().Name));
        }
    }

    public static void OnListenerRemoved(string eventType)
    {
        // Removing the last delegate leaves null, so the key is dropped and ContainsKey is false
        // again.
        if (eventTable[eventType] == null)
        {
            eventTable.Remove(eventType);
        }
    }

    public static void OnBroadcasting(string eventType, MessengerMode mode)
    {
        if (mode == MessengerMode.REQUIRE_LISTENER && !eventTable.ContainsKey(eventType))
        {
            throw new BroadcastException(string.Format("Broadcasting message {0} but no listener found.", eventType));
        }
    }

    public static BroadcastException CreateBroadcastSignatureException(string eventType)
    {
        return new BroadcastException(string.Format("Broadcasting message {0} but listeners have a different signature than the broadcaster.", eventType));
    }

    public class BroadcastException : Exception
    {
        public BroadcastException(string msg) : base(msg)
        {
        }
    }

    public class ListenerException : Exception
    {
        public ListenerException(string msg) : base(msg)
        {
        }
    }
}

//Two parameters
public static class Messenger<T, U>
{
    static Dictionary<string, Delegate> eventTable = MessengerInternal.eventTable;

    public static void AddListener(string eventType, _MessengerCallbacks.Callback<T, U> handler)
    {
        MessengerInternal.OnListenerAdding(eventType, handler);
        // Casting a null entry gives null, and null + handler is handler, so the first listener is
        // stored alone; later ones join the invocation list in the order they were added.
        eventTable[eventType] = (_MessengerCallbacks.Callback<T, U>)eventTable[eventType] + handler;
    }

    public static void RemoveListener(string eventType, _MessengerCallbacks.Callback<T, U> handler)
    {
        if (eventTable.ContainsKey(eventType))
        {
            MessengerInternal.OnListenerRemoving(eventType, handler);
            // Removing a handler that was never added leaves the delegate as it was; one added
            // twice loses only its last occurrence.
            eventTable[eventType] = (_MessengerCallbacks.Callback<T, U>)eventTable[eventType] - handler;
            MessengerInternal.OnListenerRemoved(eventType);
        }
    }

    public static void Broadcast(string eventType, T arg1, U arg2)
    {
        MessengerInternal.OnBroadcasting(eventType, MessengerInternal.DEFAULT_MODE);

        Delegate d;
        if (eventTable.TryGetValue(eventType, out d))
        {
            // The cast fails for a delegate of another signature. Listeners run in the order they
            // were added, and an exception in one stops the rest.
            _MessengerCallbacks.Callback<T, U> callback = d as _MessengerCallbacks.Callback<T, U>;

            if (callback != null)
                callback(arg1, arg2);
            else
                throw MessengerInternal.CreateBroadcastSignatureException(eventType);
        }
    }
}

//Three parameters
public static class Messenger<T, U, V>
{
    /// <summary>
    /// The same shared table under a second name, so three-argument listeners share event names and
    /// checks with the two-argument ones.
    /// </summary>
    static Dictionary<string, Delegate> eventTable = MessengerInternal.eventTable;

    public static void AddListener(string eventType, _MessengerCallbacks.Callback<T, U, V> handler)
    {
        MessengerInternal.OnListenerAdding(eventType, handler);
        // Same as the two-argument AddListener, with the three-argument delegate type.
        eventTable[eventType] = (_MessengerCallbacks.Callback<T, U, V>)eventTable[eventType] + handler;
    }

    public static void RemoveListener(string eventType, _MessengerCallbacks.Callback<T, U, V> handler)
    {
        if (eventTable.ContainsKey(eventType))
        {
            MessengerInternal.OnListenerRemoving(eventType, handler);
            eventTable[eventType] = (_MessengerCallbacks.Callback<T, U, V>)eventTable[eventType] - handler;
            MessengerInternal.OnListenerRemoved(eventType);
        }
    }

    public static void Broadcast(string eventType, T arg1, U arg2, V arg3)
    {
        MessengerInternal.OnBroadcasting(eventType, MessengerInternal.DEFAULT_MODE);

        Delegate d;
        if (eventTable.TryGetValue(eventType, out d))
        {
            _MessengerCallbacks.Callback<T, U, V> callback = d as _MessengerCallbacks.Callback<T, U, V>;

            if (callback != null)
                callback(arg1, arg2, arg3);
            else
                throw MessengerInternal.CreateBroadcastSignatureException(eventType);
        }
    }
}
