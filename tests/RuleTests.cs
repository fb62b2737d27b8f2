/*
 * Checks the dashboards' week filter and status colours on a fixed lecture set instead of the
 * backend's list. Once a dashboard has loaded, Show replaces GetLectures' current response.
 * OnDateSelected then picks a week, and one frame later the day columns are read by subject. The
 * teacher should see only lectures with its own user id, while the student sees everyone's,
 * coloured by status.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

/// <summary>
/// The dashboards' week filter and status colours, on a week chosen through OnDateSelected.
/// </summary>
public class RuleTests : AppTest
{
    /// <summary>
    /// Every lecture built here is in class 7A; only the one built by hand in Show has no class.
    /// </summary>
    static LectureData Lecture(int userId, string title, string start, string status) =>
        new LectureData { user_id = userId, title = title, start_date = start, status = status, @class = new ClassData { name = "7A" } };

    /// <summary>
    /// Besides userId's lectures on the chosen week's Monday, Tuesday (empty status) and Wednesday,
    /// the set holds one from the week before, one on Saturday, an ongoing one of otherId and a
    /// classless one of otherId on Thursday, so each filter rule has a case.
    /// </summary>
    static void Show(int userId, int otherId)
    {
        GetLectures.instance.currentResponse = new LectureResponse
        {
            ongoing_lectures = new[] { Lecture(userId, "Onsdag", "2026-12-09T09:00:00Z", "ongoing"), Lecture(otherId, "Andens", "2026-12-09T10:00:00Z", "ongoing") },
            completed_lectures = new[]
            {
                Lecture(userId, "Mandag", "2026-12-07T09:00:00Z", "completed"), Lecture(userId, "Sidste uge", "2026-12-02T09:00:00Z", "completed"),
                Lecture(userId, "Lørdag", "2026-12-12T09:00:00Z", "completed"), Lecture(userId, "Tidligere", "2026-12-08T08:00:00Z", ""),
                new LectureData { user_id = otherId, title = "Uden klasse", start_date = "2026-12-10T09:00:00Z", status = "completed" }
            }
        };
    }

    /// <summary>
    /// Items with this subject are not from the set and are left out of the comparison.
    /// </summary>
    static string[] Column(string day) =>
        Items(day).Select(Subject).Where(subject => subject != "Fag : Åben forelæsning").ToArray();

    static Color Background(string day, string title) =>
        Items(day).First(item => Subject(item) == "Fag : " + title).GetComponent<Image>().color;

    [Fact]
    public void TeacherSeesOwnLecturesOfTheChosenWeek()
    {
        LogIn(Teacher());
        Assert.True(Until(() => Active("Monday") && GetLectures.instance.currentResponse != null));
        TeacherDashboard dashboard = Player.Find("dashboardScreen").GetComponent<TeacherDashboard>();
        // The id -5 differs from the logged-in teacher's, so its two lectures must not show.
        Show(APIHandler.instance.loginResponse.user.id, -5);

        dashboard.OnDateSelected(new DateTime(2026, 12, 9));
        // The refresh destroys old items at the end of its frame, so the columns are read one
        // frame later.
        Player.Frame();

        Assert.Equal(new[] { "Fag : Mandag" }, Column("Monday"));
        // A lecture with an empty status still shows for the teacher.
        Assert.Equal(new[] { "Fag : Tidligere" }, Column("Tuesday"));
        Assert.Equal(new[] { "Fag : Onsdag" }, Column("Wednesday"));
        Assert.Empty(Column("Thursday").Concat(Column("Friday")));
        // For the teacher, both the completed and the ongoing lecture use activeColor.
        Assert.Equal(dashboard.activeColor, Background("Monday", "Mandag"));
        Assert.Equal(dashboard.activeColor, Background("Wednesday", "Onsdag"));
    }

    [Fact]
    public void StudentSeesEveryLectureOfTheChosenWeekColouredByStatus()
    {
        LogIn(Student());
        Assert.True(Until(() => Active("StudentTitle") && GetLectures.instance.currentResponse != null));
        // Neither id is the student's, yet the student's columns show every lecture.
        Show(-4, -5);

        StudentDashboard.instance.OnDateSelected(new DateTime(2026, 12, 9));
        Player.Frame();

        Assert.Equal(new[] { "Fag : Mandag" }, Column("Monday"));
        Assert.Equal(new[] { "Fag : Andens", "Fag : Onsdag" }, Column("Wednesday"));
        // A lecture with no class is shown with a placeholder class name.
        Assert.Equal("Klasse : (Ingen klasse)", Items("Thursday").Single().transform.GetChild(1).GetComponent<TMP_Text>().text);
        Assert.Empty(Column("Friday"));
        // Completed and empty status both come out green, while ongoing comes out yellow.
        Assert.Equal(Color.green, Background("Monday", "Mandag"));
        Assert.Equal(Color.yellow, Background("Wednesday", "Onsdag"));
        Assert.Equal(Color.green, Background("Tuesday", "Tidligere"));
    }
}
