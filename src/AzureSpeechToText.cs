using UnityEngine;
using System.Threading.Tasks; // Make sure this is included
using Microsoft.CognitiveServices.Speech;
using Microsoft.CognitiveServices.Speech.Audio;

/// <summary>
/// A MonoBehaviour, so its instance exists only while it is attached to a GameObject.
/// </summary>
public class AzureSpeechToText : MonoBehaviour
{
}
