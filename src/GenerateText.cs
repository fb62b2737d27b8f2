using TMPro;
using UnityEngine;

/// <summary>
/// The student's transcript: parent holds one text item a line, made from textPrefab.
/// </summary>
public class GenerateText : MonoBehaviour
{
    public static GenerateText instance;
    public Transform parent;
    public GameObject textPrefab;

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// A sentence of a stored description, which PerviousLecture split off at its period.
    /// </summary>
    public void SetText(string sentence)
    {
        AddLine(sentence.Trim() + ".");
    }

    /// <summary>
    /// A phrase of the ongoing lecture, as it arrives.
    /// </summary>
    public void Generate(string message)
    {
        AddLine(message);
    }

    void AddLine(string line)
    {
        Instantiate(textPrefab, parent).GetComponent<TMP_Text>().text = line;
    }
}
