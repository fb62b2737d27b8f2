/*
 * Shows the signed-in teacher's lectures for one Monday-to-Friday week, with one column per
 * weekday. When enabled, it asks APIHandler to load classes and then rebuilds the columns;
 * OnDateSelected rebuilds them for another date. A rebuild clears every column and merges the
 * ongoing and completed lectures held by GetLectures. It keeps those owned by the current user
 * whose local start date falls in the selected week, sorts each day by start time and instantiates
 * a prefab item for each. If no lecture data is loaded, or hasUpcomingLectures is still false
 * after display, a placeholder lecture is put at the top of today's column.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TeacherDashboard : MonoBehaviour
{
    [Header("UI References")]
    public Transform mondayParent;
    public Transform tuesdayParent;
    public Transform wednesdayParent;
    public Transform thursdayParent;
    public Transform fridayParent;
    public GameObject lectureItemPrefab;

    [Header("Colors")]
    public Color activeColor = Color.green;
    public Color inactiveColor = Color.gray;
    
    [Header("Icons")]
    public Sprite[] statusSprites; // size 2 {0-Good, 1-Bad}

    
    [Header("Default Lecture Settings")]
    public string defaultLectureTitle = "Åben forelæsning";
    public string defaultLectureDescription = "Tilgængelig når som helst";
    
    /// <summary>
    /// Holds entries for Monday to Friday only, so a weekend day has no column and its lectures or
    /// placeholder are dropped.
    /// </summary>
    private Dictionary<DayOfWeek, Transform> dayParents = new();
    /// <summary>
    /// Any moment within a week selects that whole Monday-to-Friday span.
    /// </summary>
    private DateTime selectedDate;

    
    /// <summary>
    /// Overwritten from descriptionText on every ZoomInOUT call before the size check.
    /// </summary>
    private float fontsize = 55;
    public bool hasUpcomingLectures;
    public GameObject prmotScreen;

    public TMP_InputField descriptionInputField;
    public TMP_Text descriptionText;


    /// <summary>
    /// Filling the map here lets OnEnable, which Unity calls after Awake, rely on it.
    /// </summary>
    private void Awake() => InitializeDayParents();

    private void InitializeDayParents()
    {
        dayParents[DayOfWeek.Monday] = mondayParent;
        dayParents[DayOfWeek.Tuesday] = tuesdayParent;
        dayParents[DayOfWeek.Wednesday] = wednesdayParent;
        dayParents[DayOfWeek.Thursday] = thursdayParent;
        dayParents[DayOfWeek.Friday] = fridayParent;
    }

    private void OnEnable()
    {
        // Each enable resets the view to the week that contains today.
        selectedDate = DateTime.UtcNow.ToLocalTime();
        
        // The rebuild runs in the callback, so it happens once the class request has finished
        // rather than immediately.
        APIHandler.instance.GetAllClasses( ()=> {
            UpdateUIForSelectedDateAndUser();
        });
    }

    private void OnDisable()
    {
        APIHandler.instance.ClosePanel();
    }

    public void OnDateSelected(DateTime newDate)
    {
        selectedDate = newDate;
        UpdateUIForSelectedDateAndUser();
    }

    public void UpdateUIForSelectedDateAndUser()
    {
        ClearAllParents();
        FilterAndDisplayEventsByDate(selectedDate);
    }

    /// <summary>
    /// Changes descriptionText's size by one point per call, only while it is below 80 when zooming
    /// in or above 40 when zooming out; for example 79 becomes 80, and a further zoom in leaves it
    /// at 80. The input field is emptied and then refilled with the description text captured
    /// before the change.
    /// </summary>
    public void ZoomInOUT(bool isZoom)
    {
        var currentText = descriptionText.text;
        fontsize = descriptionText.fontSize;
        descriptionInputField.text = String.Empty;

        if (isZoom)
        {
            if (fontsize < 80)
            {
                descriptionText.fontSize = fontsize + 1;
            }
        }
        else
        {
            if (fontsize > 40)
            {
                descriptionText.fontSize = fontsize - 1;
            }
        }

        descriptionInputField.text = currentText;
    }
    
    private void AddDefaultLecture()
    {
        // Uses the local clock, so the placeholder goes under today's weekday whatever date is
        // selected.
        DateTime now = DateTime.Now;
        DayOfWeek day = now.DayOfWeek;

        Debug.Log("parent" + day.ToString());
        // On Saturday or Sunday there is no column, so no placeholder is created.
        if (!dayParents.ContainsKey(day)) return;
        
        // The start date uses the round-trip "o" format, so CreateLectureItem can read it back
        // with DateTime.Parse.
        LectureData defaultLecture = new LectureData
        {
            id = -1, // Special ID for default lectures
            title = defaultLectureTitle,
            description = defaultLectureDescription,
            start_date = now.ToString("o"), // ISO 8601 format
            status = "ongoing",
            user_id = APIHandler.instance.loginResponse.user.id
        };
        // Passing true moves the item to the top of today's column, above any dated lectures.
        CreateLectureItem(defaultLecture, day, true);
    }
    

    private void ClearAllParents()
    {
        foreach (var parent in dayParents.Values)
        {
            ClearChildren(parent);
        }
    }

    private void ClearChildren(Transform parent)
    {
        if (parent == null) return;
        
        // Walking from the last index down keeps every remaining index valid while children are
        // removed.
        for (int i = parent.childCount - 1; i >= 0; i--)
        {
            Destroy(parent.GetChild(i).gameObject);
        }
    }

    private void FilterAndDisplayEventsByDate(DateTime date)
    {
        // Cleared on every rebuild; the check after display adds the placeholder while the flag is
        // still false.
        hasUpcomingLectures = false;

        // Lecture data may not be loaded yet when the date changes.
        if (GetLectures.instance == null || GetLectures.instance.currentResponse == null)
        {
            Debug.LogWarning("No lecture data available");
            AddDefaultLecture();
            return;
        }

        // Example: a Wednesday gives the Monday two days earlier at midnight, and endOfWeek is the
        // Friday after it.
        DateTime startOfWeek = GetStartOfWeek(date);
        DateTime endOfWeek = startOfWeek.AddDays(4); // Monday to Friday (assuming 5-day week schedule)

        Dictionary<DayOfWeek, List<LectureData>> dayEvents = new Dictionary<DayOfWeek, List<LectureData>>();
        for (DayOfWeek day = DayOfWeek.Monday; day <= DayOfWeek.Friday; day++)
        {
            dayEvents[day] = new List<LectureData>();
        }

        // Only lectures whose user_id equals this id are shown.
        int currentUserId = APIHandler.instance.loginResponse.user.id;
        
        // --- Combine lectures from both ongoing and completed lists ---
        List<LectureData> allLectures = new List<LectureData>();
        
        if (GetLectures.instance.currentResponse.ongoing_lectures != null) {
            allLectures.AddRange(GetLectures.instance.currentResponse.ongoing_lectures);
        }
        if (GetLectures.instance.currentResponse.completed_lectures != null) {
            allLectures.AddRange(GetLectures.instance.currentResponse.completed_lectures);
        }


        foreach (var lecture in allLectures)
        {
            if (lecture == null) continue; // Skip null lectures

            // A start date that fails to parse is logged and skipped, so the DateTime.Parse calls
            // in the later sort only see strings that parsed here.
            if (DateTime.TryParse(lecture.start_date, out DateTime eventStartDate))
            {
                eventStartDate = eventStartDate.ToLocalTime(); // Convert to local time for comparison

                // Filter by current user's ID AND by the selected week
                if (ShouldDisplayEvent(lecture, eventStartDate, startOfWeek, endOfWeek, currentUserId))
                {
                    DayOfWeek eventDay = eventStartDate.DayOfWeek;
                    if (dayEvents.ContainsKey(eventDay)) // Check if DayOfWeek is one we are tracking (Mon-Fri)
                    {
                        dayEvents[eventDay].Add(lecture);
                    }
                }
            }
            else
            {
                Debug.LogWarning("Failed to parse date for lecture: " + lecture.title);
            }
        }

        // Sort each day's lectures by start time
        foreach (var day in dayEvents.Keys)
        {
            // List.Sort is not stable, so lectures with equal start times keep no guaranteed
            // order.
            dayEvents[day].Sort((a, b) => 
                DateTime.Parse(a.start_date).CompareTo(DateTime.Parse(b.start_date)));
        }

        DisplayEventsForWeek(dayEvents);
        if (!hasUpcomingLectures)
            AddDefaultLecture();
    }

    /// <summary>
    /// Both conditions must hold; the range check compares dates only and is inclusive at both
    /// ends, so a lecture at any hour on Friday is included.
    /// </summary>
    private bool ShouldDisplayEvent(LectureData lecture, DateTime eventStartDate, DateTime startOfWeek, DateTime endOfWeek, int currentUserId)
    {
        bool isMyLecture = lecture.user_id == currentUserId;
        bool isInDateRange = eventStartDate.Date >= startOfWeek.Date && eventStartDate.Date <= endOfWeek.Date;

        return isMyLecture && isInDateRange;
    }
    /// <summary>
    /// Example: Sunday is 0 and Monday is 1, so diff is (7 + (0 - 1)) % 7 = 6 and the result is the
    /// Monday six days earlier; Saturday gives 5. Adding 7 keeps the operand non-negative before
    /// the modulo.
    /// </summary>
    private DateTime GetStartOfWeek(DateTime date)
    {
        // Number of days since the most recent Monday
        int diff = (7 + (date.DayOfWeek - DayOfWeek.Monday)) % 7;
        // Then subtract days to get back to Monday, and zero out the time to start of day
        return date.AddDays(-1 * diff).Date;
    }
    
    /// <summary>
    /// Walks Monday to Friday in order and appends each day's already-sorted lectures, so each
    /// column ends up in start-time order.
    /// </summary>
    private void DisplayEventsForWeek(Dictionary<DayOfWeek, List<LectureData>> dayEvents)
    {
        for (DayOfWeek day = DayOfWeek.Monday; day <= DayOfWeek.Friday; day++)
        {
            if (dayEvents.TryGetValue(day, out var lectures))
            {
                foreach (var lecture in lectures)
                {
                    CreateLectureItem(lecture, day, false);
                }
            }
        }
    }

    private void CreateLectureItem(LectureData lecture, DayOfWeek day, bool isFirst)
    {
        // A missing column (a weekend day or an unassigned Transform) or a missing prefab skips
        // the item silently.
        Transform parent = GetDayParent(day);
        if (parent == null || lectureItemPrefab == null) return;

        GameObject item = Instantiate(lectureItemPrefab, parent);
        DateTime startTime = DateTime.Parse(lecture.start_date).ToLocalTime();
        DateTime now = DateTime.UtcNow.ToLocalTime();
        if (isFirst)
        {
            item.transform.SetAsFirstSibling();
        }
        SetupLectureItemUI(item, lecture, startTime, now);
    }

    /// <summary>
    /// Relies on the prefab's layout: child 0 shows the time, child 1 the class, child 2 the
    /// subject and child 3 holds the status icon, and the root needs an Image. A different
    /// hierarchy breaks these lookups.
    /// </summary>
    private void SetupLectureItemUI(GameObject item, LectureData lecture, DateTime start, DateTime now)
    {
        // Text assignments
        item.transform.GetChild(0).GetComponent<TMP_Text>().text = "Tid : " + start.ToString("HH:mm"); // Time
        // An empty or null title falls back to a generic label.
        item.transform.GetChild(2).GetComponent<TMP_Text>().text = "Fag : " + (string.IsNullOrEmpty(lecture.title) ? "Forelæsning" : lecture.title); // Subject

        Image icon = item.transform.GetChild(3).GetComponent<Image>(); // Icon image

// --- Status & Color Logic ---
        Image backgroundImage = item.GetComponent<Image>(); // The main item's background image (if it has one)

        bool isDefaultLecture = (lecture.title == defaultLectureTitle);
        bool isCompletedLecture = (lecture.status == "completed");

        if (isDefaultLecture)
        {
            // Default logic: regardless of what backend might send for 'status', we override default items
            backgroundImage.color = inactiveColor;
            icon.sprite = statusSprites[1];
        }
        else if (isCompletedLecture)
        {
            // Completed lectures and every other non-placeholder status get the same color and
            // sprite 0, so only the placeholder looks different.
            backgroundImage.color = activeColor;
            icon.sprite = statusSprites[0]; // Checkmark for completed lecture
        }
        else // Default: if status isn't 'completed' for dated lectures, show ongoing/active
        {
            // This handles 'ongoing' and any other custom statuses for dated lectures as active
            backgroundImage.color = activeColor; 
            icon.sprite = statusSprites[0];
        }
        icon.enabled = true;
        
        if (isDefaultLecture)
        {
            // The placeholder carries no class, so the name is taken from the logged-in user's
            // school classes at the position given by APIHandler.instance.className.value.
            item.transform.GetChild(1).GetComponent<TMP_Text>().text = "Klasse : " + APIHandler.instance.loginResponse.user.school_data.classes[APIHandler.instance.className.value].name; // Class
        }
        else
        {
            item.transform.GetChild(1).GetComponent<TMP_Text>().text = "Klasse : " + (lecture.@class != null ? lecture.@class.name : "(Ingen klasse)"); // Class
        }
        
        // An item without a LectureItem component still shows its text but receives no
        // description, id or shared screen references.
        LectureItem lectureItem = item.GetComponent<LectureItem>();
        if (lectureItem != null)
        {
            lectureItem.descreption = lecture.description;
            // The placeholder's id of -1 is passed on as the string "-1".
            lectureItem.lectureID = lecture.id.ToString();
            lectureItem.prmotScreen = prmotScreen;
            lectureItem.descriptionInputField = descriptionInputField;
            lectureItem.descreptionText = descriptionText;
            if (isDefaultLecture)
            {
                // Only the placeholder sets isCurrent; dated lectures leave the prefab's value
                // unchanged.
                lectureItem.isCurrent = true;
            }
        }
    }

    /// <summary>
    /// Returns null for days without a column, which CreateLectureItem treats as nothing to show.
    /// </summary>
    private Transform GetDayParent(DayOfWeek day)
    {
        return dayParents.TryGetValue(day, out Transform parent) ? parent : null;
    }
}
