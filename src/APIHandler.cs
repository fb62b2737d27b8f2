/*
 * Runs the app's account and teacher-lecture flows by sending JSON requests with UnityWebRequest
 * coroutines to one base URL and switching UI panels on the result. Awake publishes the singleton.
 * Start restores the remember-me flag from PlayerPrefs, may auto-login with saved credentials,
 * fills the school dropdowns and starts a once-per-second clock. A successful login stores
 * loginResponse, whose token and user id every later authenticated request reads, so those
 * requests need a completed login first. Class selections live in HashSets shared by the
 * class-button callbacks and the request builders, and user-facing errors go through LogMessage,
 * which shows one timed popup at a time.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using System;
using UnityEngine.UI;
using System.Text.RegularExpressions;
using UnityEngine.SceneManagement;
using TMPro;
using System.Linq;

public partial class APIHandler : MonoBehaviour
{
    /// <summary>
    /// Read once when the class is first used; every endpoint in this class is built by appending a
    /// path from Service, or a literal such as "logout", to this value.
    /// </summary>
    static readonly string Url = Service.baseUri;

    [Header("LoginUIFields")]
    public InputField loginEmailField;
    public InputField passwordField;

    /// <summary>
    /// Mirrors the PlayerPrefs key "RememberMeFlag". Start, ToggleRememberMe and Logout keep the
    /// two in step, and the login coroutines read it to decide whether to store or delete the saved
    /// credentials.
    /// </summary>
    bool rememberMe = false;
    /// <summary>
    /// Drives only the two registration checkbox sprites through ClickRegisterRe; one flag is
    /// shared by the student and teacher forms.
    /// </summary>
    bool rememberMeReg = false;
    /// <summary>
    /// Index 0 is shown while the matching flag is on and index 1 while it is off, so the array
    /// needs at least two entries.
    /// </summary>
    public Sprite[] remembermeSprite;
    /// <summary>
    /// Index 0 is shown while the password text is visible and index 1 while it is masked.
    /// </summary>
    public Sprite[] passwordShowImage;
    public Image rememberme;
    public Image remembermeReg;
    public Image teacherremembermeReg;

    public GameObject errorObj;

    public Transform parent;

    [Header("RegistrationUIFields")]
    public InputField userNameField;
    public InputField emailField;
    public InputField passwordRegistField;
    public InputField confirmpasswordField;
    public InputField enrollmentField;

    [Header("Screenrefrence")]
    public GameObject loginScreen;
    public GameObject homeScreen, studentScreen, registerScreen, forgotScreen;

    [Header("ForgetUIField")]
    public InputField foregtEmailField;

    [Header("LoginDetails")]
    public LoginResponse loginResponse;
    string format = "yyyy-MM-dd HH:mm:ss";

    /// <summary>
    /// Assigned in Awake, so when more than one APIHandler exists the last one to wake is the one
    /// every static caller reaches.
    /// </summary>
    public static APIHandler instance;

    public Text[] userName;
    public Text[] userRole;
    public Text dateTimeText;
    public Dropdown className;
    public string currentTime;

    public TextMeshProUGUI teacherName;
    public string selectedMicrophone;
    public GameObject transscriptScreen;
    public GameObject dashboardScreen;
    public GameObject logoutScreen;
    public SchoolsResponse schoolsResponse;
    public TMP_Dropdown schoolName;
    public TMP_Dropdown schoolCode;

    [Header("TeacherRegistrationUIFields")]
    public InputField teacherUserNameField;
    public InputField teacherEmailField;
    public InputField teacherpasswordRegistField;
    public InputField teacherconfirmpasswordField;
    public Dropdown teacherschoolName;
    public TMP_Dropdown teacherschoolCode;
    /// <summary>
    /// Ids are kept as strings. selectedClasses feeds the teacher-registration CSV, while
    /// selectedTeacherClasses is filled by the class buttons built in DisplayClasses and parsed
    /// back to ints for the class update. Being sets, a class id can never be counted twice.
    /// </summary>
    public HashSet<string> selectedClasses = new HashSet<string>();
    public HashSet<string> selectedTeacherClasses = new HashSet<string>();
    public HashSet<string> selectedGroups = new HashSet<string>();
    public HashSet<string> selectedSubjects = new HashSet<string>();
    public GameObject stopButton;
    public GameObject StartButton;
    public GameObject forceFullyScreen;

    /// <summary>
    /// Tracks whether SubjectPannel is shown; onClickToggle, ClosePanel and a successful class
    /// update all write it together with the panel's active state.
    /// </summary>
    bool isActive = false;
    public GameObject classesPrefab;
    public GameObject SubjectPannel;
    public Transform parents;
    /// <summary>
    /// Reset to false at the start of every login attempt and set to true only when LoginResult
    /// handles a teacher account.
    /// </summary>
    public bool isLogin;
    bool isPassword = false;
    bool isPasswordRegister = false;
    /// <summary>
    /// Holds the popup currently on screen. Once Unity destroys it, the reference compares equal to
    /// null, which lets LogMessage create the next popup.
    /// </summary>
    private GameObject errorText;
    [Header("Role")]
    public string role;
    public Button forgettPasswordButton;
    public GameObject errorMessage;
    /// <summary>
    /// Inserted into the URL path by EditLecture, so it must be set before UpdateLecture is called.
    /// </summary>
    public string lectureID;
    public string finalDescreption;
    /// <summary>
    /// Input field whose text EditLecture cleans and sends, and whose layout onValueChangeLayout
    /// rebuilds.
    /// </summary>
    public TMP_InputField it;

    /// <summary>
    /// Joins the ids with commas and no spaces, in the set's enumeration order; for example
    /// {"3","7"} gives "3,7". An empty set gives an empty string, which teacher registration treats
    /// as "no class selected".
    /// </summary>
    public string GetSelectedClassesCSV()
    {
        return string.Join(",", selectedClasses);
    }
    /// <summary>
    /// Each id is parsed with int.Parse, so {"4","12"} becomes [4, 12]. Ids added by DisplayClasses
    /// come from integer ids and always parse; any non-numeric entry would throw FormatException.
    /// </summary>
    public int[] GetSelectedClassesTeacherArray()
    {
        return selectedTeacherClasses
            .Select(id => int.Parse(id)) 
            .ToArray(); 
    }
    public string GetSelectedGroupsCSV()
    {
        return string.Join(",", selectedGroups);
    }

    public string GetSelectedSubjectsCSV()
    {
        return string.Join(",", selectedSubjects);
    }

    /// <summary>
    /// Unity calls Awake before Start on objects loaded with the scene, so other scripts can reach
    /// instance from their own Start onward.
    /// </summary>
    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Unauthenticated GET. Both the student and the teacher dropdowns receive the same name list
    /// and the same code list, so position i in a name dropdown and position i in a code dropdown
    /// always describe the same school; the change handlers below depend on that.
    /// </summary>
    IEnumerator GetSchool()
    {
        string url = Url + Service.schools;
        Debug.Log("get class url = " + url);
        using UnityWebRequest request = UnityWebRequest.Get(url);
        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            string jsonData = request.downloadHandler.text;
            schoolsResponse = JsonUtility.FromJson<SchoolsResponse>(jsonData);

            var namesList = new List<string>();
            var codesList = new List<string>();

            // The placeholder takes index 0, shifting every school down by one: the school at
            // data[k] sits at dropdown index k + 1. The registration checks reject a caption that
            // still shows the placeholder.
            namesList.Add("Vælg skolens navn");
            codesList.Add("Vælg skolekode");

            foreach (var school in schoolsResponse.data)
            {
                namesList.Add(school.school_name);
                codesList.Add(school.school_code);
            }

            // Setup dropdowns
            schoolName.ClearOptions();
            schoolName.AddOptions(namesList);
            teacherschoolName.ClearOptions();
            teacherschoolName.AddOptions(namesList);

            schoolCode.ClearOptions();
            schoolCode.AddOptions(codesList);
            teacherschoolCode.ClearOptions();
            teacherschoolCode.AddOptions(codesList);

            // Set the first option index (will show "Select School Name")
            schoolName.value = 0;    // index 0 points to "Select School Name"
            schoolCode.value = 0;    // index 0 points to "Select School Code"

            teacherschoolName.value = 0;    // index 0 points to "Select School Name"
            teacherschoolCode.value = 0;    // index 0 points to "Select School Code"

            // Listeners are cleared before being added, so each handler is attached only once even
            // if this coroutine runs again.
            schoolName.onValueChanged.RemoveAllListeners();
            schoolCode.onValueChanged.RemoveAllListeners();
            teacherschoolName.onValueChanged.RemoveAllListeners();
            teacherschoolCode.onValueChanged.RemoveAllListeners();
            schoolName.onValueChanged.AddListener(OnSchoolNameChanged);
            schoolCode.onValueChanged.AddListener(OnSchoolCodeChanged);

            teacherschoolName.onValueChanged.AddListener(OnSchoolNameChangedTeacher);
            teacherschoolCode.onValueChanged.AddListener(OnSchoolCodeChangedTeacher);
        }
        else
        {
            // On failure the dropdowns keep whatever options they already had, and no retry is
            // made.
            Debug.LogError("Error fetching data: " + request.error);
        }
    }
    void OnApplicationQuit()
    {
        // When remember-me is off, leaving the app starts a logout request. When it is on, the
        // session and saved credentials are left in place for the auto-login in Start.
        if (PlayerPrefs.GetInt("RememberMeFlag", 0) == 0)
         {
            LogoutClick();
        }
    }

    /// <summary>
    /// Each call flips the panel; two calls in a row leave it as it was.
    /// </summary>
    public void onClickToggle()
    {
        isActive = !isActive;
        Debug.Log("is active" + isActive);
        SubjectPannel.SetActive(isActive);

    }
    public void ClosePanel()
    {
        isActive = false;
        SubjectPannel.SetActive(false);

        Debug.Log("Closed panel by outside click");
    }
    /// <summary>
    /// Wraps GetClass so non-coroutine callers, such as UI events, can start it and be told when it
    /// finishes.
    /// </summary>
    public void GetAllClasses(System.Action value)
    {
        StartCoroutine(GetClass(value));
    }
    IEnumerator GetClass(System.Action onComplete)
    {
        // Needs a completed login, because it reads the user id for the query string and the token
        // for the bearer header.
        string url = $"{Url}{Service.updateClassess}?user_id={loginResponse.user.id}";
        Debug.Log("Requesting classes from: " + url);

        using UnityWebRequest request = UnityWebRequest.Get(url);
        request.SetRequestHeader("Content-Type", "application/json");
        request.SetRequestHeader("Authorization", "Bearer " + loginResponse.token);

        yield return request.SendWebRequest();
        if (request.result == UnityWebRequest.Result.Success)
        {
            string jsonData = request.downloadHandler.text;
            ClassesResponse response = JsonUtility.FromJson<ClassesResponse>(jsonData);
            // Only the school_classes list of the response is used; it replaces every row
            // currently under parents.
            DisplayClasses(response.school_classes);
        }
        else
        {
            Debug.LogError("Error fetching class data: " + request.error);
        }
        // Invoked on both success and failure, so a caller waiting on completion is always
        // released.
        onComplete?.Invoke();
    }

    /// <summary>
    /// Rebuilds the class list under parents. Destroy is deferred to the end of the frame, so old
    /// rows still exist until then, but the new rows are already parented. Each row's tick reflects
    /// selectedTeacherClasses, which is why selections survive a rebuild.
    /// </summary>
    void DisplayClasses(List<SchoolClass> classList)
    {
        foreach (Transform child in parents)
        {
            Destroy(child.gameObject);
        }
        foreach (SchoolClass schoolClass in classList)
        {
            GameObject newContent = Instantiate(classesPrefab, parents);
            var classNameText = newContent.GetComponentInChildren<Text>();
            classNameText.text = schoolClass.name;
            Button classButton = newContent.GetComponent<Button>();
            // Declared inside the loop so every button's lambda captures its own id; the string
            // form matches the entries kept in selectedTeacherClasses.
            string classId = schoolClass.id.ToString();
            Transform tick = newContent.transform.Find("TickImage");
            if (tick != null)
                tick.gameObject.SetActive(false); // Hide all by default

            // This second assignment decides the final state: the tick is shown only if the class
            // is already selected. A row without a "TickImage" child still toggles selection but
            // shows no mark.
            if (tick != null)
                tick.gameObject.SetActive(selectedTeacherClasses.Contains(classId));

            // Toggles membership. For example, clicking class 5 while it is not selected adds "5"
            // and shows the tick; clicking again removes "5" and hides it.
            classButton.onClick.AddListener(() =>
            {
                if (selectedTeacherClasses.Contains(classId))
                {
                    selectedTeacherClasses.Remove(classId);
                    if (tick != null)
                        tick.gameObject.SetActive(false);
                }
                else
                {
                    selectedTeacherClasses.Add(classId);
                    if (tick != null)
                        tick.gameObject.SetActive(true);
                }
            });
        }

    }
    /// <summary>
    /// Relies on the matching index order from GetSchool. SetValueWithoutNotify stops the two
    /// listeners from calling each other back and forth.
    /// </summary>
    void OnSchoolNameChanged(int index)
    {
        // Update code to match selected name without triggering callback again
        schoolCode.SetValueWithoutNotify(index);
    }

    void OnSchoolCodeChanged(int index)
    {
        // Update name to match selected code without triggering callback again
        schoolName.SetValueWithoutNotify(index);
    }

    /// <summary>
    /// Same sync for the teacher form, then forwards the index to TeacherRegistrationUI. Index 0,
    /// the placeholder, is forwarded as well.
    /// </summary>
    void OnSchoolNameChangedTeacher(int index)
    {
        // Update code to match selected name without triggering callback again
        teacherschoolCode.SetValueWithoutNotify(index);

        TeacherRegistrationUI.instance.OnSchoolSelected(index);
    }

    void OnSchoolCodeChangedTeacher(int index)
    {
        // Update name to match selected code without triggering callback again
        teacherschoolName.SetValueWithoutNotify(index);

        TeacherRegistrationUI.instance.OnSchoolSelected(index);
    }
    /// <summary>
    /// Assumes the dropdown's order matches Microphone.devices; an index at or beyond the device
    /// count throws IndexOutOfRangeException.
    /// </summary>
    public void OnMicrophoneSelected(int index)
    {
        string selectedMic = Microphone.devices[index ];
        instance.selectedMicrophone = selectedMic;
        Debug.Log($"Selected Microphone: '{selectedMic}'");
    }
    /// <summary>
    /// The flag is read before the sprite is set and before CheckRememberedUser, which may start an
    /// auto-login while GetSchool is still loading.
    /// </summary>
    void Start()
    {

        if (PlayerPrefs.GetInt("RememberMeFlag", 0) == 1)
        {
            rememberMe = true;
        }
        
        rememberme.sprite = rememberMe ? remembermeSprite[0] : remembermeSprite[1];
        CheckRememberedUser();
        StartCoroutine(GetSchool());
        // Starts after one second and repeats every second. The method is found by its string
        // name, so renaming SetDateTime would stop the clock without a compile error.
        InvokeRepeating("SetDateTime", 1f, 1f);
        Debug.Log("current version" + Application.version);
    }
    
    public void LogoutClick()
    {
        StartCoroutine(Logout());
    }

    /// <summary>
    /// Uses local time in the 24-hour "yyyy-MM-dd HH:mm:ss" pattern from format, with every field
    /// zero-padded.
    /// </summary>
    void SetDateTime()
    {
        currentTime = System.DateTime.Now.ToString(format);
        dateTimeText.text = currentTime;

    }
    /// <summary>
    /// Receives the raw login body and spreads the user data across the UI, Connection and
    /// GetLectures. Teachers stay in this scene on homeScreen; every other role starts the socket
    /// and loads the "main" scene. LoadScene takes effect after this frame, so the panel changes at
    /// the end still run.
    /// </summary>
    void LoginResult(string jsonString)
    {
        loginResponse = JsonUtility.FromJson<LoginResponse>(jsonString);
        Connection.isLogout = false;

        foreach (Text text in userName)
        {
            text.text = loginResponse.user.name;
        }
        teacherName.text = loginResponse.user.name;
        foreach (Text text in userRole)
        {
            text.text = loginResponse.user.role;
        }

        Connection.instance.studentName = loginResponse.user.name;

        // The role is lower-cased before it is stored and compared, so "Teacher" and "TEACHER"
        // both take the teacher branch.
        GetLectures.instance.role = loginResponse.user.role.ToLower();
        GetLectures.instance.userId = loginResponse.user.id.ToString();
        Connection.instance.UserId = loginResponse.user.id;
        Connection.instance.authToken = instance.loginResponse.token;
        GetLectures.instance.GetUserData();
        if (loginResponse.user.role.ToLower() == "teacher")
        {

            isLogin = true;
            homeScreen.SetActive(true);
            homeScreen.GetComponent<AzureSpeechToText>().SetData();
        }
        else
        {
            Connection.instance.StartSocket();

            SceneManager.LoadScene("main");

        }

        loginScreen.SetActive(false);
        forceFullyScreen.SetActive(false);
    }

    /// <summary>
    /// Flips between visible and masked text. ForceLabelUpdate redraws the text already typed, so
    /// the change shows at once instead of on the next edit.
    /// </summary>
    public void ShowLoginPassword(Image image)
    {
        isPassword = !isPassword;

        image.sprite = isPassword ? passwordShowImage[0] : passwordShowImage[1];

        if (isPassword)
        {
            passwordField.contentType = InputField.ContentType.Standard;
        }
        else
        {
            passwordField.contentType = InputField.ContentType.Password;
        }

        passwordField.ForceLabelUpdate(); // Force update
    }
    /// <summary>
    /// One flag controls both the student and the teacher password fields; the confirm fields keep
    /// their own content type.
    /// </summary>
    public void ShowRegisterPassword(Image image)
    {
        isPasswordRegister = !isPasswordRegister;

        image.sprite = isPasswordRegister ? passwordShowImage[0] : passwordShowImage[1];

        if (isPasswordRegister)
        {
            passwordRegistField.contentType = InputField.ContentType.Standard;
            teacherpasswordRegistField.contentType = InputField.ContentType.Standard;
        }
        else
        {
            passwordRegistField.contentType = InputField.ContentType.Password;
            teacherpasswordRegistField.contentType = InputField.ContentType.Password;
        }

        passwordRegistField.ForceLabelUpdate(); // Force update
        teacherpasswordRegistField.ForceLabelUpdate(); // Force update
    }

    /// <summary>
    /// One flag drives both the student and the teacher checkbox sprites, so they always show the
    /// same state.
    /// </summary>
    public void ClickRegisterRe()
    {
        rememberMeReg = !rememberMeReg;
        remembermeReg.sprite = rememberMeReg ? remembermeSprite[0] : remembermeSprite[1];
        teacherremembermeReg.sprite = rememberMeReg ? remembermeSprite[0] : remembermeSprite[1];
    }
    /// <summary>
    /// Creates a popup under parent only when none is alive, and destroys it after 3.5 seconds. A
    /// message sent while a popup is still showing is not displayed but is still returned, so
    /// callers can pass the text on.
    /// </summary>
    public string LogMessage(string logText)
    {
        if (errorText == null)
        {
            errorText = Instantiate(errorObj);
            errorText.transform.SetParent(parent, false);
            errorText.GetComponent<Text>().text = logText;
            Destroy(errorText, 3.5f);
        }
        return logText;
    }

    /// <summary>
    /// Auto-login runs only when the flag is 1 and both the saved email and the saved password are
    /// non-empty; it fills the fields first because Login reads them.
    /// </summary>
    public void CheckRememberedUser()
    {
        if (PlayerPrefs.GetInt("RememberMeFlag", 0) == 1)
        {
            string savedEmail = PlayerPrefs.GetString("RememberedEmail", null);
            string savedPassword = PlayerPrefs.GetString("RememberedPassword", null);

            if (!string.IsNullOrEmpty(savedEmail) && !string.IsNullOrEmpty(savedPassword))
            {
                loginEmailField.text = savedEmail;
                passwordField.text = savedPassword;
                Login();
            }
        }
    }
    /// <summary>
    /// Reads both fields at call time; results go to LoginResult only on success.
    /// </summary>
    public void Login()
    {
        StartCoroutine(SendAPILoginRequest(loginEmailField.text, passwordField.text, LoginResult));
    }

    /// <summary>
    /// Repeats the login with LoginUserForceFully and a true flag. It is reached after the server
    /// answers 409, either automatically or from forceFullyScreen.
    /// </summary>
    public void OnCLickForceFully()
    {
        StartCoroutine(SendAPILoginRequestForceFully(loginEmailField.text, passwordField.text, LoginResult));
    }
    /// <summary>
    /// Same validation and credential handling as SendAPILoginRequest, but every failure shows the
    /// generic wrong-credentials message, and a 409 here does not lead back into another retry.
    /// </summary>
    IEnumerator SendAPILoginRequestForceFully(string email, string password, Action<string> completeAction)
    {
        isLogin = false;
        if (!IsValidEmail(email))
        {
            // Only the first failing check shows a message, and no request is sent in that case.
            LogMessage("Indtast venligst en gyldig e-mail!");
        }
        else if (string.IsNullOrEmpty(password))
        {
            LogMessage("Indtast venligst din adgangskode");
        }
        else
        {
            // Save login credentials if Remember Me is checked
            if (rememberMe)
            {
                PlayerPrefs.SetString("RememberedEmail", email);
                PlayerPrefs.SetString("RememberedPassword", password);
                PlayerPrefs.SetInt("RememberMeFlag", 1);
            }
            else
            {
                // Deleting the flag makes GetInt return its default of 0, so the next Start will
                // not auto-login and quitting will trigger a logout.
                PlayerPrefs.DeleteKey("RememberedEmail");
                PlayerPrefs.DeleteKey("RememberedPassword");
                PlayerPrefs.DeleteKey("RememberMeFlag");
            }

            string url = Url + Service.login;
            Debug.Log("url is" + url);
            LoginUserForceFully user = new LoginUserForceFully(email, password, true);
            string postData = user.ToJson();
            using (UnityWebRequest request = new UnityWebRequest(url, "POST"))
            {
                // A UnityWebRequest built from a URL and method has no handlers, so the body and
                // the DownloadHandlerBuffer are attached by hand; without the buffer,
                // downloadHandler.text would not be available for LoginResult.
                byte[] bodyRaw = new UTF8Encoding().GetBytes(postData);
                request.uploadHandler = new UploadHandlerRaw(bodyRaw);
                request.downloadHandler = new DownloadHandlerBuffer();
                request.SetRequestHeader("Content-Type", "application/json");

                yield return request.SendWebRequest();

                if (request.result == UnityWebRequest.Result.Success)
                {

                    Debug.Log("Login successful!");
                    completeAction?.Invoke(request.downloadHandler.text);
                }
                else
                {
                    LogMessage("Forkerte loginoplysninger");

                }
            }
        }

    }
    /// <summary>
    /// Validates the email and then the password, saves or deletes the remembered credentials, then
    /// POSTs the login. A success hands the body to completeAction, and a 409 response opens the
    /// force-login path.
    /// </summary>
    IEnumerator SendAPILoginRequest(string email, string password, Action<string> completeAction)
    {
        isLogin = false;
        if (!IsValidEmail(email))
        {
            LogMessage("Indtast venligst en gyldig e-mail!");
        }
        else if (string.IsNullOrEmpty(password))
        {
            LogMessage("Indtast venligst din adgangskode");
        }
        else
        {
            // Save login credentials if Remember Me is checked
            if (rememberMe)
            {
                PlayerPrefs.SetString("RememberedEmail", email);
                PlayerPrefs.SetString("RememberedPassword", password);
                PlayerPrefs.SetInt("RememberMeFlag", 1);
            }
            else
            {
                PlayerPrefs.DeleteKey("RememberedEmail");
                PlayerPrefs.DeleteKey("RememberedPassword");
                PlayerPrefs.DeleteKey("RememberMeFlag");
            }
            string url = Url + Service.login;
            Debug.Log("url is" + url);
            LoginUser user = new LoginUser(email, password);
            string postData = user.ToJson();
            using (UnityWebRequest request = new UnityWebRequest(url, "POST"))
            {
                byte[] bodyRaw = new UTF8Encoding().GetBytes(postData);
                request.uploadHandler = new UploadHandlerRaw(bodyRaw);
                request.downloadHandler = new DownloadHandlerBuffer();
                request.SetRequestHeader("Content-Type", "application/json");

                yield return request.SendWebRequest();

                if (request.result == UnityWebRequest.Result.Success)
                {

                    Debug.Log("Login successful!");
                    completeAction?.Invoke(request.downloadHandler.text);
                }
                else
                {
                    // UnityWebRequest reports HTTP error statuses as a failed result, so the
                    // status code is read here to tell a 409 conflict apart from other failures.
                    long code = request.responseCode;
                    Debug.Log("code is" + code);
                    if (code == 409)
                    {
                        // The flag was just written or deleted above from rememberMe, so this
                        // check equals rememberMe: remembered users retry at once, and the others
                        // see forceFullyScreen.
                        if (PlayerPrefs.GetInt("RememberMeFlag", 0) == 1)
                        {
                            OnCLickForceFully();
                        }
                        else
                        {
                            forceFullyScreen.SetActive(true);
                        }
                    }
                    else
                    {
                        LogMessage("Forkerte loginoplysninger");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sends a POST with no body, adding the bearer header only when a token exists, so it can run
    /// before any login. Success wipes every PlayerPrefs key, not just the login ones, clears
    /// loginResponse and returns to the login screen. Failure leaves all state as it was.
    /// </summary>
    public IEnumerator Logout()
    {
        using (UnityWebRequest request = new UnityWebRequest($"{Url}logout", "POST"))
        {
            Debug.Log("logout call");
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Content-Type", "application/json");

            // Add auth token if needed
            if (!string.IsNullOrEmpty(loginResponse?.token))
            {
                request.SetRequestHeader("Authorization", "Bearer " + loginResponse.token);
            }

            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                Debug.Log(" Successfully logged out: " + request.downloadHandler.text);
                Connection.isLogout = true;
                PlayerPrefs.DeleteAll();

                // After DeleteAll the key is gone and GetInt returns 0, so this always resets
                // rememberMe to false and shows the unchecked sprite.
                rememberMe = PlayerPrefs.GetInt("RememberMeFlag", 0) == 1;
                rememberme.sprite = rememberMe ? remembermeSprite[0] : remembermeSprite[1];

                // Clear local login state
                loginResponse = null;
                // Writes the emptied preferences to storage right away instead of waiting for
                // Unity's own save.
                PlayerPrefs.Save();

                // Redirect to login screen
                loginScreen.SetActive(true);
                dashboardScreen.SetActive(false);
                transscriptScreen.SetActive(false);
                logoutScreen.SetActive(false);
                forceFullyScreen.SetActive(false);
            }
            else
            {
                Debug.LogWarning(" Logout request failed: " + request.error + " - " + request.downloadHandler.text);
            }
        }
    }

    /// <summary>
    /// Stores the role that both registration payloads send; if it is never called, the serialized
    /// inspector value is used.
    /// </summary>
    public void GetRole(string roleType)
    {
        role = roleType;
    }

    public void CallRegister()
    {
        StartCoroutine(SendAPIRegistrationRequest());
    }

    public void CallRegisterTeacher()
    {
        StartCoroutine(SendAPIRegistrationRequestTeacher());
    }
    /// <summary>
    /// Checks run in order and only the first failure is shown, with no request sent. The password
    /// needs at least 6 characters of any kind. The school code is the dropdown's caption, the text
    /// of the selected option, so selecting index 3 sends the code of data[2].
    /// </summary>
    IEnumerator SendAPIRegistrationRequest()
    {
        if (string.IsNullOrEmpty(userNameField.text))
        {
            LogMessage("Indtast venligst dit navn");
        }
        else if (!IsValidEmail(emailField.text))
        {
            LogMessage("Indtast venligst en gyldig e-mail!");
        }
        else if (string.IsNullOrEmpty(passwordRegistField.text) || passwordRegistField.text.Length < 6)
        {
            LogMessage("Der skal være mindst 6 cifre i dit kodeord");

        }
        else if (confirmpasswordField.text != passwordRegistField.text)
        {
            LogMessage("Bekræftelsesadgangskoden matcher ikke!");
        }

        else if (string.IsNullOrEmpty(enrollmentField.text))
        {
            LogMessage("please enter your enroll ment No!");
        }
        else if (string.IsNullOrEmpty(schoolCode.captionText.text) || schoolCode.captionText.text.Contains("Select School Code") || schoolCode.captionText.text.Contains("Vælg skolekode"))
        {
            LogMessage("please select your school code!");
        }
        else
        {
            User user = new User(userNameField.text, emailField.text, passwordRegistField.text, role, enrollmentField.text, schoolCode.captionText.text);
            string postData = user.ToJson();
            string url = Url + Service.register;
            Debug.Log("url is" + url);
            using (UnityWebRequest request = new UnityWebRequest(url, "POST"))
            {
                byte[] bodyRaw = new UTF8Encoding().GetBytes(postData);
                request.uploadHandler = new UploadHandlerRaw(bodyRaw);
                request.downloadHandler = new DownloadHandlerBuffer();
                request.SetRequestHeader("Content-Type", "application/json");

                yield return request.SendWebRequest();

                // On success the form switches back to login; the typed fields are left as they
                // were.
                if (request.result == UnityWebRequest.Result.Success)
                {
                    loginScreen.SetActive(true);
                    registerScreen.SetActive(false);
                }
                else
                {
                    Debug.Log("Error: " + request.error);
                    Debug.Log("Response Code: " + request.responseCode);
                    Debug.Log("Response Body: " + request.downloadHandler.text);
                    // Shows UnityWebRequest's error text, not the server body; the body only goes
                    // to the debug log.
                    LogMessage(request.error);
                }
            }
        }
    }

    /// <summary>
    /// Same ordered checks as student registration, plus a required class selection. The class CSV
    /// comes from selectedClasses, not from the selectedTeacherClasses set that DisplayClasses
    /// fills.
    /// </summary>
    IEnumerator SendAPIRegistrationRequestTeacher()
    {
        string selectedClassesCSV = GetSelectedClassesCSV();
        string selectedGroupsCSV = GetSelectedGroupsCSV();
        string selectedSubjectsCSV = GetSelectedSubjectsCSV();

        if (string.IsNullOrEmpty(teacherUserNameField.text))
        {
            LogMessage("Indtast venligst dit navn");
        }
        else if (!IsValidEmail(teacherEmailField.text))
        {
            LogMessage("Indtast venligst en gyldig e-mail!");
        }
        else if (string.IsNullOrEmpty(teacherpasswordRegistField.text) || teacherpasswordRegistField.text.Length < 6)
        {
            LogMessage("Der skal være mindst 6 cifre i dit kodeord");

        }
        else if (teacherconfirmpasswordField.text != teacherpasswordRegistField.text)
        {
            LogMessage("Bekræftelsesadgangskoden matcher ikke!");
        }
        else if (string.IsNullOrEmpty(teacherschoolCode.captionText.text) || teacherschoolCode.captionText.text.Contains("Select School Code") || teacherschoolCode.captionText.text.Contains("Vælg skolekode"))
        {
            LogMessage("please select  your school code");
        }
        else if (string.IsNullOrEmpty(selectedClassesCSV))
        {
            LogMessage("please select atleast one class");
        }
        else
        {

            // The classes travel as one comma-joined string, for example "3,7", rather than as a
            // list.
            TeacherUser user = new TeacherUser(teacherUserNameField.text, teacherEmailField.text, teacherpasswordRegistField.text, role, teacherschoolCode.captionText.text, selectedClassesCSV);
            string postData = user.ToJson();
            string url = Url + Service.register;
            Debug.Log("url is" + url);
            using (UnityWebRequest request = new UnityWebRequest(url, "POST"))
            {
                byte[] bodyRaw = new UTF8Encoding().GetBytes(postData);
                request.uploadHandler = new UploadHandlerRaw(bodyRaw);
                request.downloadHandler = new DownloadHandlerBuffer();
                request.SetRequestHeader("Content-Type", "application/json");

                yield return request.SendWebRequest();

                if (request.result == UnityWebRequest.Result.Success)
                {
                    Debug.Log("Response: " + request.downloadHandler.text);
                    loginScreen.SetActive(true);
                    registerScreen.SetActive(false);
                }
                else
                {
                    Debug.Log("Error: " + request.error);
                    Debug.Log("Response Code: " + request.responseCode);
                    Debug.Log("Response Body: " + request.downloadHandler.text);
                    LogMessage(request.error);
                }
            }
        }
    }
    public void CallForgetPassword()
    {
        // Started by string name, so the coroutine method must keep exactly this name.
        StartCoroutine("SendAPIForegtPasswordRequest");
    }
    /// <summary>
    /// The button is disabled and errorMessage is shown while the request is in flight. Both are
    /// restored on success and on failure, so the form cannot stay locked after a response.
    /// </summary>
    IEnumerator SendAPIForegtPasswordRequest()
    {

        if (!IsValidEmail(foregtEmailField.text))
        {
            LogMessage("Indtast venligst en gyldig e-mail!");
        }

        else
        {
            forgettPasswordButton.interactable = false;
            errorMessage.SetActive(true);
            ForgotPassword user = new ForgotPassword(foregtEmailField.text);
            string postData = user.ToJson();
            string url = Url + Service.forgotPassword;
            Debug.Log("url is" + url + postData);
            using (UnityWebRequest request = new UnityWebRequest(url, "POST"))
            {
                byte[] bodyRaw = new UTF8Encoding().GetBytes(postData);
                request.uploadHandler = new UploadHandlerRaw(bodyRaw);
                request.downloadHandler = new DownloadHandlerBuffer();
                request.SetRequestHeader("Content-Type", "application/json");

                yield return request.SendWebRequest();

                if (request.result == UnityWebRequest.Result.Success)
                {
                    Debug.Log("Response: " + request.downloadHandler.text);
                    // The popup is parented to parent, so it stays visible while the forgot screen
                    // is hidden.
                    LogMessage("Der er sendt en e-mail til nulstilling af adgangskode");
                    loginScreen.SetActive(true);
                    forgotScreen.SetActive(false);
                    forgettPasswordButton.interactable = true;
                    errorMessage.SetActive(false);
                }
                else
                {
                    Debug.Log("Error: " + request.error);
                    forgettPasswordButton.interactable = true;
                    errorMessage.SetActive(false);
                    LogMessage(request.error);
                }
            }
        }
    }

    /// <summary>
    /// Starts EditLecture by string name; lectureID and the text in it must be set beforehand.
    /// </summary>
    public void UpdateLecture()
    {
        StartCoroutine("EditLecture");
    }
    
    /// <summary>
    /// Starts SubmitEditClasses by string name.
    /// </summary>
    public void CallingUpdate()
    {
        StartCoroutine("SubmitEditClasses");
    }
    /// <summary>
    /// Sends the teacher's chosen class ids as a PUT and treats the response as a fresh
    /// LoginResponse. It stops early with a message when nothing is selected.
    /// </summary>
    IEnumerator SubmitEditClasses()
    {
        string url = Url + Service.updateClassess;
        Debug.Log("Updating classes at: " + url);

        // Convert the HashSet<string> to int[] (assuming your classIDs are convertible to int)
        int[] classIDsArray = GetSelectedClassesTeacherArray();
        if (classIDsArray.Length == 0)
        {
            LogMessage("please select atleast one class");
            yield break;
        }

        // Captured before the request because loginResponse is replaced by the response. The old
        // token is then written back so later requests keep authenticating even if the response
        // has no token.
        string pastToken = loginResponse.token;
        UpdateClass updateClass = new UpdateClass(loginResponse.user.id, classIDsArray);
        string json = updateClass.ToJson();
        byte[] bodyRaw = new UTF8Encoding().GetBytes(json);
        Debug.Log("json is " + json);

        using (UnityWebRequest request = new UnityWebRequest(url, "PUT"))
        {
            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Content-Type", "application/json");
            request.SetRequestHeader("Authorization", "Bearer " + loginResponse.token);

            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                Debug.Log("update class successfully!: " + request.downloadHandler.text);
                loginResponse = JsonUtility.FromJson<LoginResponse>(request.downloadHandler.text);
                if (!string.IsNullOrEmpty(pastToken))
                {
                    loginResponse.token = pastToken;
                }

                // The dropdown is rebuilt in the same order as school_data.classes. StartLecture
                // and SendMessageToServer index that list with className.value, so the two must
                // stay aligned. An empty or missing list leaves the old options in place.
                if (loginResponse.user.school_data.classes != null && loginResponse.user.school_data.classes.Count > 0)
                {
                    className.ClearOptions();
                    List<string> optionList = new List<string>();
                    foreach (var classinfo in loginResponse.user.school_data.classes)
                    {
                        optionList.Add(classinfo.name);
                    }
                    className.AddOptions(optionList);
                }
                // The subject panel closes only after a successful update, so the selection can be
                // changed and submitted again after a failure.
                isActive = false;
                SubjectPannel.SetActive(isActive);
            }
            else
            {
                Debug.LogError(" Error updating class: " + request.error);
                LogMessage(request.error);
            }
        }
    }

    /// <summary>
    /// PUTs the edited lecture text for lectureID. Color tags and line breaks are stripped before
    /// sending; for example "&lt;color=#F00&gt;Hi&lt;/color&gt;\nthere" becomes "Hithere", because
    /// breaks are removed without inserting a space.
    /// </summary>
    IEnumerator EditLecture()
    {
        string url = $"{Url}lectures/" + lectureID + Service.updateLecture;
        Debug.Log("Updating lecture at: " + url);

        // The lazy .*? ends each opening tag at its first '>', so text between tags survives.
        string cleanText = Regex.Replace(it.text, @"<color=.*?>|</color>|\r|\n", "");

        UpdateJson updateUserDescription = new UpdateJson(loginResponse.user.id, cleanText);
        string json = updateUserDescription.ToJson();
        byte[] bodyRaw = new UTF8Encoding().GetBytes(json);
        Debug.Log("json is " + json);

        using (UnityWebRequest request = new UnityWebRequest(url, "PUT"))
        {
            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Content-Type", "application/json");
            request.SetRequestHeader("Authorization", "Bearer " + loginResponse.token);

            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                Debug.Log("Lecture updated successfully!: " + request.downloadHandler.text);
                // Cleared only on success, so the text is kept if the update fails.
                finalDescreption = string.Empty;
            }
            else
            {
                Debug.LogError(" Error updating lecture: " + request.error);
                LogMessage(request.error);
            }
        }
    }
    /// <summary>
    /// Forces a canvas update and rebuilds the field's own RectTransform in the same frame, so its
    /// size follows the text as it changes.
    /// </summary>
    public void onValueChangeLayout()
    {
        // Check if the InputField is assigned
        if (it == null)
        {
            return; // Exit the method if no InputField is assigned
        }

        // Force a layout update
        Canvas.ForceUpdateCanvases();
        LayoutRebuilder.ForceRebuildLayoutImmediate(it.GetComponent<RectTransform>());
    }
    /// <summary>
    /// Posts the caller's JSON as-is. On success it tells the caller's AzureSpeechToText to begin
    /// recording; on failure it resets the start/stop buttons and reads the error body as
    /// MyResponseData.
    /// </summary>
    public IEnumerator StartLecture(string jsonData, AzureSpeechToText azureSpeechToText)
    {
        Debug.Log("start lecture" + jsonData);
        string url = Url + Service.start_lecture;

        using (UnityWebRequest request = new UnityWebRequest(url, "POST"))
        {
            byte[] bodyRaw = new UTF8Encoding().GetBytes(jsonData);
            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            request.downloadHandler = new DownloadHandlerBuffer();

            request.SetRequestHeader("Content-Type", "application/json");
            request.SetRequestHeader("Authorization", "Bearer " + loginResponse.token);


            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                Debug.Log("Response: " + request.downloadHandler.text);
                if (azureSpeechToText != null)
                {
                    azureSpeechToText.CallRecordingafterSuccess();
                }
            }
            else
            {

                Debug.Log("Error: " + request.downloadHandler.text);
                stopButton.SetActive(false);
                StartButton.SetActive(true);
                MyResponseData response = JsonUtility.FromJson<MyResponseData>(request.downloadHandler.text);

                if (response != null)
                {

                    // Only this error value gets its own handling. Any other value in a parsed
                    // response leaves only the button reset and the debug log.
                    if (response.error == "other_teacher_ongoing")
                    {
                        LogMessage("Er du sikker på, at du vil påbegynde denne klasse? En lærer er allerede i gang med undervisning i denne klasse");
                        // Parse ISO 8601 date
                        try
                        {
                            // RoundtripKind keeps a trailing "Z" as UTC, so the value can be
                            // compared with UtcNow. For example, a start at 10:00Z checked at
                            // 11:30Z gives 1.5 hours, which is over the limit and closes the other
                            // lecture.
                            var startDateUtc = DateTime.Parse(response.ongoing_lecture.start_date, null, System.Globalization.DateTimeStyles.RoundtripKind);
                            var now = DateTime.UtcNow;
                            var elapsed = now - startDateUtc;

                            if (elapsed.TotalHours > 1)
                            {
                                LogMessage("Denne lektion har været i gang i mere end 1 time!");

                                // Closes the ongoing lecture using its own class id and its
                                // teacher's user id. The title is the name of the class now
                                // selected in className, and the fixed description also passes
                                // CloseForceFully's empty check.
                                StartCoroutine(APIHandler.instance.CloseForceFully(
                                 response.ongoing_lecture.class_id,
                                 loginResponse.user.school_data.classes[className.value].name,
                                 response.ongoing_lecture.user_id, "luk med kraft"));
                            }
                            else
                            {
                                LogMessage("En lærer er allerede i gang med undervisning i denne klasse.");
                            }
                        }
                        catch (System.Exception ex)
                        {
                            // A start_date that cannot be parsed lands here, and the lecture is
                            // left open.
                            Debug.LogError("Date parse failed: " + ex.Message);
                            LogMessage("Kunne ikke læse starttidspunktet for lektionen.");
                        }
                    }


                }
                else
                {
                    // Reached when the error body parses to null; the popup then shows
                    // UnityWebRequest's error text.
                    LogMessage(request.error);
                }

            }
        }
    }

    public static bool IsValidEmail(string email)
    {
        string pattern = @"^[^@\s]+@[^@\s]+\.[^@\s]+$";
        Regex regex = new Regex(pattern);
        return regex.IsMatch(email);
    }

    /// <summary>
    /// Writes the flag immediately, so quitting honors the new choice at once; the credentials
    /// themselves are stored or deleted only on the next login attempt.
    /// </summary>
    public void ToggleRememberMe()
    {
        rememberMe = !rememberMe;

        // Update UI
        PlayerPrefs.SetInt("RememberMeFlag", rememberMe ? 1 : 0);
        rememberme.sprite = rememberMe ? remembermeSprite[0] : remembermeSprite[1];
    }

    /// <summary>
    /// JsonUtility writes these public fields with the same names, giving the "message" and
    /// "class_id" keys of the request body.
    /// </summary>
    [System.Serializable]
    public class MessageData
    {
        public string message;
        public int class_id;
    }
    /// <summary>
    /// Empty or null text returns without a request. The class id comes from the entry of
    /// school_data.classes at className.value, so a login and an aligned dropdown are required. The
    /// result is only logged.
    /// </summary>
    public IEnumerator SendMessageToServer(string msg)
    {
        Debug.Log("msg to send " + msg);
        if (string.IsNullOrEmpty(msg))
        {
            Debug.Log("nothing sent");
            yield break;
        }
        MessageData data = new MessageData
        {
            message = msg,
            class_id = instance.loginResponse.user.school_data.classes[instance.className.value].id
        };

        string URL = Url + Service.message;
        string jsonData = JsonUtility.ToJson(data);

        Debug.Log("data to send " + URL + jsonData);
        using (UnityWebRequest request = new UnityWebRequest(URL, "POST"))
        {
            byte[] bodyRaw = new UTF8Encoding().GetBytes(jsonData);
            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            request.downloadHandler = new DownloadHandlerBuffer();

            request.SetRequestHeader("Content-Type", "application/json");
            request.SetRequestHeader("Authorization", "Bearer " + loginResponse.token);


            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                Debug.Log("Response: " + request.downloadHandler.text);

            }
            else
            {
                Debug.Log("Error: " + request.error);
            }
        }
    }

    /// <summary>
    /// Saves a lecture under the current user's id. Success clears the speech component's
    /// finalDescreption; failure only logs, so the text is kept.
    /// </summary>
    public IEnumerator SaveToServer(int classID, string titleName, string descreption)
    {
        MessageDataSave messageDataSave = new MessageDataSave(titleName, classID, loginResponse.user.id, descreption);
        string URL = Url + Service.save_lecture;
        string jsonData = JsonUtility.ToJson(messageDataSave);
        Debug.Log("url is" + URL + jsonData);
        using (UnityWebRequest request = new UnityWebRequest(URL, "POST"))
        {
            byte[] bodyRaw = new UTF8Encoding().GetBytes(jsonData);
            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            request.downloadHandler = new DownloadHandlerBuffer();

            request.SetRequestHeader("Content-Type", "application/json");
            request.SetRequestHeader("Authorization", "Bearer " + loginResponse.token);


            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                Debug.Log("Response: " + request.downloadHandler.text);
                homeScreen.GetComponent<AzureSpeechToText>().finalDescreption = string.Empty;
            }
            else
            {
                Debug.Log("Error: " + request.error);
            }
        }
    }
    /// <summary>
    /// Same save endpoint as SaveToServer, but it takes the user id as a parameter so another
    /// teacher's lecture can be closed. An empty description sends nothing. Success also resets the
    /// start/stop buttons.
    /// </summary>
    public IEnumerator CloseForceFully(int classID, string titleName, int userID, string descreption)
    {
        if (string.IsNullOrEmpty(descreption))
        {
            Debug.Log("nothing sent");
            yield break;
        }
        MessageDataSave messageDataSave = new MessageDataSave(titleName, classID, userID, descreption);
        string URL = Url + Service.save_lecture;
        string jsonData = JsonUtility.ToJson(messageDataSave);
        Debug.Log("url is" + URL + jsonData);
        using (UnityWebRequest request = new UnityWebRequest(URL, "POST"))
        {
            byte[] bodyRaw = new UTF8Encoding().GetBytes(jsonData);
            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            request.downloadHandler = new DownloadHandlerBuffer();

            request.SetRequestHeader("Content-Type", "application/json");
            request.SetRequestHeader("Authorization", "Bearer " + loginResponse.token);


            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                Debug.Log("Response: " + request.downloadHandler.text);
                stopButton.SetActive(false);
                StartButton.SetActive(true);
                homeScreen.GetComponent<AzureSpeechToText>().finalDescreption = string.Empty;
            }
            else
            {
                Debug.Log("Error: " + request.error);
            }
        }
    }
}
