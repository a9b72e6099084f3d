// Stand-in for the game's server: the analytics events.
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
    }
}
