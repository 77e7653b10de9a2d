// Stands in for the back end's health profile and health questionnaire routes: a patient's records
// of the nine health-profile sections (the list by patient, one record by id) and the seven
// questionnaire sections with that patient's answers. Data: Seed/healthprofile.json.
using System.Text.Json.Nodes;

namespace Sydavex.Server.Routes;

public static class HealthProfile
{
    // Route section -> the id field of its records; the records are in the list "ehr" + section.
    static readonly (string Section, string Id)[] Sections =
    [
        ("allergies", "EhrAllergyId"), ("conditions", "EhrConditionId"), ("historys", "EhrHistoryId"),
        ("immunizations", "EhrImmunizationId"), ("medications", "EhrMedicationId"), ("procedures", "EhrProcedureId"),
        ("results", "EhrResultId"), ("vitalsigns", "EhrVitalSignId"), ("files", "EhrFileId")
    ];

    static readonly string[] QuestionnaireSections =
        ["aboutyou", "conditions", "screeningandexams", "nutrition", "tobaccoandalcohol", "exercise", "emotionalhealth"];

    public static void MapHealthProfile(this WebApplication app)
    {
        var api = app.MapGroup(Store.Api);

        foreach (var (section, idKey) in Sections)
        {
            api.MapGet($"/{section}/person/{{personId}}", (string personId, HttpRequest req, Store db) => db.Locked(() =>
                db.Caller(req) == null ? Results.Unauthorized() : Store.Json(new JsonArray(db.List("ehr" + section)
                    .Where(r => string.Equals(Store.Str(r?["PersonId"]), personId, StringComparison.OrdinalIgnoreCase))
                    .Select(r => r.DeepClone()).ToArray()))));

            api.MapGet($"/{section}/{{id:long}}", (long id, HttpRequest req, Store db) => db.Locked(() =>
            {
                if (db.Caller(req) == null)
                    return Results.Unauthorized();
                var row = db.Find("ehr" + section, idKey, id.ToString());
                return row == null ? Results.NotFound() : Store.Json(row.DeepClone());
            }));
        }

        foreach (var section in QuestionnaireSections)
            api.MapGet($"/hpq/{section}/{{personId}}", (Guid personId, HttpRequest req, Store db) => db.Locked(() =>
            {
                if (db.Caller(req) == null)
                    return Results.Unauthorized();
                var answers = db.List("hpqAnswers").Where(a => Store.Str(a?["PersonId"]) == personId.ToString()).ToList();
                var questions = db.List("hpqQuestions").Where(q => Store.Str(q?["QuestionnaireType"]) == section)
                    .OrderBy(q => (int)q["Index"]).Select(q =>
                    {
                        // Each field carries the patient's answer as its Value; an unanswered field has none.
                        var question = q.DeepClone().AsObject();
                        var given = new JsonArray();
                        foreach (var field in question["Fields"].AsArray().OfType<JsonObject>())
                        {
                            var value = Store.Str(answers.FirstOrDefault(a => Store.Str(a["FieldId"]) == Store.Str(field["FieldId"]))?["Value"]);
                            field["Value"] = value;
                            if (value != null)
                                given.Add(value);
                        }
                        question["Answers"] = given;
                        question["IsAnswerGiven"] = given.Count > 0;
                        return (JsonNode)question;
                    });
                return Store.Json(new JsonObject { ["PersonId"] = personId.ToString(), ["QuestionnaireType"] = section, ["Questions"] = new JsonArray(questions.ToArray()) });
            }));
    }
}
