// Stand-in for the Google Play Games BasicApi types that src/GooglePlayGames names (ResponseStatus, IEvent, Multiplayer.Invitation): nothing calls into them.
namespace GooglePlayGames.BasicApi
{
    public enum ResponseStatus
    {
    }
}

namespace GooglePlayGames.BasicApi.Events
{
    public interface IEvent
    {
    }
}

namespace GooglePlayGames.BasicApi.Multiplayer
{
    public class Invitation
    {
    }
}
