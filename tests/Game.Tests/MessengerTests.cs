/*
 * Checks that Messenger binds an event name to the parameter types of its listeners: a listener or
 * broadcast with another signature throws. Once the last listener is removed, a no-argument
 * broadcast is accepted unless REQUIRE_LISTENER demands a listener.
 */
using System;
using Xunit;

public class MessengerTests
{
    [Fact]
    public void ListenerHearsItsBroadcastAndOtherSignaturesAreRefused()
    {
        int heard = 0;
        _MessengerCallbacks.Callback<int> onCoins = amount => heard += amount;
        Messenger<int>.AddListener("TEST_COINS", onCoins);
        Messenger<int>.Broadcast("TEST_COINS", 5);
        Assert.Equal(5, heard);

        Assert.Throws<MessengerInternal.ListenerException>(() => Messenger.AddListener("TEST_COINS", () => { }));
        Assert.Throws<MessengerInternal.BroadcastException>(() => Messenger.Broadcast("TEST_COINS"));

        Messenger<int>.RemoveListener("TEST_COINS", onCoins);
        Messenger.Broadcast("TEST_COINS");
        Assert.Throws<MessengerInternal.BroadcastException>(() => Messenger.Broadcast("TEST_COINS", MessengerMode.REQUIRE_LISTENER));
        Assert.Equal(5, heard);
    }
}
