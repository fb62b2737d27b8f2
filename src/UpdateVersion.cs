/*
 * Fetches the app version record from Service.baseUri + Service.appversion once at Start. It shows
 * the update screen when Application.version differs from the returned version and hides it when
 * they match. The update button opens the returned URL if one is present.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Networking;

public class UpdateVersion : MonoBehaviour
{
    public GameObject updateVersionScreen;
    public ResponseData responseData;

    private void Start()
    {
        StartCoroutine("GetVersion");
    }


    public void onClickUpdate()
    {
        if (!string.IsNullOrEmpty(responseData.data.url))
        {
            Application.OpenURL(responseData.data.url);
        }
    }

    System.Collections.IEnumerator GetVersion()
    {
        string apiURL = Service.baseUri + Service.appversion;
        using UnityWebRequest request = UnityWebRequest.Get(apiURL);

        // On a failed request only an error is logged, and the screen keeps its current state.
        yield return request.SendWebRequest();

        if (request.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError("Error fetching data: " + request.error);
        }
        else
        {
            string jsonResponse = request.downloadHandler.text;

            responseData = JsonUtility.FromJson<ResponseData>(jsonResponse);

            // Any difference counts, so a local build newer than the server's version also shows
            // the screen.
            if (Application.version != responseData.data.version)
            {
                updateVersionScreen.SetActive(true);
            }
            else
            {
                updateVersionScreen.SetActive(false);
            }
        }
    }
}

[System.Serializable]
public class ResponseData
{
    public bool status;
    public Data data;
}

[System.Serializable]
public class Data
{
    public string version;
    public string url;
}
