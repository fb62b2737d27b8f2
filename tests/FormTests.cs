/*
 * Exercises the registration forms and keyboard navigation through the app's UI. The registration
 * tests wait until the school dropdown has loaded more than its first option. They then submit
 * again and again, fixing one field each time, so every validation message shows in order before
 * the account is created. The result is read back from the backend with Session. The navigation
 * test follows the EventSystem's selected object through Tab, Shift+Tab, Escape and Return across
 * the login, teacher registration and forgot-password screens. The last test checks the start-up
 * frame settings and that reopened forms come back empty.
 */
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using UnityStandIn;
using Xunit;

public class FormTests : AppTest
{
    [Fact]
    public void RegisterStudentChecksEachFieldThenCreatesTheAccount()
    {
        string email = NewEmail("student");
        // Without a pick the form asks for a school code, so option 0 stands for no choice and the
        // test waits for a real school before picking index 1.
        Assert.True(Until(() => APIHandler.instance.schoolName.options.Count > 1));
        Do("click registerLink", "click RegisterStudentButton");
        Assert.Equal("Indtast venligst dit navn", Message());
        Do("type userNameField Bo Elev", "type emailField bo", "click RegisterStudentButton");
        Assert.Equal("Indtast venligst en gyldig e-mail!", Message());
        // Five characters is one short of the six the password rule needs.
        Do("type emailField " + email, "type passwordRegistField 12345", "click RegisterStudentButton");
        Assert.Equal("Der skal være mindst 6 cifre i dit kodeord", Message());
        Do("type passwordRegistField secret1", "type confirmpasswordField secret2", "click RegisterStudentButton");
        Assert.Equal("Bekræftelsesadgangskoden matcher ikke!", Message());
        Do("type confirmpasswordField secret1", "click RegisterStudentButton");
        Assert.Equal("please enter your enroll ment No!", Message());
        Do("type enrollmentField E17", "click RegisterStudentButton");
        Assert.Equal("please select your school code!", Message());

        Do("pick schoolName 1");
        // Picking a school fills its code field.
        Assert.Equal("SK1001", Shown("schoolCode"));
        Do("click RegisterStudentButton");

        Assert.True(Until(() => Active("loginScreen")));
        JsonNode user = Session(email)["user"];
        Assert.Equal("student", (string)user["role"]);
        // The student gets the school's class list, four classes here, without choosing any.
        Assert.Equal(4, user["school_data"]["classes"].AsArray().Count);
    }

    [Fact]
    public void RegisterTeacherWithTheTickedClassesOfTheChosenSchool()
    {
        string email = NewEmail("teacher");
        Assert.True(Until(() => APIHandler.instance.teacherschoolName.options.Count > 1));
        Do("click registerLink", "click TeacherRoleButton", "type teacherUserNameField Anna", "type teacherEmailField " + email,
           "type teacherpasswordRegistField secret1", "type teacherconfirmpasswordField secret1", "pick teacherschoolName 2");
        Assert.Equal("SK1002", Shown("teacherschoolCode"));
        Do("click RegisterTeacherButton");
        Assert.Equal("please select atleast one class", Message());

        // Class buttons toggle: the third is ticked then unticked, leaving the first and second,
        // stored as 7A and 8A for this school.
        Do("click selectClass", "click TeacherClassList/ClassButton(Clone)#1", "click TeacherClassList/ClassButton(Clone)#3",
           "click TeacherClassList/ClassButton(Clone)#3", "click TeacherClassList/ClassButton(Clone)#2", "click RegisterTeacherButton");

        Assert.True(Until(() => Active("loginScreen")));
        JsonNode user = Session(email)["user"];
        Assert.Equal("teacher", (string)user["role"]);
        Assert.Equal(new[] { "7A", "8A" }, user["school_data"]["classes"].AsArray().Select(c => (string)c["name"]));
    }

    [Fact]
    public void TabShiftTabEnterAndEscapeNavigateTheForms()
    {
        // The login screen selects the email field on its own once started.
        Assert.True(Until(() => Selected?.name == "loginEmailField"));
        Do("key Tab");
        Assert.Equal("passwordField", Selected.name);
        Do("key LeftShift Tab");
        Assert.Equal("loginEmailField", Selected.name);
        Do("key Escape");
        Assert.Null(Selected);
        // With nothing selected, Tab starts again at the first field.
        Do("key Tab");
        Assert.Equal("loginEmailField", Selected.name);
        // Return in the password field submits the login.
        Do("type loginEmailField someone@skole.dk", "type passwordField secret1", "key Return");
        Assert.True(Logs("url is" + Service.baseUri + "login"));
        Do("key Tab", "key Tab", "key Tab", "key Return");
        Player.RunFor(0.5);
        // Two is one request from the earlier Return in the password field plus one from this
        // Return.
        Assert.Equal(2, log.Count(line => line == "url is" + Service.baseUri + "login"));   // Enter on the login button logs in once

        // Return in a registration field moves to the next field instead of submitting.
        Do("click registerLink", "click TeacherRoleButton", "click teacherUserNameField", "key Return");
        Assert.Equal("teacherEmailField", Selected.name);
        // Two steps back from the email field pass the name field and land on the link to the
        // login screen.
        Do("key LeftShift Tab", "key LeftShift Tab");
        Assert.Equal("TeacherLoginLink", Selected.name);
        Do("key Return");
        Assert.True(Active("loginScreen"));

        Do("click forgetPasswordButton");
        // The email field is selected a moment after the screen opens, hence the short wait.
        Player.RunFor(0.2);
        Assert.Equal("foregtEmailField", Selected.name);
        Do("key Tab", "key Tab");
        Assert.Equal("ForgotLoginLink", Selected.name);
        Do("key Return");
        Assert.True(Active("loginScreen"));
    }

    [Fact]
    public void FormsAreEmptyWhenReopenedAndTheFrameRateIsSetAtStart()
    {
        // The app sets 60 frames per second with vSync off at start.
        Assert.Equal(60, UnityEngine.Application.targetFrameRate);
        Assert.Equal(0, UnityEngine.QualitySettings.vSyncCount);

        // Leaving and reopening the forgot-password screen clears what was typed, and the
        // registration check below does the same for two fields.
        Do("click forgetPasswordButton", "type foregtEmailField bo@skole.dk", "click ForgotLoginLink", "click forgetPasswordButton");
        Assert.Equal("", APIHandler.instance.foregtEmailField.text);

        Do("click ForgotLoginLink", "click registerLink", "type userNameField Bo", "type emailField bo@skole.dk",
           "click StudentLoginLink", "click registerLink");
        Assert.Equal("", APIHandler.instance.userNameField.text);
        Assert.Equal("", APIHandler.instance.emailField.text);
    }
}
