/*
 * Declares a Unity component whose body holds no fields or methods.
 */
using TMPro;
using UnityEngine;

public class ChatManager : MonoBehaviour
{
}
