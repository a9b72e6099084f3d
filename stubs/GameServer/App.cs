// Stand-in for the game's server: the analytics events and the Steam purchase start.
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
    public partial class Server
    {
        /// <summary>The analytics events received, in order.</summary>
        public List<Call> Events { get; } = new List<Call>();

        JsonObject recordEvent(Call call)
        {
            Events.Add(call);
            return new JsonObject();
        }

        /// <summary>Steam starts the purchase for the Steam user; Steam is not running here, so the game sends none.</summary>
        JsonObject initSteamPurchase(Call call)
        {
            return Fail("No Steam user to start the purchase for.");
        }
    }
}
