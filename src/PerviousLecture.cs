/*
 * Opens a lecture when its list item is clicked: the prompt screen is shown and its text area is
 * filled either live or from stored text. For an ongoing lecture the text area is emptied and the
 * active class is fetched through the shared connection. Otherwise the stored description is split
 * into sentences and written line by line, and the screen is then resized.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Microsoft.CognitiveServices.Speech;
using Microsoft.CognitiveServices.Speech.Audio;
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.Networking;
using UnityEngine.EventSystems;
using System.Diagnostics;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;

public partial class PerviousLecture : MonoBehaviour
{
    public string descreption;
    public GameObject prmotScreen;

    public bool ongoing;

    public int classId;

    public string nameOfClass;


    public void Start()
    {
        GetComponent<Button>().onClick.AddListener(()=> { GoToPromotScreen(); });
    }

    void GoToPromotScreen()
    {
        prmotScreen.SetActive(true);

        if (ongoing)
        {
            

            // Destroy only takes effect at the end of the frame, so childCount and the indexes
            // stay stable while this loop runs.
            for(int i = 0; i < GenerateText.instance.parent.transform.childCount; i++)
            {
                Destroy(GenerateText.instance.parent.transform.GetChild(i).gameObject);
            }

            Connection.instance.isOngoing = true;

            // The coroutine runs on this component, so it stops if this item's object is
            // deactivated or destroyed.
            StartCoroutine(Connection.instance.GetActiveClass(classId));
        }
        else
        {
            Connection.instance.isOngoing = false;
            // The description must not be null here. Splitting removes the periods, so "A. B."
            // gives "A", " B" and an empty last piece, which the check below skips.
            string[] sentences = descreption.Split(".");

            for (int i = 0; i < GenerateText.instance.parent.transform.childCount; i++)
            {
                Destroy(GenerateText.instance.parent.transform.GetChild(i).gameObject);
            }


            foreach (string sentence in sentences)
            {
                if (!string.IsNullOrWhiteSpace(sentence))
                {
                    GenerateText.instance.SetText(sentence);
                }
            }
        }

        TestElevenLabsUI.instance.ResizeScreen();



    }
}
