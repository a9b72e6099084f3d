/// <summary>
/// Screens numbered 0 to 15 in order; None is last, so the default value is Start.
/// </summary>
public enum TScreen : int
{
    Start,
    Intro,
    Home,
    EditDeck,
    Combat,
    Shop,
    PvP,
    Map,
    EventMap,
    Research,
    GuildWar,
    GuildSiege,
    HeroSquad,
    LostConnection,
    Transition,
    None,
}
