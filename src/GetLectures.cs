/*
 * Polls the server for the signed-in user's lectures and refreshes dashboards only when the
 * response body changes. GetUserData clears the stored hash and starts a loop that runs one
 * request and then waits refreshInterval seconds. A body whose MD5 hex digest differs from the
 * last one is parsed with JsonUtility into currentResponse and passed to HandleResponseUpdate.
 * That method updates the teacher or student dashboard, and for a teacher just after login it also
 * starts CloseForceFully for each ongoing lecture. A 401 reply stops the coroutines, clears
 * PlayerPrefs and loads scene 0.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;

[System.Serializable]
public class TeacherDatas
{
    public int id;
    public string name;
    public string email;
    public string role;
}

[System.Serializable]
public class ClassData
{
    public int id;
    public string name;
    public int school_id;
}

[System.Serializable]
public class LectureData
{
    public int id;
    public int user_id;
    public int class_id;
    public string title;
    public string description;
    public string status;
    public string start_date;
    public string end_date;
    public string created_at;
    public string updated_at;
    public TeacherDatas teacher;
    /// <summary>
    /// The @ prefix lets the field be named class, so JsonUtility maps the JSON key "class" onto
    /// it.
    /// </summary>
    public ClassData @class;
}

[System.Serializable]
public class LectureResponse
{
    public LectureData[] ongoing_lectures;
    public LectureData[] completed_lectures;
    public int total_ongoing;
    public int total_completed;
    public string[] assigned_classes;
}

public partial class GetLectures : MonoBehaviour
{
    public static GetLectures instance;
    public LectureResponse currentResponse;
    public string userId;
    public string role;

    /// <summary>
    /// Measured in seconds from the end of one request to the next check, because the loop waits
    /// for each request before sleeping.
    /// </summary>
    private float refreshInterval = 5f;
    /// <summary>
    /// Coroutines run on the main thread, so this check-and-set keeps a second poll loop, started
    /// by another GetUserData call, from overlapping requests.
    /// </summary>
    private bool isRequestRunning = false;
    /// <summary>
    /// An empty string can never match a 32-character digest, so the first successful response is
    /// always handled.
    /// </summary>
    private string previousHash = "";

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(this.gameObject);
        }
        else
        {
            Destroy(this.gameObject);
        }
    }

    public void GetUserData()
    {
        previousHash = "";  // A new login handles its first response, even one unchanged since the last session
        StartCoroutine(PollForUpdates());
    }

    private IEnumerator PollForUpdates()
    {
        while (true)
        {
            // While Connection.isLogout is set, the loop keeps running but sends no requests.
            if (!isRequestRunning && !Connection.isLogout)
            {
                yield return StartCoroutine(GetLecturesFromServer());
            }
            yield return new WaitForSeconds(refreshInterval);
        }
    }

    private IEnumerator GetLecturesFromServer()
    {
        isRequestRunning = true;

        // Any role other than "teacher" uses the student endpoint.
        string endpoint = role == "teacher" ? Service.get_lecture : Service.get_lectureStudent;
        // Escaping keeps characters such as spaces or & in userId from breaking the query string.
        string url = $"{Service.baseUri}{endpoint}?user_id={UnityWebRequest.EscapeURL(userId)}";

        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            // A request that times out after 10 seconds takes the failure branch, and polling
            // carries on.
            request.timeout = 10;
            request.SetRequestHeader("Content-Type", "application/json");
            request.SetRequestHeader("Authorization", "Bearer " + APIHandler.instance.loginResponse.token);
            yield return request.SendWebRequest();

            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Error fetching data: " + request.error);

                if (request.responseCode == 401)
                {
                    StopAllCoroutines();     // Stop this coroutine
                    CancelInvoke();          // Cancel any scheduled invokes
                    PlayerPrefs.DeleteAll(); // Clear saved data
                    UnityEngine.SceneManagement.SceneManager.LoadScene(0); // Load Login Scene
                }
            }
            else
            {
                string responseText = request.downloadHandler.text;
                string newHash = GetMD5(responseText); // Generate MD5 hash of response

                // An identical body does nothing, so the dashboards are not rebuilt for unchanged
                // data.
                if (newHash != previousHash)
                {
                    previousHash = newHash;
                    currentResponse = JsonUtility.FromJson<LectureResponse>(responseText);
                    HandleResponseUpdate(currentResponse);
                }
            }
        }

        isRequestRunning = false;
    }

    private void HandleResponseUpdate(LectureResponse newResponse)
    {
        Debug.Log("Lectures updated, refreshing UI...");

        if (role == "teacher")
        {
            if (APIHandler.instance != null && APIHandler.instance.dashboardScreen != null && APIHandler.instance.dashboardScreen.activeSelf)
            {
                APIHandler.instance.dashboardScreen.GetComponent<TeacherDashboard>().UpdateUIForSelectedDateAndUser();
            }

            if (APIHandler.instance.isLogin)
            {
                // Cleared before the loop, so later changed responses in the same session do not
                // repeat the closing.
                APIHandler.instance.isLogin = false;

                foreach (var lecture in newResponse.ongoing_lectures)
                {
                    // A null or empty description is replaced with a fixed fallback text.
                    string description = string.IsNullOrEmpty(lecture.description)
                        ? "luk med kraft"
                        : lecture.description;

                    StartCoroutine(APIHandler.instance.CloseForceFully(
                        lecture.class_id,
                        lecture.@class.name,
                        lecture.user_id,
                        description
                    ));
                }
            }
        }
        else
        {
            if (StudentDashboard.instance != null)
            {
                StudentDashboard.instance.UpdateUIForSelectedDateAndUser();
            }
        }
    }

    private string GetMD5(string input)
    {
        using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
        {
            byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(input);
            byte[] hashBytes = md5.ComputeHash(inputBytes);

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (byte b in hashBytes)
            {
                // "x2" pads each byte to two lowercase hex digits, for example 10 becomes "0a", so
                // the 16-byte hash always yields 32 characters.
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }
    }
}
