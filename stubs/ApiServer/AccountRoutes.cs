// Stand-in of the practice's web API: login, verification codes, logout and the downloads the app's sync makes.
using System;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace ApiServer
{
    public partial class StandInServer
    {
        readonly Random random = new Random();

        void AddAccountRoutes()
        {
            Map("POST", V1 + "/login", r => Login(r, FindUser(r, "birthdate")), auth: false);
            Map("POST", V1 + "/login/email", r => Login(r, FindUser(r, "email")), auth: false);
            Map("POST", V1 + "/login/code", r => NewCode(FindUser(r, r["bsn"] != null ? "bsn" : "birthdate", "mobile"), false), auth: false);
            Map("POST", V1 + "/login/code/email", r => NewCode(FindUser(r, "email", "mobile"), true), auth: false);
            Map("POST", V1 + "/logout", r => { r.User["apiKey"] = NewKey(r.User); return true; });

            Map("GET", V1 + "/apptexts", r => Array(Coll("apptexts").Select(o => o.DeepClone())), auth: false);
            Map("GET", V1 + "/practice", r => PracticeJson(PracticeId(r.User)));
            Map("GET", V1 + "/settings", r => Settings(r.User).DeepClone());
            Map("PUT", V1 + "/settings", r => { Update(r, Settings(r.User)); return true; });
            // A client gets their own appointments; a practitioner those of the practice (the app filters per practitioner).
            Map("GET", V1 + "/appointments", r => Array(Coll("appointments").OfType<JsonObject>()
                .Where(a => IsPractitioner(r.User) ? PracticeOf(Int(a["practitionerid"])) == PracticeId(r.User) : Int(a["clientid"]) == UserId(r.User)).Select(AppointmentJson)));
            Map("GET", V1 + "/agenda", Agenda);
            Map("GET", V1 + "/clients", r => Array(OfPractice(r, "clients").Select(c => Without(c, "practiceid"))));
            // Clients get the practice's practitioners too (their app names the sender of a coach message).
            Map("GET", V1 + "/practitioners", r => Array(Coll("practitioners").OfType<JsonObject>()
                .Where(p => Int(p["practiceid"]) == PracticeId(r.User)).Select(PractitionerJson)));
            Map("GET", V1 + "/programs", r => Array(Coll("programs").OfType<JsonObject>()
                .Where(o => MayAccess(r.User, Int(o["clientid"]))).Select(o => Without(o, "clientid"))));
            Map("GET", V1 + "/e-exercise-programs", r => Mine(r, "eexercise_programs"));
            Map("GET", V1 + "/programresults", r => Array(Coll("program_results").OfType<JsonObject>()
                .Where(o => Find("programs", Int(o["program_id"])) is JsonObject p && MayAccess(r.User, Int(p["clientid"]))).Select(o => o.DeepClone())));
            Map("GET", V1 + "/practices/nearby", Nearby);
            Map("POST", V1 + "/coachmessage", CoachMessage);
            Map("POST", V1 + "/push", r =>
            {
                r.User["pushToken"] = r["pushToken"];
                r.User["deviceModel"] = r["deviceModel"];
                foreach (var id in (r["received"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries)) Coll("push_received").Add(id);
                return true;
            });
        }

        /// <summary>The user whose given fields (birthdate as dd-mm-yyyy, bsn, email, mobile) all match.</summary>
        JsonObject FindUser(Req r, params string[] fields)
        {
            return Coll("users").OfType<JsonObject>().FirstOrDefault(u => fields.All(f => Matches(u, f, r.Required(f))))
                ?? throw new ApiError(404, "No account with these details");
        }

        static bool Matches(JsonObject user, string field, string value) => field switch
        {
            "birthdate" => DateTime.TryParseExact(value, "dd-MM-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)
                && Str(user["birthday"]) == d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
            "email" => string.Equals(Str(user["email"]), value.Trim(), StringComparison.OrdinalIgnoreCase),
            "mobile" => Digits(Str(user["mobile"])) == Digits(value),
            _ => Str(user[field]) == value.Trim()
        };

        static string Digits(string s) => new string((s ?? "").Where(char.IsDigit).ToArray());

        /// <summary>The account and its practice when the code is the user's current one (401 otherwise).</summary>
        object Login(Req r, JsonObject user)
        {
            if (string.IsNullOrEmpty(Str(user["code"])) || Str(user["code"]) != r.Required("code")) throw new ApiError(401, "The code is not valid");
            if (Str(user["app"]) is string app && app != r["app_id"]) return new JsonObject { ["valid"] = false, ["redirect"] = app };
            user["terms"] = r["terms"];
            return new JsonObject
            {
                ["account"] = Pick(user, "userName", "apiKey", "userRole", "create_date", "birthday").Also(o => o["userID"] = UserId(user)),
                ["practice"] = PracticeJson(PracticeId(user))
            };
        }

        /// <summary>A new code for the user, kept in the data; the e-mail or text message is not sent but written to the log as one line.</summary>
        bool NewCode(JsonObject user, bool byEmail)
        {
            user["code"] = random.Next(100000, 1000000).ToString(CultureInfo.InvariantCulture);
            Log?.Invoke($"code {user["code"]} for user {UserId(user)} sent by " + (byEmail ? "e-mail to " + Str(user["email"]) : "text message to " + Str(user["mobile"])));
            return true;
        }

        string NewKey(JsonObject user) => $"key-{UserId(user)}-{random.Next():x}";

        JsonObject PracticeJson(int id) => (Find("practices", id) ?? throw new ApiError(404, $"No practice with id {id}")).DeepClone().AsObject();

        JsonObject PractitionerJson(JsonObject p) => Without(p, "workdays", "hours", "displayinformalname");

        JsonObject Settings(JsonObject user) => (user["settings"] ??= new JsonObject
        {
            ["appointment_app"] = false, ["appointment_sms"] = true, ["appointment_mail"] = true, ["exercise_app"] = false,
            ["practice_app"] = false, ["departure_app"] = false, ["display_informal_name"] = false, ["econsult_reminder"] = true,
            ["departure_time"] = 60, ["questionnaire_reminder"] = 2, ["practice_sms_on"] = true
        }).AsObject();

        System.Collections.Generic.IEnumerable<JsonObject> OfPractice(Req r, string coll)
        {
            if (!IsPractitioner(r.User)) throw new ApiError(403, "Only practitioners may list these");
            return Coll(coll).OfType<JsonObject>().Where(o => Int(o["practiceid"]) == PracticeId(r.User));
        }

        JsonArray Mine(Req r, string coll) => Array(Coll(coll).OfType<JsonObject>()
            .Where(o => Int(o["clientid"]) == UserId(r.User)).Select(o => Without(o, "clientid")));

        /// <summary>A practitioner's appointments on one day (a practitioner of the caller's practice).</summary>
        object Agenda(Req r)
        {
            if (!IsPractitioner(r.User)) throw new ApiError(403, "Only practitioners have an agenda");
            int practitioner = r["practitioner_id"] != null ? r.Int("practitioner_id") : UserId(r.User);
            if (PracticeOf(practitioner) != PracticeId(r.User)) throw new ApiError(403, "Not a practitioner of your practice");
            var day = Day(r, "date");
            return Array(Coll("appointments").OfType<JsonObject>()
                .Where(a => Int(a["practitionerid"]) == practitioner && Date(a["date"]).Date == day)
                .OrderBy(a => Date(a["date"])).Select(AppointmentJson));
        }

        /// <summary>The practices with a location within radius metres of lat/lon, nearest first, with their distance.</summary>
        object Nearby(Req r)
        {
            double lat = double.Parse(r.Required("lat"), CultureInfo.InvariantCulture), lon = double.Parse(r.Required("lon"), CultureInfo.InvariantCulture);
            double radius = double.Parse(r.Required("radius"), CultureInfo.InvariantCulture);
            return Array(Coll("practices").OfType<JsonObject>()
                .Select(p => (Practice: p, Distance: (p["locations"] as JsonArray)?.OfType<JsonObject>().Select(l => Distance(l, lat, lon)).DefaultIfEmpty(double.MaxValue).Min() ?? double.MaxValue))
                .Where(x => x.Distance <= radius).OrderBy(x => x.Distance)
                .Select(x => x.Practice.DeepClone().AsObject().Also(o => o["distance_meters"] = Math.Round(x.Distance))));
        }

        /// <summary>Metres from lat/lon to the location's "ll=lat,lng" in its maps link.</summary>
        static double Distance(JsonObject location, double lat, double lon)
        {
            var ll = (Str(location["maps"]) ?? "").Split("ll=").Skip(1).FirstOrDefault()?.Split('&')[0].Split(',');
            if (ll == null || ll.Length != 2) return double.MaxValue;
            double la = double.Parse(ll[0], CultureInfo.InvariantCulture) * Math.PI / 180, lo = double.Parse(ll[1], CultureInfo.InvariantCulture) * Math.PI / 180;
            double a = Math.Pow(Math.Sin((la - lat * Math.PI / 180) / 2), 2) + Math.Cos(la) * Math.Cos(lat * Math.PI / 180) * Math.Pow(Math.Sin((lo - lon * Math.PI / 180) / 2), 2);
            return 6371000 * 2 * Math.Asin(Math.Sqrt(a));
        }

        object CoachMessage(Req r)
        {
            if (!IsPractitioner(r.User)) throw new ApiError(403, "Only practitioners send coach messages");
            int client = r.Int("client_id");
            if (!MayAccess(r.User, client)) throw new ApiError(403, $"Client {client} is not in your practice");
            var message = new JsonObject
            {
                ["from"] = UserId(r.User), ["client_id"] = client, ["program_id"] = r.Int("program_id"),
                ["message"] = r.Required("message").Trim().Length > 0 ? r["message"] : throw new ApiError(400, "The message is empty"), ["date"] = Format(Now())
            };
            Coll("coach_messages").Add(message);
            // As Firebase, a push for the client's device (the token the client's app reported with /push).
            if (Str(Find("users", client)?["pushToken"]) is string token && token.Length > 0)
            {
                Coll("pushes").Add(new JsonObject
                {
                    ["pushToken"] = token, ["data"] = new JsonObject
                    {
                        ["type"] = "coach_message", ["client_id"] = client.ToString(), ["program_id"] = Str(message["program_id"]), ["message"] = r["message"],
                        ["date"] = Now().ToString("dd-MM-yyyy", CultureInfo.InvariantCulture), ["from_id"] = UserId(r.User).ToString()
                    }
                });
            }
            return true;
        }
    }

    static class JsonObjectExtensions
    {
        public static JsonObject Also(this JsonObject o, Action<JsonObject> change)
        {
            change(o);
            return o;
        }
    }
}
