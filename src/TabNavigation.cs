using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Keyboard navigation for the login form, with Enter submitting once email and password are both
/// filled in.
/// </summary>
public partial class TabNavigation : MonoBehaviour
{
    [Header("UI References")]
    public InputField emailField;
    public InputField passwordField;
    public Button showPasswordButton;
    public Button rememberMeButton;
    public Button loginButton;
    public Button forgetPasswordButton;

    private EventSystem eventSystem;
    private Selectable[] order;

    void Start()
    {
        eventSystem = EventSystem.current;

        // Define custom order
        order = new Selectable[]
        {
            emailField,
            passwordField,
            showPasswordButton,
            rememberMeButton,
            loginButton,
            forgetPasswordButton
        };

        // Apply custom navigation
        SetCustomNavigationOrder(order);
        
        // Make sure we start with the email field selected
        StartCoroutine(ActivateInputDelayed(emailField));
    }
    
    /// <summary>
    /// Focusing on the first frame can fail while the UI is still building, so this waits a frame.
    /// </summary>
    IEnumerator ActivateInputDelayed(InputField input)
    {
        yield return null; // Wait one frame for UI to initialize
        // Focus is not taken when the field already holds text, such as a remembered email.
        if (input != null && string.IsNullOrEmpty(input.text))
        {
            input.Select();
            input.ActivateInputField();
        }
    }

    void Update()
    {
        // Guards scenes without an EventSystem; Start would otherwise leave this null and every
        // handler would throw.
        if (eventSystem == null) return;
        
        HandleTab();
        HandleEnter();
        HandleEscape();
    }

    void HandleTab()
    {
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            bool shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
            
            Selectable current = eventSystem.currentSelectedGameObject?.GetComponent<Selectable>();
            // With nothing selected, Tab focuses the first entry rather than the second.
            if (current == null)
            {
                // If nothing is selected, select the first one
                Focus(order[0]);
                return;
            }
            
            int idx = System.Array.IndexOf(order, current);
            if (idx < 0) idx = 0;
            
            int next = shift ? (idx - 1 + order.Length) % order.Length : (idx + 1) % order.Length;
            Focus(order[next]);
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

            // A button is pressed by the event system's own submit, so it is not clicked again here
            if (currentSelectable is Button)
            {
                return;
            }
            // Handle input fields - move to next field or login if appropriate
            else if (currentSelectable is InputField)
            {
                // Enter in either field submits once both are non-empty, skipping the remaining
                // fields.
                if (AreCredentialsValid() && loginButton.interactable)
                {
                    // Auto-submit login when Enter is pressed and credentials are valid
                    loginButton.onClick.Invoke();
                }
                else
                {
                    // Move to next field
                    int nextIndex = (currentIndex + 1) % order.Length;
                    Focus(order[nextIndex]);
                }
            }
        }
    }

    void HandleEscape()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            eventSystem.SetSelectedGameObject(null);
        }
    }

    void Focus(Selectable s)
    {
        // Disabled or unassigned entries are skipped silently, so Tab onto one leaves focus where
        // it was.
        if (s == null || !s.interactable) return;
        
        s.Select();

        if (s is InputField input)
        {
            input.ActivateInputField();
        }
    }

    // Set custom Tab order
    void SetCustomNavigationOrder(Selectable[] navigationOrder)
    {
        for (int i = 0; i < navigationOrder.Length; i++)
        {
            // Unassigned entries are skipped, but neighbours may still point at them as navigation
            // targets.
            if (navigationOrder[i] == null) continue;
            
            Navigation nav = new Navigation();
            nav.mode = Navigation.Mode.Explicit;
            
            // Set the navigation direction based on custom order
            nav.selectOnDown = navigationOrder[(i + 1) % navigationOrder.Length];
            nav.selectOnUp = navigationOrder[(i - 1 + navigationOrder.Length) % navigationOrder.Length];
            
            navigationOrder[i].navigation = nav;
        }
    }
    
    // Helper method to check if login credentials are valid
    private bool AreCredentialsValid()
    {
        // Checks only that both fields are non-empty, not their format.
        return !string.IsNullOrEmpty(emailField.text) && 
               !string.IsNullOrEmpty(passwordField.text);
    }
}
