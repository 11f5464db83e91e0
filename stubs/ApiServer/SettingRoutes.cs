// Stand-in of the practice's web API: the routes of the setting screens.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace ApiServer
{
    public partial class StandInServer
    {
        void AddSettingRoutes()
        {
            // Firebase Cloud Messaging's side of the pushes this server sends: the test pushes asked for a device's token
            // (recorded by /pushTest) and the other pushes kept for it (coach messages), each handed out once; the
            // Firebase stand-in on the phone fetches and delivers them.
            Map("GET", "/fcm/{token}", r => Array(Deliver("push_tests", "test-", r.Route("token"), t => new JsonObject { ["type"] = "test" })
                .Concat(Deliver("pushes", "push-", r.Route("token"), p => p["data"].DeepClone()))), auth: false);
        }

        /// <summary>The pushes of a collection kept for a token and not yet delivered, each marked delivered as it is handed out.</summary>
        IEnumerable<JsonObject> Deliver(string collection, string idPrefix, string token, Func<JsonObject, JsonNode> data)
        {
            return Coll(collection).OfType<JsonObject>()
                .Where(p => Str(p["pushToken"]) == token && !Bool(p["delivered"])).ToList()
                .Select(p => new JsonObject
                {
                    ["id"] = idPrefix + Coll(collection).IndexOf(p), ["data"] = data(p),
                }.Also(o => p["delivered"] = true));
        }
    }
}
