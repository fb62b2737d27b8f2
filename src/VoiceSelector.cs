/*
 * Declares a Unity component whose body holds no fields or methods.
 */
using UnityEngine;

public class VoiceSelector : MonoBehaviour
{
}
