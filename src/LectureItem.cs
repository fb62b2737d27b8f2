/*
 * Makes a lecture list entry clickable. A click stores lectureID on APIHandler; for a lecture that
 * is not current it shows the prompt screen with the description coloured sentence by sentence.
 * For a current lecture it swaps the dashboard for the transcript screen, and it calls ClosePanel
 * in both cases.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public partial class LectureItem : MonoBehaviour
{
    public string descreption;
    public GameObject prmotScreen;
    public bool isCurrent;
    public TMP_InputField descriptionInputField;
    public Color[] colors;
    public TMP_Text descreptionText;

    public string lectureID;

    public void Start()
    {
        GetComponent<Button>().onClick.AddListener(() => {GoToPromotScreen(); });
    }

    private void GoToPromotScreen()
    {
        APIHandler.instance.lectureID = lectureID;  //save lecture ID temporarily for logic


        if (!isCurrent)
        {

            if (prmotScreen != null)
            {
                prmotScreen.SetActive(true);
            }

            if (descriptionInputField != null)
            {
                descriptionInputField.text = string.Empty;

                // Example: "Intro. Goals." splits into "Intro", " Goals" and "". The empty last
                // part is skipped, giving two lines, each trimmed, with its period restored and
                // its own colour.
                string[] sentences = descreption.Split('.');
                string coloredText = "";
                int colorIndex = 0;

                for (int i = 0; i < sentences.Length; i++)
                {
                    if (string.IsNullOrWhiteSpace(sentences[i])) continue;  // ✅ skip empty parts

                    string htmlColor = ColorUtility.ToHtmlStringRGB(colors[colorIndex]);
                    coloredText += $"<color=#{htmlColor}>{sentences[i].Trim()}.</color>\n";

                    // Colours cycle, so with two colours the third sentence uses colors[0]; colors
                    // must hold at least one entry.
                    colorIndex++;
                    if (colorIndex >= colors.Length)
                        colorIndex = 0;
                }

                descriptionInputField.text = coloredText;
                // The coloured text is only for display here, so editing is turned off.
                descriptionInputField.interactable = false;
                descreptionText.fontSize = 55;
            }
        }
        else
        {
            APIHandler.instance.transscriptScreen.SetActive(true);
            APIHandler.instance.dashboardScreen.SetActive(false);
        }



        APIHandler.instance.ClosePanel();
    }

}
