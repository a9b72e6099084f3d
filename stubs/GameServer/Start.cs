// Stand-in for the game's server: the calls the start makes.
using System.Text.Json.Nodes;

namespace GameServer
{
    public partial class Server
    {
        /// <summary>
        /// The credentials of the account or of the sign-in the server links to it (account.sync),
        /// which reaches the same player.
        /// </summary>
        bool SignsIn(Call call)
        {
            JsonNode account = State["account"];
            foreach (JsonNode login in new[] { account, account["sync"] })
                if (login != null && call.Str("user_id") == (string)login["user_id"] && call.Str("password") == (string)login["password"])
                    return true;
            return false;
        }

        /// <summary>A device signed in as the account is offered the linked sign-in (account.sync) until it declines sync.</summary>
        JsonObject getUserAccount(Call call)
        {
            JsonObject account = State["account"].AsObject();
            JsonNode sync = account["sync"];
            if (sync != null && SignsIn(call) && call.Str("user_id") != (string)sync["user_id"] && call.Str("no_sync").Length == 0)
                return new JsonObject { ["new_user"] = sync["user_id"].DeepClone(), ["new_password"] = sync["password"].DeepClone(), ["user_data"] = Copy("user_data"), ["new_user_data"] = Copy("user_data") };
            if (SignsIn(call))
                return new JsonObject();
            if (call.Str("user_id").Length > 0)
                return Refused();
            return new JsonObject { ["new_user"] = account["user_id"].DeepClone(), ["new_password"] = account["password"].DeepClone(), ["new_install"] = 1 };
        }

        /// <summary>Every part of the player's state but the account, its units with their salvage value; init first claims the day's login bonus.</summary>
        JsonObject init(Call call)
        {
            JsonObject reply = new JsonObject();
            if (call.Name == "init") ClaimLoginBonus(reply);
            UnitsChanged();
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
            return Reply("user_data");
        }

        /// <summary>Keeps the player's setting (music, sound, tutorial, autopilot, speed, ...) in the user data's flags.</summary>
        JsonObject setUserFlag(Call call)
        {
            State["user_data"]["flags"][call.Str("flag")] = call.Int("value");
            return new JsonObject();
        }
    }
}
