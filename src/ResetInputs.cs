/*
 * Clears the text of every listed input field each time the component is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class ResetInputs : MonoBehaviour
{
    public InputField[] inputFields; 

    void OnEnable()
    {
        foreach (InputField inputField in inputFields)
        {
            inputField.text = string.Empty;
        }
    }
}
