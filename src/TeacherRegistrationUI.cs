/*
 * Lets a teacher pick a school and then choose any number of its classes, keeping the chosen class
 * ids as strings in APIHandler.instance.selectedClasses. The school is found by matching the
 * selected dropdown option's text against each school's school_code. A match clears the class,
 * group and subject selections and rebuilds the class buttons under parents[0]. Each button
 * toggles its id in the selection and shows or hides its TickImage child to match. A separate
 * toggle shows or hides the subject panel, and Awake publishes the component through the static
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CognitiveServices.Speech;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class TeacherRegistrationUI : MonoBehaviour
{
    public GameObject classesPrefab;
    public Transform[] parents; // 0 for classes
    public static TeacherRegistrationUI instance;
    
    public GameObject SubjectPannel;
    public Text subjectText;
    
    private bool isActive;
    
    public void Awake()
    {
        instance = this;
    }

    public  void onClickToggle()
    {
        // The flag starts false, so the first call shows the panel.
        isActive = !isActive;
        Debug.Log("is active" + isActive);
        SubjectPannel.SetActive(isActive);
    }
    
    // Called when a school is selected from the dropdown
    public void OnSchoolSelected(int index)
    {
        // Index 0 is ignored, so choosing it leaves the current buttons and selections unchanged.
        if (index == 0) return;

        string selectedCode = APIHandler.instance.teacherschoolCode.options[index].text;

        School selectedSchool = APIHandler.instance.schoolsResponse.data
            .FirstOrDefault(s => s.school_code == selectedCode);

        // When no school has that code, nothing is cleared or rebuilt.
        if (selectedSchool != null)
        {
            APIHandler.instance.selectedClasses.Clear();
            APIHandler.instance.selectedGroups.Clear();
            APIHandler.instance.selectedSubjects.Clear();
            DisplayClasses(selectedSchool.classes);
        }
    }

    private void DisplayClasses(List<ClassInfo> classList)
    {
        // Clear existing UI in parent[0]
        foreach (Transform child in parents[0])
        {
            Destroy(child.gameObject);
        }

        foreach (var classInfo in classList)
        {
            GameObject gObj = Instantiate(classesPrefab, parents[0]);
            gObj.GetComponentInChildren<Text>().text = classInfo.name;

            Button btn = gObj.GetComponent<Button>();
            // Declared inside the loop, so each button's listener captures its own id and tick
            // rather than the last ones.
            string selectedKey = classInfo.id.ToString();

            Transform tick = gObj.transform.Find("TickImage");

            if (tick != null)
            {
                tick.gameObject.SetActive(false);
            }
            
            btn.onClick.AddListener(() =>
            {
                // A second click on a selected class removes it, so these buttons never add the
                // same id twice.
                if (APIHandler.instance.selectedClasses.Contains(selectedKey))
                {
                    APIHandler.instance.selectedClasses.Remove(selectedKey);
                    if (tick != null)
                    {
                        tick.gameObject.SetActive(false);
                    }
                    return;
                }
                
                APIHandler.instance.selectedClasses.Add(selectedKey);
                if (tick != null)
                {
                    tick.gameObject.SetActive(true);
                }
            });
        }
    }
}
