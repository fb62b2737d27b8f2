/*
 * Drives keyboard navigation for a three-control form: the email field, then the forget-password
 * button, then the login button. Start gives the controls explicit Up/Down neighbours in a ring
 * and focuses the email field one frame later. Update ignores keys until the frame count passes 5,
 * then each frame handles Tab or Shift+Tab cycling, Enter advancing, and Escape clearing the
 * selection. Both the navigation wiring and the key handlers read the same `order` array, so its
 * contents and sequence drive every move.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;


public class ForgetPassword : MonoBehaviour
{
    [Header("UI References")]
    public InputField emailField;
    public Button forgetPasswordButton;
    public Button loginButton;

    /// <summary>
    /// Cleared by Update once Time.frameCount exceeds 5. The count runs from application start, so
    /// in a scene loaded later the gate opens on the first Update.
    /// </summary>
    private bool ignoreInput = true;

    private EventSystem eventSystem;
    private Selectable[] order;


    void Start()
    {


        eventSystem = EventSystem.current;

        // Define custom navigation order
        order = new Selectable[]
        {
        emailField,
        forgetPasswordButton,
        loginButton
        };

        SetCustomNavigationOrder(order);






        // The coroutine yields once, so the field is selected and activated on the frame after
        // Start, not inside it.
        StartCoroutine(ActivateInputDelayed(emailField));
    }

    void Update()
    {
        // ⏳ Skip input processing for the first few frames
        if (ignoreInput)
        {
            if (Time.frameCount > 5)  // 👈 Start taking input after 5 frames
            {
                ignoreInput = false;
            }
            return;
        }

        HandleTab();
        HandleEnter();
        HandleEscape();
    }

    IEnumerator ActivateInputDelayed(InputField input)
    {
        yield return null;
        input.Select();
        input.ActivateInputField();
    }

    void HandleTab()
    {
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            bool shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
            // With nothing selected, the null-conditional gives null and IndexOf returns -1.
            Selectable current = eventSystem.currentSelectedGameObject?.GetComponent<Selectable>();
            int currentIndex = System.Array.IndexOf(order, current);

            // An unknown or missing selection counts as the email field. Tab then goes to the
            // forget-password button, and Shift+Tab wraps to the login button: (0 - 1 + 3) % 3 =
            // 2.
            if (currentIndex < 0) currentIndex = 0;

            // Example: from the login button (index 2), Tab gives (2 + 1) % 3 = 0, which is the
            // email field.
            int newIndex = shift ? (currentIndex - 1 + order.Length) % order.Length
                                 : (currentIndex + 1) % order.Length;

            Focus(order[newIndex]);
        }
    }

    void HandleEnter()
    {
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            Selectable current = eventSystem.currentSelectedGameObject?.GetComponent<Selectable>();
            if (current == null) return;

            int currentIndex = System.Array.IndexOf(order, current);
            if (currentIndex < 0) return;

            // On the forget-password button, or on a login button that is not interactable, Enter
            // only moves focus onward. For example, from index 1 it moves to index 2.
            if (current is Button btn)
            {
                // The event system's own submit presses the button
                if (btn == loginButton && btn.interactable)
                {
                    return;
                }
                else
                {
                    Focus(order[(currentIndex + 1) % order.Length]);
                }
            }
            else
            {
                // From the email field, Enter moves focus to the forget-password button.
                int newIndex = (currentIndex + 1) % order.Length;
                Focus(order[newIndex]);
            }
        }
    }



    void HandleEscape()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // After this, Tab starts from index 0, as if the email field were selected.
            eventSystem.SetSelectedGameObject(null);
        }
    }

    void Focus(Selectable s)
    {
        s.Select();
        // Only input fields are activated, so they show a caret and take typing; buttons are just
        // selected.
        if (s is InputField inputField)
        {
            inputField.ActivateInputField();
        }
    }

    void SetCustomNavigationOrder(Selectable[] navigationOrder)
    {
        for (int i = 0; i < navigationOrder.Length; i++)
        {
            // Each control gets a fresh Explicit navigation, so only these Up/Down links apply.
            Navigation nav = new Navigation();
            nav.mode = Navigation.Mode.Explicit;

            // Set Up/Down neighbours for a vertical layout
            nav.selectOnDown = navigationOrder[(i + 1) % navigationOrder.Length];
            // Example with 3 controls: i = 0 gives (0 - 1 + 3) % 3 = 2, so Up from the email field
            // goes to the login button.
            nav.selectOnUp = navigationOrder[(i - 1 + navigationOrder.Length) % navigationOrder.Length];

            navigationOrder[i].navigation = nav;
        }
    }
}
