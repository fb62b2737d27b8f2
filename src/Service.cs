using UnityEngine;

public class Service : MonoBehaviour
{
    /// <summary>
    /// All endpoint constants are relative and are appended to this base, which ends in a slash.
    /// </summary>
    public const string baseUri = "https://api.lecture-portal.example/api/";   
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
    /// <summary>
    /// Unlike the others this starts with a slash, so it is meant to follow a path segment rather
    /// than baseUri directly.
    /// </summary>
    public const string updateLecture = "/description";
    public const string updateClassess = "lectures/teacher/classes";
    
    public const string activeClass = "active-class";


}
