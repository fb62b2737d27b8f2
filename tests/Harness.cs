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
    static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
    /// <summary>
    /// A teacher of its own, whose token sets up and reads lectures of any user without touching that user's sessions.
    /// </summary>
    static string observer;

    static AppTest()
    {
        var app = LectureBackend.Create(new[] { "--urls", "http://127.0.0.1:0" });
        app.StartAsync().GetAwaiter().GetResult();
        Server = app.Urls.First();
        Environment.SetEnvironmentVariable("LECTURE_SERVER", Server);
        Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS", Prefs);
        observer = (string)Session(Teacher("9", "SK1003"))["token"];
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
        Player.Find(day)?.transform.Cast<Transform>().Select(item => item.gameObject).Where(item => item.activeInHierarchy).ToList() ?? new List<GameObject>();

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

    protected static string Teacher(string classes = "1,2", string school_code = "SK1001") =>
        Register(new { name = "Lærer " + accounts, email = NewEmail("teacher"), password = "secret1", role = "teacher", school_code, classes });

    protected static string Student() =>
        Register(new { name = "Elev " + accounts, email = NewEmail("student"), password = "secret1", role = "student", enrollment_number = "E" + accounts, school_code = "SK1001" });

    static string Register(object user)
    {
        JsonNode registered = Call(HttpMethod.Post, "/api/register", user)["user"];
        ids[(string)registered["email"]] = (int)registered["id"];
        return (string)registered["email"];
    }

    /// <summary>
    /// Logs in straight at the backend (forced, so an app session of the same user stays apart).
    /// </summary>
    protected static JsonNode Session(string email) => Call(HttpMethod.Post, "/api/login", new { email, password = "secret1", force = true });

    protected static void StartLecture(string email, int classId, string title) =>
        Call(HttpMethod.Post, "/api/lectures/start", new { title, class_id = classId, user_id = ids[email], description = "" }, observer);

    protected static void StopLecture(string email, int classId, string description) =>
        Call(HttpMethod.Post, "/api/lectures/stop", new { title = "", class_id = classId, user_id = ids[email], description }, observer);

    protected static void SetActiveClass(string socketId, int classId) =>
        Call(HttpMethod.Post, "/api/active-class", new { class_id = classId, socket_id = socketId }, observer);

    protected static void Broadcast(int classId, string message) =>
        Call(HttpMethod.Post, "/api/broadcast/to-class", new { message, class_id = classId }, observer);

    /// <summary>
    /// The item in today's column whose subject is that title, once the dashboard shows it.
    /// </summary>
    protected static string ItemPath(string title)
    {
        Until(() => Items(Today).Any(item => Subject(item) == "Fag : " + title), 8);
        // A refresh destroys the old items at the end of its frame.
        Player.Frame();
        return $"{Today}/LectureItem(Clone)#{Items(Today).FindIndex(item => Subject(item) == "Fag : " + title) + 1}";
    }

    /// <summary>
    /// A plain login goes through (no 409) only once the user's sessions have ended.
    /// </summary>
    protected static bool LoggedOut(string email) => Call(HttpMethod.Post, "/api/login", new { email, password = "secret1" })["token"] != null;

    protected static JsonNode Lectures(string email, string role = "teacher") =>
        Call(HttpMethod.Get, $"/api/lectures/{role}?user_id={ids[email]}", null, observer);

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
