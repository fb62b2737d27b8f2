using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using UnityEngine;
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

    protected static string Teacher(string classes = "1,2")
    {
        string email = NewEmail("teacher");
        Call(HttpMethod.Post, "/api/register", new { name = "Lærer " + accounts, email, password = "secret1", role = "teacher", school_code = "SK1001", classes });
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

    protected void LogIn(string email, string password = "secret1")
    {
        Do("type loginEmailField " + email, "type passwordField " + password, "click loginButton");
    }
}
