/*
 * These tests drive the teacher side of the app: the version check, the dashboard, class
 * selection, editing a past lecture, giving a lecture by speech, clashing with another teacher and
 * streaming audio. Most tests pair UI commands with direct reads of stored data through Lectures
 * and Session, so every effect on screen is matched against what the server kept. Lecture looks up
 * one lecture by title across both the completed and the ongoing lists. The version test changes
 * an environment variable and the console output, and restores both in finally so later tests run
 * with the defaults.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using TMPro;
using UnityEngine;
using UnityStandIn;
using Xunit;

public class TeacherTests : AppTest
{
    /// <summary>
    /// Completed lectures are searched before ongoing ones; First throws InvalidOperationException
    /// when no lecture has the title.
    /// </summary>
    static JsonNode Lecture(string email, string title)
    {
        JsonNode lectures = Lectures(email);
        return lectures["completed_lectures"].AsArray().Concat(lectures["ongoing_lectures"].AsArray()).First(l => (string)l["title"] == title);
    }

    [Fact]
    public void VersionCheckShowsTheUpdateScreenOnlyForAnotherVersion()
    {
        UpdateVersion update = Player.Find("Canvas").GetComponent<UpdateVersion>();
        // Waiting for the version response first keeps the hidden-screen check from passing before
        // the check has run.
        Assert.True(Until(() => update.responseData?.data != null));
        Assert.False(Active("updateVersionScreen"));

        Environment.SetEnvironmentVariable("UNITY_APP_VERSION", "0.9");
        TextWriter standardOutput = Console.Out, printed = new StringWriter();
        try
        {
            // Relaunching with the variable set to 0.9 makes the app report a version different
            // from the server's.
            Launch();
            Assert.True(Until(() => Active("updateVersionScreen")));
            // The console is captured only after launch, so printed holds just what the update
            // button writes.
            Console.SetOut(printed);
            Do("click UpdateButton");
            Assert.Contains("Application.OpenURL: https://lecture-portal.example/download", printed.ToString());
        }
        finally
        {
            Console.SetOut(standardOutput);
            Environment.SetEnvironmentVariable("UNITY_APP_VERSION", null);
        }
    }

    [WeekdayFact]
    public void DashboardClosesOwnOngoingLecturesAndShowsTheWeekByPolling()
    {
        string email = Teacher("5", "SK1002");
        StartLecture(email, 5, "Glemt");
        LogIn(email);

        Assert.True(Until(() => Items(Today).Any(item => Subject(item) == "Fag : Åben forelæsning")));
        // Logging in closes the teacher's own leftover ongoing lecture and stores it as completed
        // with the description checked below.
        Assert.True(Until(() => Lectures(email)["ongoing_lectures"].AsArray().Count == 0));
        Assert.Equal("luk med kraft", (string)Lectures(email)["completed_lectures"][0]["description"]);

        StartLecture(email, 5, "Ny");
        StopLecture(email, 5, "Ny tekst.");
        Assert.NotNull(Player.Find(ItemPath("Ny")));
    }

    [Fact]
    public void ClassPanelTicksAreSavedAndRefillTheClassDropdown()
    {
        string email = Teacher("1");
        LogIn(email);
        Assert.True(Until(() => Items("ClassList").Count == 4));

        Do("click ClassesButton", "click SaveClassesButton");
        // Saving with no class ticked shows this message instead of saving.
        Assert.Equal("please select atleast one class", Message());
        // Ticking the second and fourth entries selects class ids 2 and 4, which the next checks
        // show as 7B and 8B in the dropdown and the saved session.
        Do("click ClassList/ClassButton(Clone)#2", "click ClassList/ClassButton(Clone)#4", "click SaveClassesButton");

        Assert.True(Until(() => APIHandler.instance.className.options.Count == 2));
        Assert.Equal(new[] { "7B", "8B" }, APIHandler.instance.className.options.Select(option => option.text));
        Assert.Equal(new[] { 2, 4 }, Session(email)["user"]["school_data"]["classes"].AsArray().Select(c => (int)c["id"]));
        Assert.False(Active("SubjectPannel"));
    }

    [WeekdayFact]
    public void PastLectureShowsColouredSentencesZoomsAndSavesItsEditedDescription()
    {
        string email = Teacher("6", "SK1002");
        StartLecture(email, 6, "Historie");
        StopLecture(email, 6, "Første sætning. Anden sætning.");
        LogIn(email);

        Do("click " + ItemPath("Historie"));
        // Each sentence is put on its own line, and the lines alternate between two colours.
        Assert.Equal("<color=#CC3333>Første sætning.</color>\n<color=#3366CC>Anden sætning.</color>\n", Shown("descriptionInputField"));
        Do("click ZoomInButton");
        // One zoom-in step brings the font size to 56.
        Assert.Equal(56, Player.Find("descriptionText").GetComponent<TMP_Text>().fontSize);

        Do("click descriptionInputField", "type descriptionInputField Ny første. Ny anden.", "click SaveDescriptionButton");

        Assert.StartsWith("<color=#CC3333>Ny første.</color>", Shown("descriptionInputField"));
        // Sentences are stored joined with no space: the typed "Ny første. Ny anden." is saved as
        // "Ny første.Ny anden.".
        Assert.True(Until(() => (string)Lecture(email, "Historie")["description"] == "Ny første.Ny anden."));
    }

    [WeekdayFact]
    public void GivingALectureSendsEachPhraseAndStopSavesIt()
    {
        string email = Teacher("3,4");
        LogIn(email);
        // The teacher has classes 3 and 4, and option 1 is the second entry, so the lecture runs
        // in class 4.
        Do("click " + ItemPath("Åben forelæsning"), "pick className 1", "click StartButton");
        Assert.True(Until(() => Active("stopButton")));

        Do("say Hej klasse.", "say Vi regner brøker.");
        // Each spoken phrase is posted on its own, so two phrases must give two success responses
        // before stopping.
        Assert.True(Until(() => log.Count(line => line.StartsWith("Response: {\"success\":true")) == 2));
        Do("click stopButton");

        Assert.True(Until(() => Lectures(email)["completed_lectures"].AsArray().Count == 1));
        JsonNode lecture = Lectures(email)["completed_lectures"][0];
        Assert.Equal(4, (int)lecture["class_id"]);
        // The saved description is the phrases in order, each followed by one space.
        Assert.Equal("Hej klasse. Vi regner brøker. ", (string)lecture["description"]);
        Assert.True(Active("StartButton"));
    }

    [WeekdayFact]
    public void StartingWhereAnotherTeacherLecturesIsAnswered()
    {
        string email = Teacher("7", "SK1002");
        string other = Teacher("7", "SK1002");
        StartLecture(other, 7, "Fysik");
        LogIn(email);
        Do("click " + ItemPath("Åben forelæsning"), "click StartButton");

        // The warning is shown and the lecture is not started; the other teacher's lecture keeps
        // running.
        Assert.Equal("Er du sikker på, at du vil påbegynde denne klasse? En lærer er allerede i gang med undervisning i denne klasse", Message());
        Assert.True(Active("StartButton"));
        Assert.False(Active("stopButton"));
        Assert.Equal("ongoing", (string)Lecture(other, "Fysik")["status"]);
    }

    [Fact]
    public void DeepgramStreamsWhileRecordingAndStopsOnStop()
    {
        LogIn(Teacher());
        Assert.True(Logs("WebSocket connection opened."));

        var recorded = System.Diagnostics.Stopwatch.StartNew();
        Do("click DeepgramRecordButton");
        // 4096 samples at 0.256 s per chunk implies a 16000 Hz sample rate.
        Assert.True(Logs("\"duration\":0.256"));   // 4096 samples of 16-bit PCM
        Player.RunFor(1);
        Do("click DeepgramStopButton");
        // The wall-clock time from start to stop is an upper bound on the audio the microphone
        // could have produced.
        double seconds = recorded.Elapsed.TotalSeconds;
        Player.RunFor(0.3);
        int results = log.Count(line => line.StartsWith("Transcription result:"));
        // Results counted after 0.3 s must not grow over another 0.5 s, which shows that streaming
        // really stopped.
        Player.RunFor(0.5);

        Assert.Equal(results, log.Count(line => line.StartsWith("Transcription result:")));
        // The 0.5 lower bound requires at least two chunks of results.
        Assert.InRange(results * 0.256, 0.5, seconds);   // no more audio than the microphone recorded
    }
}
