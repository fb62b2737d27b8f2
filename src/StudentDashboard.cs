/*
 * Builds a Monday-to-Friday timetable for the week that contains a selected date, using the
 * lecture data that GetLectures already holds. Each refresh, on enable or when a date is picked,
 * destroys the existing items. It then merges ongoing and completed lectures, keeps those whose
 * local start date falls inside that week, groups them by weekday and sorts them by start time.
 * Next it instantiates a prefab per lecture under the matching day column, colouring it by status
 * or by time. Each item's PerviousLecture component is handed the data it needs when clicked.
 * Quitting without the remember-me flag triggers a logout request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class StudentDashboard : MonoBehaviour
{
    [Header("UI References")]
    public Transform mondayParent;
    public Transform tuesdayParent;
    public Transform wednesdayParent;
    public Transform thursdayParent;
    public Transform fridayParent;
    /// <summary>
    /// The prefab must have time, class, title and icon texts at children 0 to 3, an Image on child
    /// 3 and on its root, and may carry a PerviousLecture.
    /// </summary>
    public GameObject lectureItemPrefab;

    [Header("Colors")]
    public Color ongoingColor = Color.yellow;
    public Color completedColor = Color.green;

    [Header("Icons")]
    public Sprite[] statusSprites;


    /// <summary>
    /// Only weekdays have columns, so weekend lectures never get a parent.
    /// </summary>
    private Dictionary<DayOfWeek, Transform> dayParents = new Dictionary<DayOfWeek, Transform>();
    private DateTime selectedDate;

    public GameObject prmotScreen;

    /// <summary>
    /// Whichever instance ran Awake last is the one reachable here.
    /// </summary>
    public static StudentDashboard instance;

    void Awake()
    {
        instance = this;
        // Awake runs before OnEnable, so the day map is filled before the first refresh.
        InitializeDayParents();
    }

    private void InitializeDayParents()
    {
        dayParents[DayOfWeek.Monday] = mondayParent;
        dayParents[DayOfWeek.Tuesday] = tuesdayParent;
        dayParents[DayOfWeek.Wednesday] = wednesdayParent;
        dayParents[DayOfWeek.Thursday] = thursdayParent;
        dayParents[DayOfWeek.Friday] = fridayParent;
    }

    void OnEnable()
    {
        // Start from today
        selectedDate = DateTime.UtcNow.ToLocalTime();
        UpdateUIForSelectedDateAndUser();
    }

    public void OnDateSelected(DateTime newDate)
    {
        selectedDate = newDate;
        UpdateUIForSelectedDateAndUser();
    }

    public void UpdateUIForSelectedDateAndUser()
    {
        // Clear existing lecture items
        ClearAllParents();
        FilterAndDisplayEventsByDate(selectedDate);
    }

    private void ClearAllParents()
    {
        foreach (Transform parent in dayParents.Values)
        {
            ClearChildren(parent);
        }
    }

    private void ClearChildren(Transform parent)
    {
        if (parent == null) return;

        // Destroy is deferred, so indexes stay valid in either direction.
        for (int i = parent.childCount - 1; i >= 0; i--)
        {
            Destroy(parent.GetChild(i).gameObject);
        }
    }

    private void FilterAndDisplayEventsByDate(DateTime date)
    {
        if (GetLectures.instance == null || GetLectures.instance.currentResponse == null)
        {
            Debug.LogWarning("No lecture data available");
            // The columns were already cleared, so with no data the week shows empty.
            return;
        }

        // Get the start of the week (Monday)
        var startOfWeek = GetStartOfWeek(date);
        // The bounds are compared by date only, so the whole of Friday is included.
        var endOfWeek = startOfWeek.AddDays(4); // Just weekdays (Mon-Fri)

        // Dictionary to store lectures by day
        var dayEvents = new Dictionary<DayOfWeek, List<LectureData>>();
        for (DayOfWeek day = DayOfWeek.Monday; day <= DayOfWeek.Friday; day++)
        {
            dayEvents[day] = new List<LectureData>();
        }

        LectureResponse mergedResponse = GetLectures.instance.currentResponse;
        // Requires a completed login, because the user id is read from the stored login response.
        int currentUserId = APIHandler.instance.loginResponse.user.id;

        // Create a combined list of all lectures
        List<LectureData> allLectures = new List<LectureData>();

        // Add ongoing lectures
        if (mergedResponse.ongoing_lectures != null)
        {
            allLectures.AddRange(mergedResponse.ongoing_lectures);
        }

        // Add completed lectures
        if (mergedResponse.completed_lectures != null)
        {
            allLectures.AddRange(mergedResponse.completed_lectures);
        }

        // Process lectures to group them by day
        foreach (var lecture in allLectures)
        {
            if (lecture == null) continue;

            // Parse the start date
            DateTime eventStartDate;
            // Lectures with an unparsable start are logged and left out.
            if (DateTime.TryParse(lecture.start_date, out eventStartDate))
            {
                // A string without an offset parses as unspecified, and ToLocalTime treats that as
                // UTC. A string with an offset already parses as local time and is left as is.
                eventStartDate = eventStartDate.ToLocalTime();

                // Check if lecture is within this week and should be displayed
                if (ShouldDisplayEvent(lecture, eventStartDate, startOfWeek, endOfWeek, currentUserId))
                {
                    DayOfWeek eventDay = eventStartDate.DayOfWeek;

                    // Only weekday keys exist, so the check guards against weekend days.
                    if (dayEvents.ContainsKey(eventDay))
                    {
                        dayEvents[eventDay].Add(lecture);
                    }
                }
            }
            else
            {
                Debug.LogWarning($"Failed to parse start_date for lecture: {lecture.title}");
            }
        }

        // Sort events for each day by time
        foreach (var day in dayEvents.Keys)
        {
            // This sorts on the raw parsed strings again. Every entry here parsed successfully
            // above, so Parse does not fail.
            dayEvents[day].Sort((a, b) => DateTime.Parse(a.start_date).CompareTo(DateTime.Parse(b.start_date)));
        }

        // Display events on the UI
        DisplayEventsForWeek(dayEvents);
    }

    private bool ShouldDisplayEvent(LectureData lecture, DateTime eventStartDate, DateTime startOfWeek, DateTime endOfWeek, int currentUserId)
    {
        // Check if lecture is within this week
        bool isInCurrentWeek = eventStartDate.Date >= startOfWeek.Date && eventStartDate.Date <= endOfWeek.Date;

        return isInCurrentWeek;
    }

    private DateTime GetStartOfWeek(DateTime date)
    {
        // Calculate days to subtract to get to Monday
        int diff = ((int)date.DayOfWeek + 6) % 7; // +6 % 7 ensures Monday is 0
        // The time of day is dropped, so the week begins at midnight on Monday.
        return date.AddDays(-1 * diff).Date;
    }

    private void DisplayEventsForWeek(Dictionary<DayOfWeek, List<LectureData>> dayEvents)
    {
        // Display Monday through Friday
        for (DayOfWeek day = DayOfWeek.Monday; day <= DayOfWeek.Friday; day++)
        {
            if (dayEvents.TryGetValue(day, out List<LectureData> events))
            {
                foreach (var lectureData in events)
                {

                    CreateLectureItem(lectureData, day, false);
                }
            }
        }
    }
    private void CreateLectureItem(LectureData lecture, DayOfWeek day, bool isFirst)
    {
        // Find the correct parent for this day
        Transform dayParent = GetDayParent(day);
        if (dayParent == null || lectureItemPrefab == null) return;

        // Create a new UI item
        GameObject item = Instantiate(lectureItemPrefab, dayParent);

        // Convert times to local time if needed
        DateTime startTime = DateTime.Parse(lecture.start_date).ToLocalTime();
        DateTime currentTime = DateTime.UtcNow.ToLocalTime();

        // Ongoing lectures go first
        if (lecture.status == "ongoing")
        {
            // Items arrive in time order, so every ongoing item is lifted above the rest. For
            // ongoing 9:00, ongoing 10:00 and completed 11:00, the order becomes 10:00, 9:00,
            // 11:00.
            item.transform.SetAsFirstSibling();
        }

        // Update UI item with lecture details
        SetupLectureItemUI(item, lecture, startTime, currentTime);
    }

    private void SetupLectureItemUI(GameObject item, LectureData lecture,
                                    DateTime start, DateTime now)
    {
        // Set time text
        item.transform.GetChild(0).GetComponent<TMP_Text>().text = $"Tid : {start:HH:mm}";


        // Set lecture title
        string title = string.IsNullOrEmpty(lecture.title) ?
                        "Forelæsning" : lecture.title;
        item.transform.GetChild(2).GetComponent<TMP_Text>().text = $"Fag : {title}";


        // Determine status and set colors/icons
        var icon = item.transform.GetChild(3).GetComponent<Image>();
        var background = item.GetComponent<Image>();

        // Determine if lecture is currently happening
        DateTime endTime;
        if (!DateTime.TryParse(lecture.end_date, out endTime))
        {
            // A lecture starting at 10:00 without an end date counts as running until 11:00.
            endTime = start.AddHours(1); // Default 1 hour if end time not provided
        }
        endTime = endTime.ToLocalTime();

        // An explicit status wins. Otherwise the times decide, and a lecture still in the future
        // with no status keeps the prefab's colour and icon.
        if (lecture.status == "ongoing")
        {
            // Mark as ongoing (yellow)
            background.color = ongoingColor;
            icon.sprite = statusSprites[0];
        }
        else if (lecture.status == "completed")
        {
            // Mark as completed (green)
            background.color = completedColor;
            icon.sprite = statusSprites[1];
        }
        else if (start <= now && now <= endTime)
        {
            // Mark as ongoing (yellow)
            background.color = ongoingColor;
            icon.sprite = statusSprites[0];
        }
        else if (endTime < now)
        {
            // Mark as completed (green)
            background.color = completedColor;
            icon.sprite = statusSprites[1];
        }

        // Set class name if available
        item.transform.GetChild(1).GetComponent<TMP_Text>().text = $"Klasse : {(lecture.@class != null ? lecture.@class.name : "(Ingen klasse)")}";

        // Show the icon
        icon.enabled = true;

        // Store lecture data for access when item is selected
        PerviousLecture previousLecture = item.GetComponent<PerviousLecture>();
        if (previousLecture != null)
        {
            previousLecture.descreption = lecture.description;
            previousLecture.prmotScreen = prmotScreen;
            // The item is a fresh instance, so ongoing keeps the prefab's value unless the status
            // sets it.
            previousLecture.classId = lecture.class_id;
            previousLecture.nameOfClass = lecture.@class?.name;

            if(lecture.status == "ongoing")
                previousLecture.ongoing = true;
        }
    }

    private Transform GetDayParent(DayOfWeek day)
    {
        if (dayParents.TryGetValue(day, out Transform parent))
        {
            return parent;
        }
        return null;
    }


    public void LogOutClick()
    {
        // The coroutine is started by its method name, so renaming Logout breaks this call.
        StartCoroutine("Logout");
    }

    void OnApplicationQuit()
    {
        // A missing flag reads as 0, so the user is logged out unless remember-me was stored.
        if (PlayerPrefs.GetInt("RememberMeFlag", 0) == 0)
        {
            LogOutClick();
        }
    }

    public IEnumerator Logout()
    {
        string url = Service.baseUri + "logout";

        using (UnityWebRequest request = new UnityWebRequest(url, "POST"))
        {
            // The POST is sent with an empty body, and the bearer header is added only when a
            // token exists.
            request.uploadHandler = new UploadHandlerRaw(new byte[0]);
            request.downloadHandler = new DownloadHandlerBuffer();

            request.SetRequestHeader("Content-Type", "application/json");

            if (!string.IsNullOrEmpty(APIHandler.instance.loginResponse?.token))
            {
                request.SetRequestHeader("Authorization", "Bearer " + APIHandler.instance.loginResponse.token);
            }

            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                Debug.Log(" Successfully logged out: " + request.downloadHandler.text);

                Connection.isLogout = true;
                // Clearing all stored preferences also removes the remember-me flag before scene 0
                // reloads.
                PlayerPrefs.DeleteAll();

                SceneManager.LoadScene(0);
            }
            else
            {
                // On failure the local session, preferences and scene are left unchanged.
                Debug.LogWarning(" Logout request failed: " + request.error + " - " + request.downloadHandler.text);
            }
        }
    }
}
