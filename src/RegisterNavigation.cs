/*
 * Gives the registration form a fixed focus ring of ten controls. The same ring drives the
 * arrow-key navigation, and each frame Tab, Shift+Tab, Enter and Escape are read to move or clear
 * focus.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class RegisterNavigation : MonoBehaviour
{
    [Header("UI References")]
    public InputField usernameField;
    public InputField emailField;
    public Dropdown selectSchool;
    public Button selectClass;
    public InputField passwordField;
    public Button showPasswordButton;
    public InputField confirmpasswordField;
    public Button rememberMeToggle;
    public Button registerdButton;
    public Button loginButton;

    private EventSystem eventSystem;
    /// <summary>
    /// Every entry must be assigned in the inspector, since the navigation setup writes to each
    /// entry without a null check.
    /// </summary>
    private Selectable[] order;

    void Start()
    {
        eventSystem = EventSystem.current;

        order = new Selectable[] {
            usernameField,
            emailField,
            selectSchool,
            selectClass,
            passwordField,
            showPasswordButton,
            confirmpasswordField,
            rememberMeToggle,
            registerdButton,
            loginButton
        };

        SetCustomNavigationOrder(order);

        // start focus on first input
        usernameField.Select();
        // Activating the field puts the caret in it, so typing works without a click.
        usernameField.ActivateInputField();
    }

    void Update()
    {
        HandleTab();
        HandleEnter();
        HandleEscape();
    }

    void HandleTab()
    {
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            bool shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);

            // When nothing is selected, or the selection is outside the ring, IndexOf returns -1
            // and the index is treated as 0. Tab then lands on the second control, and Shift+Tab
            // lands on the last.
            int currentIndex = System.Array.IndexOf(order, eventSystem.currentSelectedGameObject?.GetComponent<Selectable>());
            if (currentIndex < 0) currentIndex = 0;

            // Adding the length before the modulo keeps the index from going negative. With ten
            // controls, Shift+Tab at index 0 gives (0 - 1 + 10) % 10 = 9.
            int nextIndex = shift ? (currentIndex - 1 + order.Length) % order.Length : (currentIndex + 1) % order.Length;

            Focus(order[nextIndex]);
        }
    }

    void HandleEnter()
    {
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            var currentGameObject = eventSystem.currentSelectedGameObject;
            if (currentGameObject == null)
                return;

            var currentSelectable = currentGameObject.GetComponent<Selectable>();
            if (currentSelectable == null)
                return;

            int currentIndex = System.Array.IndexOf(order, currentSelectable);
            if (currentIndex < 0)
                return;

            // Handle button press
            if (currentSelectable is Button button)
            {
                // The event system's own submit presses the button; after any button but the
                // login button, focus moves forward.
                if (button == loginButton && button.interactable)
                {
                    // Focus stays on an active login button so its own submit can proceed.
                    return;
                }
                else
                {
                    // For other buttons, just move focus forward
                    Focus(order[(currentIndex + 1) % order.Length]);
                }
            }
            else if (currentSelectable is Toggle toggle)
            {
                toggle.isOn = !toggle.isOn;

                // Move forward
                Focus(order[(currentIndex + 1) % order.Length]);

            }
            else
            {
                // Not a button or toggle, move focus forward
                int nextIndex = (currentIndex + 1) % order.Length;
                // Input fields and the school dropdown reach this branch, so Enter acts like Tab
                // for them.
                Focus(order[nextIndex]);
            }
        }
    }

    void HandleEscape()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // After the selection is cleared, the next Tab starts again from the second control.
            eventSystem.SetSelectedGameObject(null);
        }
    }

    void Focus(Selectable s)
    {
        s.Select();

        if (s is InputField input)
        {
            // Selecting an input field alone does not start editing; activating it does.
            input.ActivateInputField();
        }
    }

    void SetCustomNavigationOrder(Selectable[] navigationOrder)
    {
        for (int i = 0; i < navigationOrder.Length; i++)
        {
            Navigation nav = new Navigation();
            nav.mode = Navigation.Mode.Explicit;

            // The wraparound means Down from the last control returns to the first, and Up from
            // the first goes to the last.
            nav.selectOnDown = navigationOrder[(i + 1) % navigationOrder.Length];
            nav.selectOnUp = navigationOrder[(i - 1 + navigationOrder.Length) % navigationOrder.Length];

            navigationOrder[i].navigation = nav;
        }
    }
}
