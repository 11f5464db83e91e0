// Stand-in of the practice's web API: the route table and its handlers over the JSON state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace ApiServer
{
    public partial class StandInServer
    {
        sealed class Route
        {
            public string Method, Template;
            public Regex Pattern;
            public bool Auth;
            public Func<Req, object> Handler;
        }

        readonly List<Route> routes = new List<Route>();

        /// <summary>
        /// Adds a route. "{name}" in the template matches one path segment, "{*name}" the rest of the
        /// path. With auth the caller must send "Authorization: Bearer apiKey" of a user (else 401).
        /// A handler returns a JsonNode, bool, int, string or a <see cref="Reply"/>, or throws ApiError.
        /// </summary>
        public void Map(string method, string template, Func<Req, object> handler, bool auth = true)
        {
            var regex = Regex.Replace(Regex.Replace(template, @"\{\*(\w+)\}", "(?<$1>.+)"), @"\{(\w+)\}", "(?<$1>[^/]+)");
            routes.Add(new Route { Method = method, Template = template, Pattern = new Regex("^" + regex + "/?$"), Auth = auth, Handler = handler });
        }

        void AddRoutes()
        {
            AddAccountRoutes();
            AddNewsRoutes();
            AddAppointmentRoutes();
            AddExerciseRoutes();
            AddFormRoutes();
            AddSettingRoutes();

            // Programs and e-exercise programs: objects kept as stored, owned through "clientid".
            MapOwnedCollection("/program", "programs");
            MapOwnedCollection("/e-exercise-program", "eexercise_programs");
            Map("POST", V1 + "/programresult", r => Create(r, "program_results"));

            Map("GET", V1 + "/practitioner/{id}", GetPractitioner);
            Map("POST", V1 + "/practitioner", UpdatePractitioner);

            Map("GET", LV + "/therapy/program-results", ResultList);
            Map("GET", LV + "/therapy/program-results/therapy/{id}", r => Result(r, "therapy_results"));
            Map("GET", LV + "/therapy/program-results/hwo/{id}", r => Result(r, "hwo_results"));

            Map("GET", V1 + "/appointment/{id}", r => AppointmentJson(Owned(r, "appointments", r.RouteInt("id"))));
            Map("POST", V1 + "/appointment/{id}/override", Override);
            Map("GET", LV + "/external/{practiceId}/appointment/available-time-slots", AvailableSlots);
            Map("POST", LV + "/external/{practiceId}/appointment/reschedule", Reschedule);

            Map("GET", V1 + "/news", r => Array(Coll("news").OfType<JsonObject>()
                .Where(n => Int(n["practiceid"]) == PracticeId(r.User))
                .OrderByDescending(n => Date(n["date"]))
                .Select(n => Pick(n, "id", "title", "text", "date"))));
            Map("GET", LV + "/external/{practiceId}/questionnaire/forms", Forms);
            Map("GET", LV + "/therapy/e-exercise-programs/{id}/information", r =>
            {
                int id = Int(Owned(r, "eexercise_programs", r.RouteInt("id"))["id"]);
                return Array(Coll("eexercise_information").OfType<JsonObject>()
                    .Where(i => Int(i["program_id"]) == id).Select(i => Without(i, "program_id")));
            });

            Map("POST", V1 + "/pushTest", r =>
            {
                Coll("push_tests").Add(new JsonObject
                {
                    ["userid"] = UserId(r.User), ["pushToken"] = r.Required("pushToken"),
                    ["deviceModel"] = r["deviceModel"], ["date"] = Format(Now()),
                });
                return true;
            });

            // Files: FAQ lists (no account) and images (a 1x1 PNG unless an upload lives at that path).
            Map("GET", "/faq/{file}", r => (Data["faq"] as JsonObject)?[r.Route("file")] is JsonArray list
                ? list.DeepClone() : throw new ApiError(404, $"Not found: {r.Path}"), auth: false);
            Map("GET", "/images/{*file}", r => Files.TryGetValue(r.Path, out var bytes)
                ? new Reply { Bytes = bytes, ContentType = ImageType(bytes) }
                : new Reply { Bytes = TinyPng(), ContentType = "image/png" }, auth: false);
        }

        object Dispatch(Req r)
        {
            var matching = routes.Where(x => x.Pattern.IsMatch(r.Path)).ToList();
            if (matching.Count == 0) throw new ApiError(404, $"Not found: {r.Path}");
            var route = matching.FirstOrDefault(x => x.Method == r.Method)
                ?? throw new ApiError(405, $"{r.Method} is not allowed on {r.Path}");
            r.Match = route.Pattern.Match(r.Path);
            if (route.Auth) r.User = Caller(r) ?? throw new ApiError(401, "Unauthenticated");
            return route.Handler(r);
        }

        JsonObject Caller(Req r)
        {
            var header = r.Http.Headers["Authorization"] ?? "";
            if (!header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) return null;
            var key = header.Substring(7).Trim();
            return key == "" ? null : Coll("users").OfType<JsonObject>().FirstOrDefault(u => Str(u["apiKey"]) == key);
        }

        // ---- who may see what ----------------------------------------------------------------

        static int UserId(JsonObject user) => Int(user["id"]);

        static int PracticeId(JsonObject user) => Int(user["practiceId"]);

        static bool IsPractitioner(JsonObject user) => Str(user["userRole"]) == "practitioner";

        /// <summary>The practice of a user, client or practitioner id; -1 when unknown.</summary>
        int PracticeOf(int personId) =>
            Find("users", personId) is JsonObject u ? PracticeId(u) :
            Find("clients", personId) is JsonObject c ? Int(c["practiceid"]) :
            Find("practitioners", personId) is JsonObject p ? Int(p["practiceid"]) : -1;

        /// <summary>A user reaches their own things; a practitioner also those of their practice's clients.</summary>
        bool MayAccess(JsonObject user, int clientId) =>
            UserId(user) == clientId || (IsPractitioner(user) && PracticeOf(clientId) == PracticeId(user));

        /// <summary>The item of that id (404) if the caller may access its "clientid" (403).</summary>
        JsonObject Owned(Req r, string coll, int id)
        {
            string noun = coll.Replace("eexercise_", "e-exercise ").TrimEnd('s');
            var item = Find(coll, id) ?? throw new ApiError(404, $"No {noun} with id {id}");
            if (!MayAccess(r.User, Int(item["clientid"]))) throw new ApiError(403, $"The {noun} {id} is not yours");
            return item;
        }

        void CheckPractice(Req r)
        {
            if (r.RouteInt("practiceId") != PracticeId(r.User)) throw new ApiError(403, "Not your practice");
        }

        /// <summary>The client whose dossier is read: dossier_id (practitioners of that client's practice) or the caller.</summary>
        int Dossier(Req r)
        {
            if (r["dossier_id"] == null) return UserId(r.User);
            int id = r.Int("dossier_id");
            if (id == UserId(r.User)) return id;
            if (!IsPractitioner(r.User)) throw new ApiError(403, "Only practitioners may read another dossier");
            int practice = PracticeOf(id);
            if (practice == -1) throw new ApiError(404, $"No client with id {id}");
            if (practice != PracticeId(r.User)) throw new ApiError(403, $"Client {id} is not in your practice");
            return id;
        }

        static JsonArray Array(IEnumerable<JsonNode> items) => new JsonArray(items.ToArray());

        // ---- programs, e-exercise programs, results uploads ----------------------------------

        void MapOwnedCollection(string path, string coll)
        {
            Map("GET", V1 + path + "/{id}", r => Owned(r, coll, r.RouteInt("id")).DeepClone());
            Map("DELETE", V1 + path, r => Remove(r, coll, r.Int("id")));
            Map("DELETE", V1 + path + "/{id}", r => Remove(r, coll, r.RouteInt("id")));
            Map("PUT", V1 + path + "/{id}", r => { Update(r, Owned(r, coll, r.RouteInt("id"))); return true; });
            Map("PUT", V1 + path, r =>
            {
                int id = r["server_id"] != null ? r.Int("server_id") : r.Int("id");
                Update(r, Owned(r, coll, id));
                return id;
            });
            Map("POST", V1 + path, r => Create(r, coll));
        }

        static readonly string[] Reserved = { "id", "server_id", "clientid" };

        static void Update(Req r, JsonObject item)
        {
            foreach (var p in r.Params.Where(p => !Reserved.Contains(p.Key)))
                item[p.Key] = Typed(p.Value, item[p.Key]);
        }

        int Create(Req r, string coll)
        {
            int id = NextId(coll);
            var item = new JsonObject { ["id"] = id, ["clientid"] = UserId(r.User) };
            Update(r, item);
            Coll(coll).Add(item);
            return id;
        }

        int Remove(Req r, string coll, int id)
        {
            RemoveItem(coll, Owned(r, coll, id));
            return id;
        }

        // ---- practitioner --------------------------------------------------------------------

        object GetPractitioner(Req r)
        {
            int id = r.RouteInt("id");
            var p = Find("practitioners", id) ?? throw new ApiError(404, $"No practitioner with id {id}");
            if (Int(p["practiceid"]) != PracticeId(r.User)) throw new ApiError(403, "Not a practitioner of your practice");
            return Pick(p, "id", "name", "birthday", "email", "mobilenumber", "allowemail", "picture",
                "default_motivation", "default_question1", "default_question2", "practiceid");
        }

        int pictureCount;

        object UpdatePractitioner(Req r)
        {
            if (!IsPractitioner(r.User)) throw new ApiError(403, "Only a practitioner can update a practitioner profile");
            int id = UserId(r.User);
            var p = Find("practitioners", id) ?? throw new ApiError(404, $"No practitioner with id {id}");

            foreach (var (param, key) in new[] { ("allow_mail", "allowemail"), ("displayinformalname", "displayinformalname") })
            {
                if (r[param] == null) continue;
                p[key] = bool.TryParse(r[param], out bool b) ? b : throw new ApiError(400, $"Parameter '{param}' must be true or false");
            }
            if (r["displayinformalname"] != null) Settings(r.User)["display_informal_name"] = p["displayinformalname"].DeepClone();
            foreach (var key in new[] { "default_question1", "default_question2", "default_motivation" })
                if (r[key] != null) p[key] = r[key];

            if (r.Files.TryGetValue("picture", out var bytes) && bytes.Length > 0)
            {
                var path = $"/images/practitioner-{id}-{++pictureCount}.png";
                Files[path] = bytes;
                p["picture"] = path;
            }
            return true;
        }

        // ---- results -------------------------------------------------------------------------

        object ResultList(Req r)
        {
            int who = Dossier(r);
            IEnumerable<JsonObject> Of(string coll) => Coll(coll).OfType<JsonObject>().Where(o => Int(o["clientid"]) == who);
            return new JsonObject
            {
                ["therapy"] = Array(Of("therapy_results").Select(o => Pick(o, "id", "title", "type", "status", "week"))),
                ["hwo"] = Array(Of("hwo_results").Select(o => Pick(o, "id", "title", "resultVersion", "results"))),
            };
        }

        object Result(Req r, string coll)
        {
            int who = Dossier(r), id = r.RouteInt("id");
            var item = Find(coll, id) ?? throw new ApiError(404, $"No result with id {id}");
            if (Int(item["clientid"]) != who) throw new ApiError(403, $"Result {id} is not in this dossier");
            return Without(item, "clientid");
        }

        // ---- appointments --------------------------------------------------------------------

        /// <summary>The appointment as Appointment3(JsonObject) reads it: location nested, location_type a number.</summary>
        JsonObject AppointmentJson(JsonObject a)
        {
            var o = a.DeepClone().AsObject();
            o["excluded"] ??= false;
            o["date"] = Format(Date(a["date"]));
            if (o["location_type"] != null) o["location_type"] = Int(o["location_type"]);
            if (o["location"] is JsonValue locationId)
            {
                var location = Coll("practices").OfType<JsonObject>().SelectMany(p => (p["locations"] as JsonArray)?.OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>())
                    .FirstOrDefault(l => Int(l["id"]) == Int(locationId));
                if (location == null) o.Remove("location");
                else o["location"] = location.DeepClone();
            }
            if (!o.ContainsKey("practitionername")) o["practitionername"] = Str(Find("practitioners", Int(a["practitionerid"]))?["name"]);
            if (!o.ContainsKey("clientname")) o["clientname"] = Str(Find("clients", Int(a["clientid"]))?["name"]);
            if (o.ContainsKey("access_token") && !o.ContainsKey("nbf"))
                o["nbf"] = (int)new DateTimeOffset(Date(a["date"]).AddMinutes(-10)).ToUnixTimeSeconds();
            return o;
        }

        object Override(Req r)
        {
            if (!IsPractitioner(r.User)) throw new ApiError(403, "Only a practitioner can change the appointment type");
            var a = Owned(r, "appointments", r.RouteInt("id"));
            if (r["override"] != "true") throw new ApiError(400, "Parameter 'override' must be true");
            a["overridden"] = true;
            a["location_type"] = 3;
            return new Reply { Status = 202, Json = true };
        }

        static bool IsCancelled(JsonObject a) => (Str(a["status"]) ?? "").StartsWith("cancel", StringComparison.OrdinalIgnoreCase);

        /// <summary>The other appointments of this appointment's practitioner, as [start, end).</summary>
        List<(DateTime Start, DateTime End)> Booked(JsonObject appt) =>
            Coll("appointments").OfType<JsonObject>()
                .Where(o => o != appt && Int(o["practitionerid"]) == Int(appt["practitionerid"]) && !IsCancelled(o))
                .Select(o => (Date(o["date"]), Date(o["date"]).AddMinutes(Math.Max(Int(o["duration"]), 1))))
                .ToList();

        static int Minutes(JsonObject appt) => Int(appt["duration"]) > 0 ? Int(appt["duration"]) : 30;

        /// <summary>
        /// Future slots of the appointment's length in the practitioner's working hours (workdays
        /// 1 = Monday .. 7 = Sunday, hours from/till) on the days from..till, not overlapping the
        /// practitioner's other appointments, and not the appointment's own time.
        /// </summary>
        List<DateTime> FreeSlots(JsonObject appt, DateTime from, DateTime till)
        {
            var pr = Find("practitioners", Int(appt["practitionerid"])) ?? throw new ApiError(404, "The appointment's practitioner is unknown");
            var workdays = (pr["workdays"] as JsonArray)?.Select(Int).ToHashSet() ?? new HashSet<int> { 1, 2, 3, 4, 5 };
            TimeSpan dayStart = TimeSpan.TryParse(Str(pr["hours"]?["from"]), out var f) ? f : TimeSpan.FromHours(9);
            TimeSpan dayEnd = TimeSpan.TryParse(Str(pr["hours"]?["till"]), out var t) ? t : TimeSpan.FromHours(17);
            var length = TimeSpan.FromMinutes(Minutes(appt));
            var own = Date(appt["date"]);
            var booked = Booked(appt);
            var now = Now();
            var slots = new List<DateTime>();
            for (var day = from.Date; day <= till.Date; day = day.AddDays(1))
            {
                if (!workdays.Contains(day.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)day.DayOfWeek)) continue;
                for (var s = day + dayStart; s + length <= day + dayEnd; s += length)
                    if (s > now && s != own && !booked.Any(b => s < b.End && b.Start < s + length)) slots.Add(s);
            }
            return slots;
        }

        static DateTime Day(Req r, string name) =>
            DateTime.TryParseExact(r.Required(name), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)
                ? d : throw new ApiError(400, $"Parameter '{name}' must be yyyy-MM-dd");

        object AvailableSlots(Req r)
        {
            CheckPractice(r);
            var appt = Owned(r, "appointments", r.Int("appointment_id"));
            DateTime from = Day(r, "from"), till = Day(r, "till");
            if ((till - from).TotalDays > 366) throw new ApiError(400, "The range from..till is longer than a year");
            return Array(FreeSlots(appt, from, till).Select(s => (JsonNode)Format(s)));
        }

        object Reschedule(Req r)
        {
            CheckPractice(r);
            var appt = Owned(r, "appointments", r.Int("appointment_id"));
            if (!DateTime.TryParseExact(r.Required("datetime"), new[] { "yyyy-MM-dd HH:mm", "yyyy-MM-dd HH:mm:ss" },
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out var when))
                throw new ApiError(400, "Parameter 'datetime' must be yyyy-MM-dd HH:mm");

            string why = null;
            if (!IsPractitioner(r.User) && !Bool(appt["is_movable"])) why = "This appointment cannot be moved.";
            else if (Date(appt["date"]) <= Now()) why = "This appointment has already begun.";
            else if (when <= Now()) why = "The chosen time is in the past.";
            else if (when == Date(appt["date"])) why = "The appointment is already at that time.";
            else if (!FreeSlots(appt, when, when).Contains(when))
                why = Booked(appt).Any(b => when < b.End && b.Start < when.AddMinutes(Minutes(appt)))
                    ? "The chosen time is already taken." : "The chosen time is not one of the available times.";
            if (why != null) return new JsonObject { ["status"] = "error", ["code"] = 409, ["message"] = why };

            appt["date"] = Format(when);
            appt["is_moved"] = true;
            return new JsonObject
            {
                ["status"] = "success", ["code"] = 200, ["message"] = "The appointment has been moved.",
                ["rescheduledTreatmentDate"] = when.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                ["rescheduledTreatmentTime"] = when.ToString("HH:mm", CultureInfo.InvariantCulture),
            };
        }

        // ---- questionnaires ------------------------------------------------------------------

        object Forms(Req r)
        {
            CheckPractice(r);
            var forms = Coll("forms").OfType<JsonObject>().Where(f => Int(f["clientid"]) == UserId(r.User));
            if (r["active"] is "1" or "true") forms = forms.Where(f => Bool(f["Active"]));
            if (r["first"] != null) forms = forms.Take(r.Int("first"));
            return Array(forms.Select(f => Without(f, "clientid", "Questions")));
        }
    }
}
