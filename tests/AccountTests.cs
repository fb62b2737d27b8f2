/*
 * Drives the login screen through the app's own UI: validation messages, teacher and student
 * logins, forcing a login over another session, remember-me across a relaunch, password masking,
 * the reset request, logout and quit. Accounts are created straight at the backend by the AppTest
 * helpers. The test then types and clicks through Do and waits on the running app with Until.
 * Afterwards Session, LoggedOut and Lectures call the server directly to confirm what the app did
 * there.
 */
using System.Net.Http;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

public class AccountTests : AppTest
{
    [Fact]
    public void InvalidEmailShowsItsMessageAndSendsNoRequest()
    {
        Do("type loginEmailField not-an-email", "type passwordField secret1", "click loginButton");

        Assert.True(Until(() => Shown("ErrorMessage(Clone)") == "Indtast venligst en gyldig e-mail!"));
        // A login that reaches the network logs its URL after this prefix, as the keyboard test
        // shows, so no such line means the email check stopped it before any request.
        Assert.DoesNotContain(log, line => line.StartsWith("url is"));
    }

    [Fact]
    public void EmptyPasswordAndWrongCredentialsAreRefused()
    {
        string email = Student();
        // Message waits for each shown message to disappear before returning, so the second
        // login's message can't be mistaken for the first.
        LogIn(email, "");
        Assert.Equal("Indtast venligst din adgangskode", Message());

        LogIn(email, "wrong1");
        Assert.Equal("Forkerte loginoplysninger", Message());
        Assert.True(Active("loginScreen"));
    }

    [Fact]
    public void TeacherLoginOpensTheDashboardWithTheTeachersClasses()
    {
        // The class ids given here, 1 and 2, are expected back by name, in order, in the
        // dashboard's class dropdown.
        string email = Teacher("1,2");
        LogIn(email);

        Assert.True(Until(() => Active("dashboardScreen")));
        Assert.False(Active("loginScreen"));
        // Teacher names each account with this prefix and a counter, so only the start of the name
        // is fixed.
        Assert.StartsWith("Lærer", Shown("teacherName"));
        Assert.Equal(new[] { "7A", "7B" }, APIHandler.instance.className.options.ConvertAll(option => option.text));
    }

    [Fact]
    public void StudentLoginLoadsTheMainScene()
    {
        LogIn(Student());

        Assert.True(Until(() => Active("StudentTitle")));
        Assert.False(Active("loginScreen"));
    }

    [Fact]
    public void LoginWhileLoggedInElsewhereAsksThenForces()
    {
        string email = Teacher();
        // Session logs in at the backend with force, opening a second live session whose token is
        // kept to check later that it was ended.
        string other = (string)Session(email)["token"];
        LogIn(email);
        Assert.True(Until(() => Active("forceFullyScreen")));

        Do("click ForceLoginButton");

        Assert.True(Until(() => Active("dashboardScreen")));
        // Forcing the app's login ended the other session, so a logout with its old token is
        // refused.
        Assert.Equal("Unauthenticated.", (string)Call(HttpMethod.Post, "/api/logout", null, other)["message"]);
    }

    [Fact]
    public void RememberMeLogsInAgainAtTheNextStart()
    {
        string email = Student();
        // Remember me is ticked before logging in; Launch then restarts the app on the same
        // PlayerPrefs, which the constructor deletes only once per test.
        Do("click rememberMeButton");
        LogIn(email);
        Assert.True(Until(() => Active("StudentTitle")));

        Launch();

        Assert.True(Until(() => Active("StudentTitle")));
    }

    [Fact]
    public void ShowPasswordUnmasksAndMasksAgain()
    {
        Do("type passwordField secret1");
        // One asterisk per typed character, seven for this password.
        Assert.Equal("*******", Shown("passwordField"));

        Do("click showPasswordButton");
        Assert.Equal("secret1", Shown("passwordField"));

        Do("click showPasswordButton");
        Assert.Equal(InputField.ContentType.Password, APIHandler.instance.passwordField.contentType);
    }

    [Fact]
    public void ForgotPasswordChecksTheEmailThenSendsTheReset()
    {
        string email = Student();
        Do("click forgetPasswordButton", "type foregtEmailField nobody", "click forgettPasswordButton");
        Assert.Equal("Indtast venligst en gyldig e-mail!", Message());

        Do("type foregtEmailField nobody@skole.dk", "click forgettPasswordButton");
        Assert.Equal("HTTP/1.1 404 Not Found", Message());

        // Only a registered address gets the reset confirmation and returns to the login screen;
        // the well-formed unknown one above got the backend's 404 status line as its message.
        Do("type foregtEmailField " + email, "click forgettPasswordButton");
        Assert.Equal("Der er sendt en e-mail til nulstilling af adgangskode", Message());
        Assert.True(Active("loginScreen"));
    }

    [Fact]
    public void TeacherLogsOutToTheLoginScreen()
    {
        string email = Teacher("8", "SK1003");
        LogIn(email);
        Assert.True(Until(() => Active("dashboardScreen")));

        // The teacher's logout asks for confirmation first.
        Do("click LogoutButton", "click ConfirmLogout");

        Assert.True(Until(() => Active("loginScreen")));
        Assert.False(Active("dashboardScreen"));
        // LoggedOut tries a plain login, which only gets a token once every session of the user
        // has ended.
        Assert.True(LoggedOut(email));

        // Back in, the login's clean-up of open lectures is done once, not left for a lecture started later
        LogIn(email);
        // The plain login inside LoggedOut left a session open, so this login is asked to force.
        Assert.True(Until(() => Active("forceFullyScreen")));
        Do("click ForceLoginButton");
        Assert.True(Until(() => Active("dashboardScreen")));
        Player.RunFor(1);
        StartLecture(email, 8, "Igen");
        Player.RunFor(6);
        // Exactly one ongoing lecture of this teacher must remain: the one started after the
        // login.
        Assert.Single(Lectures(email)["ongoing_lectures"].AsArray());
    }

    [Fact]
    public void StudentLogsOutBackToSceneZero()
    {
        LogIn(Student());
        Assert.True(Until(() => Active("StudentTitle")));

        // The student's logout has no confirmation step.
        Do("click StudentLogoutButton");

        Assert.True(Until(() => Active("loginScreen")));
        Assert.Contains(log, line => line.Contains("Successfully logged out"));
    }

    [Fact]
    public void QuitWithoutRememberMeLogsOut()
    {
        string email = Teacher();
        LogIn(email);
        Assert.True(Until(() => Active("dashboardScreen")));

        // Remember me was not ticked, so quitting is expected to end the backend session too.
        Player.Quit();

        Assert.True(Logs("Successfully logged out"));
        Assert.True(LoggedOut(email));
    }
}
