/*
 * Holds the server addresses and the relative API paths that requests are built from. The
 * addresses are computed once, from an environment setting, when the class is first used.
 */
using UnityEngine;

public class Service : MonoBehaviour
{
    /// <summary>
    /// The setting LECTURE_SERVER (such as http://127.0.0.1:5080) points the backend, its websocket
    /// and the Deepgram endpoint at that server; without it the addresses written here stay.
    /// </summary>
    public static readonly string server = System.Environment.GetEnvironmentVariable("LECTURE_SERVER");
    public static readonly string host = server ?? "https://api.lecture-portal.example";
    /// <summary>
    /// Every path constant below is appended to this base.
    /// </summary>
    public static readonly string baseUri = host + "/api/";
    /// <summary>
    /// Without the setting, Substring(5) drops the five letters of the https scheme, giving a ws
    /// address on port 6001. With the setting, Substring(4) drops the four letters of http, so http
    /// becomes ws and https becomes wss.
    /// </summary>
    public static readonly string socketUri = server == null ? "ws" + host.Substring(5) + ":6001/" : "ws" + server.Substring(4) + "/";
    /// <summary>
    /// Without the setting, the public Deepgram websocket is used. With it, speech traffic goes to
    /// the same server as the socket.
    /// </summary>
    public static readonly string deepgramUri = server == null ? "wss://api.deepgram.com/" : "ws" + server.Substring(4) + "/";
    public const string login = "login";
    public const string register = "register";
    public const string forgotPassword = "forget-password";
    public const string message = "broadcast/to-class";
    public const string save_lecture = "lectures/stop";
    public const string get_lecture = "lectures/teacher";
    public const string get_lectureStudent = "lectures/student";
    public const string start_lecture = "lectures/start";
    public const string appversion = "app-version";
    public const string schools = "schools";
    public const string updateLecture = "/description";
    public const string updateClassess = "lectures/teacher/classes";
    
    public const string activeClass = "active-class";


}
