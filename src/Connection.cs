using UnityEngine;
using System;
using System.Threading.Tasks;
using UnityEngine.Networking;
using NativeWebSocket; // make sure NativeWebSocket is in Assets or Packages
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;

public partial class Connection : MonoBehaviour
{
    public static Connection instance;
    private WebSocket websocket;
    private string socketId = null;
    private string authSignature;

    public string currentChannel;

    public string studentName;
    public bool isOngoing = false;

    public static bool isLogout;



    public Dictionary<int, string> classMessages = new Dictionary<int, string>();





    public int subscribedClassId = 0;


    public int UserId;
    public string authToken;
  



    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(this);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private string descreption="";

    public void StartSocket()
    {
        StartCoroutine(InitWebSocket());
   }

    private IEnumerator InitWebSocket()
    {
        websocket = new WebSocket(Service.socketUri + "app/YOUR_APP_KEY");

        // ✅ OnOpen
        websocket.OnOpen += () =>
        {
            Debug.Log("✅ WebSocket connected");
            classMessages.Clear();
        };

        // Errors
        websocket.OnError += (err) =>
        {
            Debug.LogError("❌ WebSocket Error: " + err);
        };

        // Closes
        websocket.OnClose += (code) =>
        {
            Debug.Log("⚠️ WebSocket closed!");
        };

        // Message handler
        websocket.OnMessage += HandleWebSocketMessage;

        // Connect
        yield return ConnectWebSocket();
    }





    private async Task ConnectWebSocket()
    {
        try
        {
            await websocket.Connect();
        }
        catch (Exception e)
        {
            Debug.LogError("❌ WebSocket connect failed: " + e.Message);
        }
    }

    [Serializable]
    public class Wrapper
    {
        public string @event;   // avoid conflict with 'event' keyword
        public string data;     // keep as string, parse inside if needed
    }

    [Serializable]
    public class PusherData
    {
        public string socket_id;
        public int activity_timeout;
    }


  


    [Serializable]
    public class OuterMessage
    {
        public string @event; // "unity.message.received"
        public string data;   // This is where your actual inner JSON is!
        public string channel;
    }

    [System.Serializable]
    public class InnerMessage
    {
        public string message;
        public int classId;
        public int userId;
    }

    [Serializable]
    public class MessageData
    {
        public string teacher_id;
        public string message;

        public MessageData(string teacherId, string messageText)
        {
            teacher_id = teacherId;
            message = messageText;
        }
    }





    private void HandleWebSocketMessage(byte[] bytes)
    {
        string raw = System.Text.Encoding.UTF8.GetString(bytes);
        Debug.Log("📩 Received: " + raw);

        var outer = JsonConvert.DeserializeObject<OuterMessage>(raw);

        switch (outer.@event)
        {
            case "pusher:connection_established":
                var pusherData = JsonConvert.DeserializeObject<PusherData>(outer.data);
                socketId = pusherData.socket_id;
                Debug.Log("✅ Got socket_id: " + socketId);
                StartCoroutine("AuthConnection");
                break;
            case "unity.message.received":
                if (isOngoing)
                {
                    if (isOngoing)
                    {


                        if (outer.channel == currentChannel)
                        {
                            HandleIncoming(raw);
                            
                        }
                    }
                }
                break;


        }
    }












