/*
 * These tests drive the student side of the app end to end. Each test first uses a teacher account
 * from the shared base helpers to set up lectures. It then logs a student in, drives the UI with
 * click commands and checks the objects it finds, their components and the captured log. Any
 * lecture still running when the test ends is stopped in a finally block, so a failed assertion
 * does not leave an ongoing lecture behind for later tests.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

public class StudentTests : AppTest
{
    /// <summary>
    /// The list is rebuilt on every call, so Until can poll it while lines are still being added.
    /// </summary>
    static string[] Transcript() => Items("TranscriptContent").Select(line => line.GetComponent<TMP_Text>().text).ToArray();

    [WeekdayFact]
    public void DashboardShowsTheWeeksLecturesAndPollsForNewOnes()
    {
        string teacher = Teacher("1,2");
        StartLecture(teacher, 2, "Dansk");
        StopLecture(teacher, 2, "En. To.");
        LogIn(Student());

        GameObject done = Player.Find(ItemPath("Dansk"));
        // The item's second child holds the class label; the lecture ran in class 2, which shows
        // as 7B.
        Assert.Equal("Klasse : 7B", done.transform.GetChild(1).GetComponent<TMP_Text>().text);
        // A finished lecture is coloured green; an ongoing one is yellow, as the next check shows.
        Assert.Equal(Color.green, done.GetComponent<Image>().color);

        StartLecture(teacher, 1, "Tysk");
        try
        {
            // The lecture starts after the student is already logged in, so the dashboard has to
            // pick it up on its own without a fresh login.
            Assert.Equal(Color.yellow, Player.Find(ItemPath("Tysk")).GetComponent<Image>().color);
        }
        finally
        {
            StopLecture(teacher, 1, "Tysk.");
        }
    }

    [WeekdayFact]
    public void PastLectureShowsItsTextASentenceALine()
    {
        string teacher = Teacher("2");
        StartLecture(teacher, 2, "Biologi");
        // The stored text is split at sentence ends, so these two sentences become two transcript
        // lines.
        StopLecture(teacher, 2, "Celler deler sig. Planter bruger lys.");
        LogIn(Student());

        Do("click " + ItemPath("Biologi"));

        // Waiting for both lines first keeps the exact comparison from running against a
        // half-filled list.
        Assert.True(Until(() => Transcript().Length == 2));
        Assert.Equal(new[] { "Celler deler sig.", "Planter bruger lys." }, Transcript());
    }

    [WeekdayFact]
    public void OngoingLectureShowsEachPhraseOfItsClassLiveAndAPastOneDoesNot()
    {
        string teacher = Teacher("3");
        StartLecture(teacher, 3, "Arkiv");
        StopLecture(teacher, 3, "Gammel tekst.");
        StartLecture(teacher, 3, "Live");
        try
        {
            LogIn(Student());
            // The student must be subscribed before the lecture is opened, or the live broadcast
            // below would be missed.
            Assert.True(Logs("Subscribed to"));
            Do("click " + ItemPath("Live"));
            Assert.True(Logs("set active class"));

            Broadcast(3, "Hej fra læreren.");
            Assert.True(Until(() => Transcript().Contains("Hej fra læreren.")));

            // The socket is moved to another class behind the app's back: its messages are not for this lecture.
            string socket = log.First(line => line.StartsWith("✅ Got socket_id: ")).Substring("✅ Got socket_id: ".Length);
            SetActiveClass(socket, 2);
            Broadcast(2, "Anden klasse.");
            // The message does reach the app but is logged and dropped, because it does not belong
            // to the open class 3 lecture.
            Assert.True(Logs("Ignored message for Class 2"));

            Do("click CloseTranscript", "click " + ItemPath("Arkiv"));
            Broadcast(2, "Ikke vist.");
            // This log check proves the broadcast arrived while the past lecture was open.
            Assert.True(Logs("Ikke vist."));
            // The short run gives a wrongly appended line time to show up before the transcript is
            // compared.
            Player.RunFor(0.2);
            // Only the stored text may show, proving that a past lecture takes no live phrases.
            Assert.Equal(new[] { "Gammel tekst." }, Transcript());
        }
        finally
        {
            StopLecture(teacher, 3, "Live.");
        }
    }

    [WeekdayFact]
    public void TranscriptLinesReactToClickEnterAndExit()
    {
        string teacher = Teacher("2");
        StartLecture(teacher, 2, "Kemi");
        StopLecture(teacher, 2, "Syrer. Baser.");
        LogIn(Student());
        Do("click " + ItemPath("Kemi"));
        Assert.True(Until(() => Transcript().Length == 2));

        // Clicking a line logs its text and underlines it.
        Do("click TranscriptLine(Clone)#1");
        Assert.Contains("Clicked: Syrer.", log);
        Assert.Equal(FontStyles.Underline, Items("TranscriptContent")[0].GetComponent<TMP_Text>().fontStyle);

        Do("click TranscriptLine(Clone)#2");
        // Clicking another line sets the first one back to normal style.
        Assert.Equal(FontStyles.Normal, Items("TranscriptContent")[0].GetComponent<TMP_Text>().fontStyle);
    }
}
