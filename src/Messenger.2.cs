using System;
/// <summary>
/// DONT_REQUIRE_LISTENER is zero, so it is the default value of this enum.
/// </summary>
public enum MessengerMode : int
{
    DONT_REQUIRE_LISTENER,
    REQUIRE_LISTENER,
}

public delegate void ServerMessageCallback(String arg);