    void HandleIncoming(string rawMessage)
    {


        try
        {
            var outerMsg = JsonConvert.DeserializeObject<OuterMessage>(rawMessage);



            var innerMsg = JsonConvert.DeserializeObject<InnerMessage>(outerMsg.data);

            if (innerMsg.classId == subscribedClassId && isOngoing)
            {
                Debug.Log($"💬 Message for Class {innerMsg.classId}: {innerMsg.message}");
                descreption = descreption + innerMsg.message + "\n"; ;

                if (GenerateText.instance != null)
                {
                    GenerateText.instance.Generate(innerMsg.message);
                }
            }
            else
            {
                Debug.Log($"⚠️ Ignored message for Class {innerMsg.classId}, current subscribed: {subscribedClassId}");
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("❌ Error in HandleIncoming: " + ex.Message);
        }
    }



    [Serializable]
    public class AuthResponse { public string auth; }

    public IEnumerator AuthConnection()
    {
        string url = Service.host + "/broadcasting/auth";

        var data = new
        {
            channel_name = $"private-user.{UserId}.{socketId}.unity-messages",
            socket_id = socketId
        };
        string bodyRaw = Newtonsoft.Json.JsonConvert.SerializeObject(data);


        Debug.Log("bodyRaw" + bodyRaw);



        using UnityWebRequest request = new UnityWebRequest(url, "POST")
        {
            uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(bodyRaw)),
            downloadHandler = new DownloadHandlerBuffer()
        };

        request.SetRequestHeader("Authorization", "Bearer " + authToken);
        request.SetRequestHeader("Content-Type","application/json");
        request.SetRequestHeader("Accept", "application/json");
        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            AuthResponse resp = Newtonsoft.Json.JsonConvert.DeserializeObject<AuthResponse>(request.downloadHandler.text);
            authSignature = resp.auth;
            Debug.Log("resp is"+authSignature);

            Subscribe(UserId);
        }
        else
        {
            Debug.LogError("❌ Auth failed: " + request.error);
        }
    }


    public void Subscribe(int userId)
    {
        string channel = $"private-user.{userId}.{socketId}.unity-messages";
        currentChannel = channel;
        var sub = new
        {
            @event = "pusher:subscribe",
            data = new
            {
                channel = channel,
                auth = authSignature
            }
        };

        websocket.SendText(Newtonsoft.Json.JsonConvert.SerializeObject(sub));

        Debug.Log("📡 Subscribed to " + channel+ "text"+ Newtonsoft.Json.JsonConvert.SerializeObject(sub));
    }

    public void Unsubscribe(int userId)
    {
        string privateChannel = $"private-user.{userId}.{socketId}.unity-messages";
        var unsub = new
        {
            @event = "pusher:unsubscribe",
            data = new { channel = privateChannel }
        };
        websocket.SendText(Newtonsoft.Json.JsonConvert.SerializeObject(unsub));
        Debug.Log("📴 Unsubscribed from " + privateChannel);



        if (currentChannel == privateChannel)
        {
            currentChannel = null; // Clear after unsubscribing
        }
    }


    public class ActiveClassResponse
    {
        public bool success { get; set; }
        public int? active_class_id { get; set; }
    }


    public IEnumerator GetActiveClass(int classId)
    {
        subscribedClassId = classId;


        string url = Service.baseUri + Service.activeClass + "?socket_id=" + socketId;
        Debug.Log("api url is" + url);

        using (UnityWebRequest req = UnityWebRequest.Get(url))
        {
            req.downloadHandler = new DownloadHandlerBuffer();
            req.SetRequestHeader("Content-Type", "application/json");
            req.SetRequestHeader("Authorization", "Bearer " + APIHandler.instance.loginResponse.token);
            yield return req.SendWebRequest();

            if (req.result == UnityWebRequest.Result.Success)
            {
                Debug.Log("get active  class" + req.downloadHandler.text);
                var resp = Newtonsoft.Json.JsonConvert.DeserializeObject<ActiveClassResponse>(req.downloadHandler.text);
                if (resp.success && resp.active_class_id != null && resp.active_class_id.Value > 0)
                {
                    StartCoroutine(DeleteActiveClass());
                }
                else
                {
                    StartCoroutine(SetActiveClass(subscribedClassId));
                }
            }

            else
            {
                StartCoroutine(SetActiveClass(subscribedClassId));
            }

        }
    }




    public IEnumerator GetActiveClassAgain()
    {
        string url = Service.baseUri + Service.activeClass + "?socket_id=" + socketId;
        Debug.Log("api url is" + url);

        using (UnityWebRequest req = UnityWebRequest.Get(url))
        {
            req.downloadHandler = new DownloadHandlerBuffer();
            req.SetRequestHeader("Content-Type", "application/json");
            req.SetRequestHeader("Authorization", "Bearer " + APIHandler.instance.loginResponse.token);
            yield return req.SendWebRequest();

            if (req.result == UnityWebRequest.Result.Success)
            {

                Debug.Log("get  2nd time after delete ctive  class" + req.downloadHandler.text);
            }


        }
    }


    public IEnumerator SetActiveClass(int classId)
    {
        string url = Service.baseUri + Service.activeClass;

        var body = new
        {
            class_id = classId,
            socket_id = socketId
        };

        string bodyRaw = Newtonsoft.Json.JsonConvert.SerializeObject(body);

        using (UnityWebRequest req = new UnityWebRequest(url, "POST"))
        {
            req.uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(bodyRaw));
            req.downloadHandler = new DownloadHandlerBuffer();
            req.SetRequestHeader("Content-Type", "application/json");
            req.SetRequestHeader("Authorization", "Bearer " + APIHandler.instance.loginResponse.token);
            yield return req.SendWebRequest();

            if (req.result == UnityWebRequest.Result.Success)
            {
                Debug.Log("set active class" + req.downloadHandler.text);
            }

        }
    }


    public IEnumerator DeleteActiveClass()
    {
        string url = Service.baseUri + Service.activeClass + "?socket_id=" + socketId;

        using (UnityWebRequest req = UnityWebRequest.Delete(url))
        {
            req.downloadHandler = new DownloadHandlerBuffer();
            req.SetRequestHeader("Content-Type", "application/json");
            req.SetRequestHeader("Authorization", "Bearer " + APIHandler.instance.loginResponse.token);
            yield return req.SendWebRequest();

            if (req.result == UnityWebRequest.Result.Success)
            {
                Debug.Log("✅ Class deleted: " + req.downloadHandler.text);
                StartCoroutine(GetActiveClassAgain());
                StartCoroutine(SetActiveClass(subscribedClassId ));
            }
            else
            {
                Debug.LogError("❌ Delete failed: " + req.error + " | " + req.downloadHandler.text);
                StartCoroutine(SetActiveClass(subscribedClassId ));
            }
        }
    }


  

    public void SendMessageToChannel(string messageContent)
    {
        if (websocket != null && websocket.State == WebSocketState.Open && !string.IsNullOrEmpty(currentChannel))
        {
            try
            {
                // Create the JSON object (this is your message body)
                var messageData = new
                {
                    message = messageContent, // Message content
                    classId=subscribedClassId,
                    userId=UserId,
                };

                // Serialize the message into a string
                string messageEventData = Newtonsoft.Json.JsonConvert.SerializeObject(messageData);

                // Construct the event structure that Pusher expects (wrap it in `data`)
                var pusherMessage = new
                {
                    @event = "client-unity.message.send", // The event name you want to send
                    channel = currentChannel, // The current channel you're subscribed to
                    data = messageEventData // The actual data (message body)
                };

                // Serialize the Pusher event into a string
                string pusherMessageJson = Newtonsoft.Json.JsonConvert.SerializeObject(pusherMessage);

                // Send the message to the WebSocket server
                Debug.Log("Sending message: " + pusherMessageJson);
                websocket.SendText(pusherMessageJson);
            }
            catch (System.Exception ex)
            {
                Debug.LogError("Error sending message: " + ex.Message);
               
            }
        }
        else
        {
            Debug.LogWarning("WebSocket is not open or no active channel.");
        }
    }




    void Update()
    {
        #if !UNITY_WEBGL || UNITY_EDITOR
        websocket?.DispatchMessageQueue();
        #endif
    }

    private async void OnApplicationQuit()
    {
        if (websocket != null)
        {
            try
            {
                await websocket.Close();
            }
            catch (Exception e)
            {
                Debug.LogError("❌ Close error: " + e.Message);
            }
        }
    }


}
