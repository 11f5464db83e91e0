// Stand-in of the practice's web API: the routes of the setting screens.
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
            Map("GET", "/fcm/{token}", r => Array(Coll("push_tests").OfType<JsonObject>()
                .Where(t => Str(t["pushToken"]) == r.Route("token") && !Bool(t["delivered"])).ToList()
                .Select(t => new JsonObject
                {
                    ["id"] = "test-" + Coll("push_tests").IndexOf(t), ["data"] = new JsonObject { ["type"] = "test" },
                }.Also(o => t["delivered"] = true))
                .Concat(Coll("pushes").OfType<JsonObject>()
                .Where(p => Str(p["pushToken"]) == r.Route("token") && !Bool(p["delivered"])).ToList()
                .Select(p => new JsonObject
                {
                    ["id"] = "push-" + Coll("pushes").IndexOf(p), ["data"] = p["data"].DeepClone(),
                }.Also(o => p["delivered"] = true)))), auth: false);
        }
    }
}
