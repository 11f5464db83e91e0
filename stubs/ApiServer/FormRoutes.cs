// Stand-in of the practice's web API: the routes of the form screens.
using System.Linq;
using System.Text.Json.Nodes;

namespace ApiServer
{
    public partial class StandInServer
    {
        void AddFormRoutes()
        {
            Map("GET", LV + "/external/{practiceId}/questionnaire/forms/{id}", r => Without(OwnForm(r), "clientid"));
            Map("POST", LV + "/external/{practiceId}/questionnaire/forms/{id}/answers", SaveAnswers);
        }

        /// <summary>The caller's form of the id in the path (404 unknown, 403 another's).</summary>
        JsonObject OwnForm(Req r)
        {
            CheckPractice(r);
            int id = r.RouteInt("id");
            var form = Find("forms", id, "Id") ?? throw new ApiError(404, $"No form with id {id}");
            if (Int(form["clientid"]) != UserId(r.User)) throw new ApiError(403, $"The form {id} is not yours");
            return form;
        }

        /// <summary>
        /// Stores one answer per question ("q{Id}", empty when unanswered); a parameter of no
        /// question of the form, or a choice outside the question's choices, is refused.
        /// </summary>
        object SaveAnswers(Req r)
        {
            var form = OwnForm(r);
            var questions = (form["Questions"] as JsonArray)?.OfType<JsonObject>().ToDictionary(q => "q" + Int(q["Id"])) ?? new();
            var answers = new JsonObject();
            foreach (var p in r.Params)
            {
                if (!questions.TryGetValue(p.Key, out var q)) throw new ApiError(400, $"The form has no question '{p.Key}'");
                if (Str(q["Type"]) == "choice" && p.Value != "" && q["Choices"] is JsonArray choices && !choices.Any(c => Str(c) == p.Value))
                    throw new ApiError(400, $"'{p.Value}' is not a choice of question '{p.Key}'");
                answers[p.Key] = p.Value;
            }
            Coll("form_answers").Add(new JsonObject
            {
                ["id"] = NextId("form_answers"), ["form_id"] = Int(form["Id"]), ["clientid"] = UserId(r.User),
                ["date"] = Format(Now()), ["answers"] = answers,
            });
            return true;
        }
    }
}
