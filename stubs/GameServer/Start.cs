// Stand-in for the game's server: the calls the start makes.
using System.Text.Json.Nodes;

namespace GameServer
{
    public partial class Server
    {
        JsonObject getUserAccount(Call call)
        {
            JsonObject account = State["account"].AsObject();
            if (call.Str("user_id") == (string)account["user_id"] && call.Str("password") == (string)account["password"])
                return new JsonObject();
            if (call.Str("user_id").Length > 0)
                return new JsonObject { ["result"] = false, ["invalid_credentials"] = 1 };
            return new JsonObject { ["new_user"] = account["user_id"].DeepClone(), ["new_password"] = account["password"].DeepClone(), ["new_install"] = 1 };
        }

        /// <summary>Every part of the player's state but the account.</summary>
        JsonObject init(Call call)
        {
            JsonObject reply = new JsonObject();
            foreach (var part in State)
                if (part.Key != "account") reply[part.Key] = part.Value.DeepClone();
            return reply;
        }

        /// <summary>The periodic refresh: the same parts as init.</summary>
        JsonObject update(Call call)
        {
            return init(call);
        }

        /// <summary>The envelope carries the version.</summary>
        JsonObject getVersionNumber(Call call)
        {
            return new JsonObject();
        }

        JsonObject getUserData(Call call)
        {
            return new JsonObject { ["user_data"] = Copy("user_data") };
        }

        /// <summary>Keeps the player's setting (music, sound, tutorial, autopilot, speed, ...) in the user data's flags.</summary>
        JsonObject setUserFlag(Call call)
        {
            State["user_data"]["flags"][call.Str("flag")] = call.Int("value");
            return new JsonObject();
        }
    }
}
