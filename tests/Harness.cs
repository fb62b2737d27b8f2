using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Hosts the backend replacement for the whole run, points the app at it, and gives each test a
/// fresh start of the app: the scenes that the start builds, driven by the start's own actions.
/// </summary>
public abstract class AppTest : IDisposable
{
    public static readonly string Server;
    public static readonly string Prefs = Path.Combine(Path.GetTempPath(), $"lecture-tests-{Environment.ProcessId}.playerprefs.json");
    static readonly HttpClient http = new HttpClient();
    static int accounts;

    static AppTest()
    {
        var app = LectureBackend.Create(new[] { "--urls", "http://127.0.0.1:0" });
        app.StartAsync().GetAwaiter().GetResult();
        Server = app.Urls.First();
        Environment.SetEnvironmentVariable("LECTURE_SERVER", Server);
        Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS", Prefs);
    }

    protected readonly List<string> log = new List<string>();

    protected AppTest()
    {
        File.Delete(Prefs);
        Application.logMessageReceived += Logged;
        Launch();
    }

    void Logged(string condition, string stackTrace, LogType type) => log.Add(condition);

    /// <summary>
    /// Starts the app as a user does, on whatever PlayerPrefs the last run left.
    /// </summary>
    protected void Launch()
    {
        Player.Reset();
        Scenes.Register();
        Player.Start(0);
        Player.RunFor(0.2);
    }

    public void Dispose()
    {
        Application.logMessageReceived -= Logged;
        Player.Reset();
    }

    protected static void Do(params string[] lines)
    {
        foreach (string line in lines)
        {
            Launcher.Run(line);
        }
    }

    protected static string Shown(string name) => Player.Find(name) is GameObject found ? Player.VisibleText(found) : null;

    protected static bool Active(string name) => Player.Find(name) != null;

    protected static bool Until(Func<bool> condition, double seconds = 5) => Player.RunUntil(condition, seconds);

    /// <summary>
    /// The message that APIHandler.LogMessage shows; waits until it is gone, as only one shows at a time.
    /// </summary>
    protected static string Message()
    {
        Until(() => Active("ErrorMessage(Clone)"));
        string text = Shown("ErrorMessage(Clone)");
        Until(() => !Active("ErrorMessage(Clone)"));
        return text;
    }

    protected static GameObject Selected => EventSystem.current.currentSelectedGameObject;

    /// <summary>
    /// The lecture items in a dashboard's column for that day, top first.
    /// </summary>
    protected static List<GameObject> Items(string day) =>
        Player.Find(day).transform.Cast<Transform>().Select(item => item.gameObject).Where(item => item.activeInHierarchy).ToList();

    protected static string Subject(GameObject item) => item.transform.GetChild(2).GetComponent<TMP_Text>().text;

    protected static readonly string Today = DateTime.Now.DayOfWeek.ToString();

    protected bool Logs(string text, double seconds = 5) => Until(() => log.Any(line => line.Contains(text)), seconds);

    // The backend, called straight, to set up accounts and lectures that a test doesn't go through itself.

    protected static string NewEmail(string role) => $"{role}{++accounts}.{Environment.ProcessId}@skole.dk";

    protected static JsonNode Call(HttpMethod method, string path, object body = null, string token = null)
    {
        var request = new HttpRequestMessage(method, Server + path);
        if (body != null) request.Content = JsonContent.Create(body);
        if (token != null) request.Headers.Authorization = new("Bearer", token);
        var response = http.Send(request);
        string text = response.Content.ReadAsStringAsync().Result;
        return JsonNode.Parse(text.Length == 0 ? "{}" : text);
    }

    protected static string Teacher(string classes = "1,2", string school_code = "SK1001")
    {
        string email = NewEmail("teacher");
        Call(HttpMethod.Post, "/api/register", new { name = "Lærer " + accounts, email, password = "secret1", role = "teacher", school_code, classes });
        return email;
    }

    protected static string Student()
    {
        string email = NewEmail("student");
        Call(HttpMethod.Post, "/api/register", new { name = "Elev " + accounts, email, password = "secret1", role = "student", enrollment_number = "E" + accounts, school_code = "SK1001" });
        return email;
    }

    /// <summary>
    /// Logs in straight at the backend (forced, so an app session of the same user stays apart).
    /// </summary>
    protected static JsonNode Session(string email) => Call(HttpMethod.Post, "/api/login", new { email, password = "secret1", force = true });

    /// <summary>
    /// Starts a lecture straight at the backend; the session's token and user id come back.
    /// </summary>
    protected static (string token, int id) StartLecture(string email, int classId)
    {
        JsonNode session = Session(email);
        string token = (string)session["token"];
        int id = (int)session["user"]["id"];
        Call(HttpMethod.Post, "/api/lectures/start", new { title = "Matematik", class_id = classId, user_id = id, description = "" }, token);
        return (token, id);
    }

    protected static void StopLecture((string token, int id) teacher, int classId, string description) =>
        Call(HttpMethod.Post, "/api/lectures/stop", new { title = "Matematik", class_id = classId, user_id = teacher.id, description }, teacher.token);

    /// <summary>
    /// A plain login goes through (no 409) only once the user's sessions have ended.
    /// </summary>
    protected static bool LoggedOut(string email) => Call(HttpMethod.Post, "/api/login", new { email, password = "secret1" })["token"] != null;

    protected static JsonNode Lectures(string email, string role = "teacher")
    {
        JsonNode session = Session(email);
        return Call(HttpMethod.Get, $"/api/lectures/{role}?user_id={session["user"]["id"]}", null, (string)session["token"]);
    }

    protected void LogIn(string email, string password = "secret1")
    {
        Do("type loginEmailField " + email, "type passwordField " + password, "click loginButton");
    }
}

/// <summary>
/// The dashboards show Monday to Friday only, so what goes through today's column waits for a weekday.
/// </summary>
public sealed class WeekdayFactAttribute : FactAttribute
{
    public WeekdayFactAttribute()
    {
        if (DateTime.Now.DayOfWeek == DayOfWeek.Saturday || DateTime.Now.DayOfWeek == DayOfWeek.Sunday)
        {
            Skip = "the dashboards show weekdays only";
        }
    }
}
