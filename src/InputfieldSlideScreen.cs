/*
 * Declares an empty component; adding it also adds a required TMP_InputField.
 */
using TMPro;
using UnityEngine;

[RequireComponent(typeof(TMP_InputField))]
public class InputfieldSlideScreen : MonoBehaviour
{
}
