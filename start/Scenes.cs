/*
 * Builds each scene's object tree by hand: Register hands Player the two builder methods, and each
 * builder makes nodes through the small factory helpers at the bottom, writes the components'
 * public fields directly and hooks Button.onClick to the app's handlers. Buttons made with no
 * handler get theirs later, through Show or a Find by name, once the screen they switch to exists.
 * Objects made with Player.Prefab are templates that the app's scripts copy, such as lecture
 * items, class buttons and transcript lines.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityStandIn;

/// <summary>
/// The two scenes as the Unity project holds them, built in code: the login scene (0), which holds
/// the account forms and the teacher's screens, and "main", the student's dashboard. Objects are
/// named after the fields they fill; each scene is built inactive, wired, then activated, so
/// Awake sees its fields set as after a scene load.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// One array object is handed both to the teacher's LectureItem prefab and to the
    /// ColorTagLiveEditor on the description field, so an entry changed here changes for both.
    /// </summary>
    static readonly Color[] sentenceColors = { new Color(0.8f, 0.2f, 0.2f), new Color(0.2f, 0.4f, 0.8f), new Color(0.2f, 0.6f, 0.3f) };

    public static void Register()
    {
        // Hands Player the builder methods; nothing of either scene is made in this method.
        // Launcher calls this before Player.Start(0).
        Player.RegisterScene("login", BuildLogin);
        Player.RegisterScene("main", BuildMain);
    }

    static void BuildLogin()
    {
        GameObject events = Node("EventSystem", null, false);
        events.AddComponent<EventSystem>();
        GameObject managers = Node("Managers", null, false);
        // Connection and GetLectures live on their own root, apart from the canvas, so hiding any
        // screen under the canvas never disables them.
        managers.AddComponent<Connection>();
        managers.AddComponent<GetLectures>();

        GameObject canvas = Node("Canvas", null, false);
        APIHandler api = canvas.AddComponent<APIHandler>();
        TeacherRegistrationUI teacherRegistration = canvas.AddComponent<TeacherRegistrationUI>();
        UpdateVersion update = canvas.AddComponent<UpdateVersion>();
        canvas.AddComponent<FrameRateManager>();
        canvas.AddComponent<WindowResizer>();
        Transform root = canvas.transform;
        // These sprites carry only a name: index 0 is Checked and 1 Unchecked; passwordShowImage
        // likewise holds PasswordShown at 0 and PasswordHidden at 1.
        api.remembermeSprite = new[] { Blank("Checked"), Blank("Unchecked") };
        api.passwordShowImage = new[] { Blank("PasswordShown"), Blank("PasswordHidden") };

        // Login
        api.loginScreen = Node("loginScreen", root);
        Transform login = api.loginScreen.transform;
        Label("LoginTitle", login, "Log ind");
        api.loginEmailField = Field("loginEmailField", login);
        api.passwordField = Field("passwordField", login, true);
        // Set to null first because C# lets a lambda read a local only once it is definitely
        // assigned, and the out argument in the same call assigns it only when ImageButton runs;
        // the lambda captures the variable, so by the first click it holds the button's Image.
        Image loginEye = null;
        Button showPassword = ImageButton("showPasswordButton", login, out loginEye, () => api.ShowLoginPassword(loginEye));
        // The out argument writes the new Image straight into the APIHandler field, which compiles
        // only because rememberme is a field and not a property.
        Button rememberMe = ImageButton("rememberMeButton", login, out api.rememberme, api.ToggleRememberMe);
        Button loginButton = TextButton("loginButton", login, "Log ind", api.Login);
        // This and registerLink are made with no handler; the Show calls further down give them
        // one by finding them under login by name.
        Button forgetPassword = TextButton("forgetPasswordButton", login, "Glemt adgangskode?", null);
        TextButton("registerLink", login, "Opret konto", null);
        // TabNavigation gets the very control objects that APIHandler reads, not copies.
        TabNavigation tabs = api.loginScreen.AddComponent<TabNavigation>();
        tabs.emailField = api.loginEmailField;
        tabs.passwordField = api.passwordField;
        tabs.showPasswordButton = showPassword;
        tabs.rememberMeButton = rememberMe;
        tabs.loginButton = loginButton;
        tabs.forgetPasswordButton = forgetPassword;

        // Hidden until shown; CancelForceLogin only hides it again, while ForceLoginButton hands
        // over to APIHandler.OnCLickForceFully.
        api.forceFullyScreen = Node("forceFullyScreen", root, false);
        Label("ForceLoginMessage", api.forceFullyScreen.transform, "Du er allerede logget ind på en anden enhed");
        TextButton("ForceLoginButton", api.forceFullyScreen.transform, "Log ind alligevel", api.OnCLickForceFully);
        TextButton("CancelForceLogin", api.forceFullyScreen.transform, "Annuller", () => api.forceFullyScreen.SetActive(false));

        // Register: the role choice, then the student's or the teacher's form
        api.registerScreen = Node("registerScreen", root, false);
        Transform register = api.registerScreen.transform;
        GameObject studentForm = Node("studentForm", register);
        GameObject teacherForm = Node("teacherForm", register, false);
        // Each role button first tells APIHandler the role, then shows its own form and hides the
        // other, so these buttons never leave both forms shown.
        TextButton("StudentRoleButton", register, "Elev", () => { api.GetRole("student"); studentForm.SetActive(true); teacherForm.SetActive(false); });
        TextButton("TeacherRoleButton", register, "Lærer", () => { api.GetRole("teacher"); teacherForm.SetActive(true); studentForm.SetActive(false); });
        // The student form is the one active at start, so the role is set to student to match
        // before any role button is pressed.
        api.GetRole("student");

        Transform student = studentForm.transform;
        api.userNameField = Field("userNameField", student);
        api.emailField = Field("emailField", student);
        api.passwordRegistField = Field("passwordRegistField", student, true);
        api.confirmpasswordField = Field("confirmpasswordField", student, true);
        api.enrollmentField = Field("enrollmentField", student);
        api.schoolName = TmpDropdown("schoolName", student);
        api.schoolCode = TmpDropdown("schoolCode", student);
        Image studentEye = null;
        ImageButton("StudentShowPasswordButton", student, out studentEye, () => api.ShowRegisterPassword(studentEye));
        ImageButton("remembermeReg", student, out api.remembermeReg, api.ClickRegisterRe);
        TextButton("RegisterStudentButton", student, "Opret", api.CallRegister);
        TextButton("StudentLoginLink", student, "Log ind", null);
        // ResetInputs gets the student fields only; the teacher form and the forgot screen get
        // their own lists below.
        studentForm.AddComponent<ResetInputs>().inputFields = new[] { api.userNameField, api.emailField, api.passwordRegistField, api.confirmpasswordField, api.enrollmentField };

        Transform teacher = teacherForm.transform;
        RegisterNavigation registerNavigation = teacherForm.AddComponent<RegisterNavigation>();
        // Each chained assignment gives RegisterNavigation and APIHandler one and the same
        // control.
        registerNavigation.usernameField = api.teacherUserNameField = Field("teacherUserNameField", teacher);
        registerNavigation.emailField = api.teacherEmailField = Field("teacherEmailField", teacher);
        // The teacher's school name is a UnityEngine.UI Dropdown, while the teacher's school code
        // and both student dropdowns are TMP_Dropdown; each field's type has to match what its
        // helper returns.
        registerNavigation.selectSchool = api.teacherschoolName = Dropdown("teacherschoolName", teacher);
        api.teacherschoolCode = TmpDropdown("teacherschoolCode", teacher);
        registerNavigation.selectClass = TextButton("selectClass", teacher, "Vælg klasser", teacherRegistration.onClickToggle);
        // The class lists stay active, as GetComponentInChildren finds a new class button's label only there.
        teacherRegistration.SubjectPannel = Node("TeacherClassPanel", teacher, false);
        // The panel starts hidden, but its subjectText already exists, so its text can be set
        // before the panel is opened.
        teacherRegistration.subjectText = Label("subjectText", teacherRegistration.SubjectPannel.transform, "Vælg dine klasser");
        // A one-element array holding TeacherClassList, the active list that sits beside the
        // hidden panel rather than inside it.
        teacherRegistration.parents = new[] { Node("TeacherClassList", teacher).transform };
        registerNavigation.passwordField = api.teacherpasswordRegistField = Field("teacherpasswordRegistField", teacher, true);
        Image teacherEye = null;
        registerNavigation.showPasswordButton = ImageButton("TeacherShowPasswordButton", teacher, out teacherEye, () => api.ShowRegisterPassword(teacherEye));
        registerNavigation.confirmpasswordField = api.teacherconfirmpasswordField = Field("teacherconfirmpasswordField", teacher, true);
        // rememberMeToggle gets the Button, and APIHandler gets the same button's Image through
        // the out argument.
        registerNavigation.rememberMeToggle = ImageButton("teacherremembermeReg", teacher, out api.teacherremembermeReg, api.ClickRegisterRe);
        registerNavigation.registerdButton = TextButton("RegisterTeacherButton", teacher, "Opret", api.CallRegisterTeacher);
        registerNavigation.loginButton = TextButton("TeacherLoginLink", teacher, "Log ind", null);
        teacherForm.AddComponent<ResetInputs>().inputFields = new[] { api.teacherUserNameField, api.teacherEmailField, api.teacherpasswordRegistField, api.teacherconfirmpasswordField };
        // One prefab object serves both APIHandler and TeacherRegistrationUI.
        api.classesPrefab = teacherRegistration.classesPrefab = ClassButtonPrefab();

        // Forgot password
        api.forgotScreen = Node("forgotScreen", root, false);
        Transform forgot = api.forgotScreen.transform;
        ForgetPassword forgetNavigation = api.forgotScreen.AddComponent<ForgetPassword>();
        forgetNavigation.emailField = api.foregtEmailField = Field("foregtEmailField", forgot);
        // The forgot screen's button, chained like the teacher fields, goes to both ForgetPassword
        // and APIHandler.
        forgetNavigation.forgetPasswordButton = api.forgettPasswordButton = TextButton("forgettPasswordButton", forgot, "Nulstil adgangskode", api.CallForgetPassword);
        forgetNavigation.loginButton = TextButton("ForgotLoginLink", forgot, "Log ind", null);
        // Label makes its node active, so the message is hidden in the next step and stays hidden
        // until something shows it.
        api.errorMessage = Label("errorMessage", forgot, "Sender...").gameObject;
        api.errorMessage.SetActive(false);
        api.forgotScreen.AddComponent<ResetInputs>().inputFields = new[] { api.foregtEmailField };

        // Screens switch by the links that name them
        Show(login, "forgetPasswordButton", api.forgotScreen, api.loginScreen);
        Show(login, "registerLink", api.registerScreen, api.loginScreen);
        Show(student, "StudentLoginLink", api.loginScreen, api.registerScreen);
        Show(teacher, "TeacherLoginLink", api.loginScreen, api.registerScreen);
        Show(forgot, "ForgotLoginLink", api.loginScreen, api.forgotScreen);

        // The teacher's dashboard, which is also the home screen that login opens
        api.homeScreen = api.dashboardScreen = Node("dashboardScreen", root, false);
        Transform dashboard = api.dashboardScreen.transform;
        TeacherDashboard teacherDashboard = api.dashboardScreen.AddComponent<TeacherDashboard>();
        // The speech component, the AudioSource and DeepgramTranscription all sit on the dashboard
        // object; the speech component's start and stop handlers are wired to buttons on the
        // lecture screen further down.
        AzureSpeechToText speech = api.dashboardScreen.AddComponent<AzureSpeechToText>();
        api.dashboardScreen.AddComponent<AudioSource>();
        DeepgramTranscription deepgram = api.dashboardScreen.AddComponent<DeepgramTranscription>();
        api.teacherName = Tmp("teacherName", dashboard, "");
        api.dateTimeText = Label("dateTimeText", dashboard, "");
        Text dashboardName = Label("DashboardUserName", dashboard, "");
        Text dashboardRole = Label("DashboardUserRole", dashboard, "");
        // Five weekday parents, Monday to Friday; there is none for Saturday or Sunday.
        teacherDashboard.mondayParent = Node("Monday", dashboard).transform;
        teacherDashboard.tuesdayParent = Node("Tuesday", dashboard).transform;
        teacherDashboard.wednesdayParent = Node("Wednesday", dashboard).transform;
        teacherDashboard.thursdayParent = Node("Thursday", dashboard).transform;
        teacherDashboard.fridayParent = Node("Friday", dashboard).transform;
        // Status icons: Good at 0 and Bad at 1; the student dashboard gets Ongoing and Completed
        // instead.
        teacherDashboard.statusSprites = new[] { Blank("Good"), Blank("Bad") };
        teacherDashboard.lectureItemPrefab = LectureItemPrefab<LectureItem>();
        // colors is set once on the prefab rather than on each item the dashboard makes from it.
        teacherDashboard.lectureItemPrefab.GetComponent<LectureItem>().colors = sentenceColors;
        TextButton("ClassesButton", dashboard, "Mine klasser", api.onClickToggle);
        // The class panel starts hidden and holds only the save button; ClassList sits beside it
        // under the dashboard and stays active.
        api.SubjectPannel = Node("SubjectPannel", dashboard, false);
        api.parents = Node("ClassList", dashboard).transform;
        TextButton("SaveClassesButton", api.SubjectPannel.transform, "Gem", api.CallingUpdate);
        TextButton("DeepgramRecordButton", dashboard, "Optag", deepgram.StartRecording);
        TextButton("DeepgramStopButton", dashboard, "Stop optagelse", deepgram.StopRecording);
        // No handler yet: the listener that opens the logout question is added by name once
        // logoutScreen exists.
        TextButton("LogoutButton", dashboard, "Log ud", null);

        teacherDashboard.prmotScreen = Node("LectureTextScreen", dashboard, false);
        Transform lectureText = teacherDashboard.prmotScreen.transform;
        GameObject description = Node("descriptionInputField", lectureText);
        // APIHandler.it and the dashboard's field are one TMP_InputField, and descriptionText
        // below is both that field's text component and the dashboard's descriptionText.
        api.it = teacherDashboard.descriptionInputField = description.AddComponent<TMP_InputField>();
        description.AddComponent<ColorTagLiveEditor>().colors = sentenceColors;
        api.it.textComponent = teacherDashboard.descriptionText = Tmp("descriptionText", description.transform, "");
        // The listener drops the new text and just calls onValueChangeLayout, which takes no
        // argument.
        api.it.onValueChanged.AddListener(_ => api.onValueChangeLayout());
        // ZoomInOUT gets true for + and false for -.
        TextButton("ZoomInButton", lectureText, "+", () => teacherDashboard.ZoomInOUT(true));
        TextButton("ZoomOutButton", lectureText, "-", () => teacherDashboard.ZoomInOUT(false));
        TextButton("SaveDescriptionButton", lectureText, "Gem beskrivelse", api.UpdateLecture);
        TextButton("CloseLectureText", lectureText, "Luk", () => teacherDashboard.prmotScreen.SetActive(false));

        // The lecture screen that today's open lecture leads to
        api.transscriptScreen = Node("transscriptScreen", root, false);
        Transform lecture = api.transscriptScreen.transform;
        Text lectureName = Label("LectureUserName", lecture, "");
        api.className = Dropdown("className", lecture);
        Dropdown microphones = Dropdown("microphoneDropdown", lecture);
        // MicrophonePicker sits on the very dropdown it is given.
        microphones.gameObject.AddComponent<MicrophonePicker>().microphoneDropdown = microphones;
        // The fields hold GameObjects, hence .gameObject; the stop button starts hidden, so at
        // first only Start shows.
        api.StartButton = TextButton("StartButton", lecture, "Start forelæsning", speech.OnClickStartLecture).gameObject;
        api.stopButton = TextButton("stopButton", lecture, "Stop forelæsning", speech.OnClickStopLecture).gameObject;
        api.stopButton.SetActive(false);
        TextButton("BackToDashboard", lecture, "Tilbage", null);
        // BackToDashboard was made with no handler; this makes it show the dashboard and hide the
        // lecture screen.
        Show(lecture, "BackToDashboard", api.dashboardScreen, api.transscriptScreen);
        // Two name labels, the dashboard's and the lecture screen's, but only one role label.
        api.userName = new[] { dashboardName, lectureName };
        api.userRole = new[] { dashboardRole };

        api.logoutScreen = Node("logoutScreen", root, false);
        Label("LogoutQuestion", api.logoutScreen.transform, "Vil du logge ud?");
        TextButton("ConfirmLogout", api.logoutScreen.transform, "Log ud", api.LogoutClick);
        TextButton("CancelLogout", api.logoutScreen.transform, "Annuller", () => api.logoutScreen.SetActive(false));
        // Done here because logoutScreen did not exist when LogoutButton was made; Find looks only
        // at the dashboard's direct children.
        dashboard.Find("LogoutButton").GetComponent<Button>().onClick.AddListener(() => api.logoutScreen.SetActive(true));

        update.updateVersionScreen = Node("updateVersionScreen", root, false);
        Label("UpdateMessage", update.updateVersionScreen.transform, "En ny version er klar");
        TextButton("UpdateButton", update.updateVersionScreen.transform, "Opdater", update.onClickUpdate);

        // Messages stays active under the canvas; the ErrorMessage prefab has only a Text.
        api.parent = Node("Messages", root).transform;
        api.errorObj = Player.Prefab("ErrorMessage");
        api.errorObj.AddComponent<Text>();

        // Activated in this order, the event system, then the managers, then the canvas, so
        // Connection and GetLectures wake before any component on the canvas, each with all its
        // fields already set.
        events.SetActive(true);
        managers.SetActive(true);
        canvas.SetActive(true);
    }

    /// <summary>
    /// Builds the student scene: no Managers object and no APIHandler here, only the dashboard, its
    /// five day parents and the transcript screen.
    /// </summary>
    static void BuildMain()
    {
        GameObject events = Node("EventSystem", null, false);
        events.AddComponent<EventSystem>();
        GameObject canvas = Node("Canvas", null, false);
        StudentDashboard dashboard = canvas.AddComponent<StudentDashboard>();
        Transform root = canvas.transform;
        Label("StudentTitle", root, "Ugens forelæsninger");
        dashboard.mondayParent = Node("Monday", root).transform;
        dashboard.tuesdayParent = Node("Tuesday", root).transform;
        dashboard.wednesdayParent = Node("Wednesday", root).transform;
        dashboard.thursdayParent = Node("Thursday", root).transform;
        dashboard.fridayParent = Node("Friday", root).transform;
        dashboard.statusSprites = new[] { Blank("Ongoing"), Blank("Completed") };
        // The same LectureItem shape as the teacher's, but with PerviousLecture as its script and
        // no colors set.
        dashboard.lectureItemPrefab = LectureItemPrefab<PerviousLecture>();
        TextButton("StudentLogoutButton", root, "Log ud", dashboard.LogOutClick);

        dashboard.prmotScreen = Node("TranscriptScreen", root, false);
        // GenerateText adds each line under TranscriptContent, and TestElevenLabsUI gets that same
        // transform as its content.
        GenerateText transcript = dashboard.prmotScreen.AddComponent<GenerateText>();
        transcript.parent = Node("TranscriptContent", dashboard.prmotScreen.transform).transform;
        dashboard.prmotScreen.AddComponent<TestElevenLabsUI>().content = (RectTransform)transcript.parent;
        // Each line copy has a TextMeshProUGUI, which GenerateText reaches through
        // GetComponent<TMP_Text> since TextMeshProUGUI derives from TMP_Text, plus a
        // ClickableText.
        transcript.textPrefab = Player.Prefab("TranscriptLine");
        transcript.textPrefab.AddComponent<TextMeshProUGUI>();
        transcript.textPrefab.AddComponent<ClickableText>();
        TextButton("CloseTranscript", dashboard.prmotScreen.transform, "Luk", () => dashboard.prmotScreen.SetActive(false));

        events.SetActive(true);
        canvas.SetActive(true);
    }

    /// <summary>
    /// A lecture item: 0 time, 1 class, 2 subject, 3 status icon, an Image and a Button on the root.
    /// </summary>
    static GameObject LectureItemPrefab<T>() where T : Component
    {
        // Time, Class and Subject are made in that order and Icon last, which gives the child
        // indices 0 to 3 that the summary lists; T is added only after the children exist.
        GameObject item = Player.Prefab("LectureItem");
        item.AddComponent<Image>();
        item.AddComponent<Button>();
        Tmp("Time", item.transform, "");
        Tmp("Class", item.transform, "");
        Tmp("Subject", item.transform, "");
        Node("Icon", item.transform).AddComponent<Image>();
        item.AddComponent<T>();
        return item;
    }

    static GameObject ClassButtonPrefab()
    {
        // The button's only Text is its Label child, so a GetComponentInChildren<Text> on a copy
        // finds it; TickImage is the second child.
        GameObject button = Player.Prefab("ClassButton");
        button.AddComponent<Image>();
        button.AddComponent<Button>();
        Label("Label", button.transform, "");
        Node("TickImage", button.transform).AddComponent<Image>();
        return button;
    }

    static GameObject Node(string name, Transform parent, bool active = true)
    {
        GameObject node = new GameObject(name);
        // A null parent leaves the node at the scene root, as the root objects of both scenes are.
        if (parent != null)
        {
            // false keeps the node's local position, rotation and scale as they are, instead of
            // keeping its world values.
            node.transform.SetParent(parent, false);
        }
        // A new GameObject starts active, so only false changes anything; a node set active under
        // an inactive parent still stays hidden until that parent is activated.
        node.SetActive(active);
        return node;
    }

    static Sprite Blank(string name)
    {
        // A sprite with nothing set but its name.
        return new Sprite { name = name };
    }

    static Text Label(string name, Transform parent, string text)
    {
        Text label = Node(name, parent).AddComponent<Text>();
        label.text = text;
        return label;
    }

    static TextMeshProUGUI Tmp(string name, Transform parent, string text)
    {
        TextMeshProUGUI label = Node(name, parent).AddComponent<TextMeshProUGUI>();
        label.text = text;
        return label;
    }

    static InputField Field(string name, Transform parent, bool password = false)
    {
        InputField field = Node(name, parent).AddComponent<InputField>();
        // Password content type masks what is typed; every other field is Standard.
        field.contentType = password ? InputField.ContentType.Password : InputField.ContentType.Standard;
        return field;
    }

    static Button TextButton(string name, Transform parent, string text, UnityAction onClick)
    {
        GameObject node = Node(name, parent);
        node.AddComponent<Image>();
        Button button = node.AddComponent<Button>();
        // The label child is named after the button with Label appended, e.g. loginButton gets
        // loginButtonLabel.
        Label(name + "Label", node.transform, text);
        // A null handler adds nothing, for the links that Show or a later Find wire up.
        if (onClick != null)
        {
            button.onClick.AddListener(onClick);
        }
        return button;
    }

    static Button ImageButton(string name, Transform parent, out Image image, UnityAction onClick)
    {
        GameObject node = Node(name, parent);
        image = node.AddComponent<Image>();
        Button button = node.AddComponent<Button>();
        // No null check, unlike TextButton; every call here passes a handler.
        button.onClick.AddListener(onClick);
        return button;
    }

    static Dropdown Dropdown(string name, Transform parent)
    {
        Dropdown dropdown = Node(name, parent).AddComponent<Dropdown>();
        // The caption is a child named like the dropdown plus Label, e.g. classNameLabel;
        // TmpDropdown does the same with a TextMeshProUGUI.
        dropdown.captionText = Label(name + "Label", dropdown.transform, "");
        return dropdown;
    }

    static TMP_Dropdown TmpDropdown(string name, Transform parent)
    {
        TMP_Dropdown dropdown = Node(name, parent).AddComponent<TMP_Dropdown>();
        dropdown.captionText = Tmp(name + "Label", dropdown.transform, "");
        return dropdown;
    }

    /// <summary>
    /// The link named linkName, under parent, opens one screen and closes another.
    /// </summary>
    static void Show(Transform parent, string linkName, GameObject open, GameObject close)
    {
        // A name not among parent's direct children makes Find return null and the GetComponent
        // call throw a NullReferenceException while the scene is built. The listener opens the new
        // screen before closing the old one.
        parent.Find(linkName).GetComponent<Button>().onClick.AddListener(() => { open.SetActive(true); close.SetActive(false); });
    }
}
