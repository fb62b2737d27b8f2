// Plain stand-in of the Unity player's host side (not a Unity API), which the start and the tests drive.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityStandIn
{
    public static class Player
    {
        static GameObject hovered;

        /// <summary>The build index is the order of registration; a name registered again keeps its index.</summary>
        public static void RegisterScene(string name, Action build)
        {
            SceneEntry entry = Engine.scenes.Find(s => s.name == name);
            if (entry != null) entry.build = build;
            else Engine.scenes.Add(new SceneEntry { name = name, build = build });
        }

        /// <summary>Installs the main-thread SynchronizationContext on this thread and loads the scene right away.</summary>
        public static void Start(int sceneIndex = 0)
        {
            Engine.mainThreadId = Environment.CurrentManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(Engine.context);
            if (!Engine.clock.IsRunning) Engine.clock.Start();
            Engine.RequestLoad(sceneIndex);
            Engine.EndOfFrame();
        }

        /// <summary>One frame: posted work, input, Start, Update, coroutines, InvokeRepeating, destroys, a pending load.</summary>
        public static void Frame() => Engine.RunFrame();

        static void Pace(Stopwatch watch, double frameStart)
        {
            int fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
            double wait = frameStart + 1.0 / fps - watch.Elapsed.TotalSeconds;
            if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
        }

        /// <summary>Frames for that long (at least one), paced by Application.targetFrameRate.</summary>
        public static void RunFor(double seconds)
        {
            var watch = Stopwatch.StartNew();
            do
            {
                double start = watch.Elapsed.TotalSeconds;
                Frame();
                Pace(watch, start);
            }
            while (watch.Elapsed.TotalSeconds < seconds);
        }

        /// <summary>Frames until the condition holds; false if it still doesn't after the timeout.</summary>
        public static bool RunUntil(Func<bool> condition, double timeoutSeconds)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed.TotalSeconds >= timeoutSeconds) return false;
                double start = watch.Elapsed.TotalSeconds;
                Frame();
                Pace(watch, start);
            }
            return true;
        }

        /// <summary>OnApplicationQuit on every live behaviour of an active object.</summary>
        public static void Quit()
        {
            foreach (MonoBehaviour mb in Engine.behaviours.ToArray())
                if (!mb.destroyed && mb.awoken && mb.gameObject.activeInHierarchy) Engine.Call(mb, "OnApplicationQuit");
        }

        /// <summary>Destroys everything without callbacks and clears all engine state; registered scenes stay.</summary>
        public static void Reset()
        {
            Engine.Reset();
            EventSystem.Reset();
            PlayerPrefs.Unload();
            Application.targetFrameRate = -1;
            hovered = null;
            if (Engine.mainThreadId == Environment.CurrentManagedThreadId)
                SynchronizationContext.SetSynchronizationContext(Engine.context);
        }

        /// <summary>A prefab-like asset: in no scene, never findable, never sent lifecycle messages.</summary>
        public static GameObject Prefab(string name)
        {
            var go = new GameObject(name);
            Engine.roots.Remove(go.transform);
            go.assetRoot = true;
            Engine.assets.Add(go.transform);
            return go;
        }

        /// <summary>Every object active in hierarchy: scene roots in creation order, depth-first.</summary>
        public static IEnumerable<GameObject> ActiveObjects()
        {
            var list = new List<GameObject>();
            void Walk(Transform t)
            {
                if (!t.go.activeInHierarchy) return;
                list.Add(t.go);
                foreach (Transform c in t.children) Walk(c);
            }
            foreach (Transform root in Engine.roots.ToArray()) Walk(root);
            return list;
        }

        static string PathOf(GameObject go)
        {
            string path = go.name;
            for (Transform t = go.transform.parentT; t != null; t = t.parentT) path = t.go.name + "/" + path;
            return path;
        }

        /// <summary>The first active object of that name, or path end if it holds '/'; "#N" picks the N-th.</summary>
        public static GameObject Find(string name)
        {
            int nth = 1;
            int hash = name.LastIndexOf('#');
            if (hash > 0 && int.TryParse(name.Substring(hash + 1), out int n))
            {
                nth = n;
                name = name.Substring(0, hash);
            }
            foreach (GameObject go in ActiveObjects())
            {
                bool match = go.name == name;
                if (!match && name.Contains('/'))
                {
                    string path = PathOf(go);
                    match = path == name || path.EndsWith("/" + name);
                }
                if (match && --nth == 0) return go;
            }
            return null;
        }

        /// <summary>The object's text, input text (masked for a password) or dropdown caption; else null.</summary>
        public static string VisibleText(GameObject go)
        {
            if (!go) return null;
            if (go.GetComponent<InputField>() is InputField field) return field.shownText;
            if (go.GetComponent<TMP_InputField>() is TMP_InputField tmpField) return tmpField.shownText;
            if (go.GetComponent<Dropdown>() is Dropdown dropdown) return dropdown.caption;
            if (go.GetComponent<TMP_Dropdown>() is TMP_Dropdown tmpDropdown) return tmpDropdown.caption;
            if (go.GetComponent<TextGraphic>() is TextGraphic text && text.enabled) return text.text;
            return null;
        }

        /// <summary>A left click as the mouse does it: exit and enter, pointer down (selecting), click.</summary>
        public static void Click(GameObject go)
        {
            if (!go) return;
            EventSystem es = EventSystem.current;
            var data = new PointerEventData();
            if (hovered != go)
            {
                if (hovered) Handlers.Send<IPointerExitHandler>(hovered, h => h.OnPointerExit(data));
                hovered = go;
                Handlers.Send<IPointerEnterHandler>(go, h => h.OnPointerEnter(data));
            }
            // A press on something unselectable clears the selection, as Unity's input module does.
            if (es != null && Handlers.Target<ISelectHandler>(go) != es.currentSelectedGameObject) es.SetSelectedGameObject(null, data);
            Handlers.Bubble<IPointerDownHandler>(go, h => h.OnPointerDown(data));
            Handlers.Bubble<IPointerClickHandler>(go, h => h.OnPointerClick(data));
        }

        /// <summary>Selects the object and sets the text of its input field, raising onValueChanged.</summary>
        public static void Type(GameObject go, string text)
        {
            if (!go) return;
            EventSystem.current?.SetSelectedGameObject(go);
            if (go.GetComponent<InputField>() is InputField field)
            {
                if (Usable(field)) field.text = text;
            }
            else if (go.GetComponent<TMP_InputField>() is TMP_InputField tmpField)
            {
                if (Usable(tmpField)) tmpField.text = text;
            }
        }

        /// <summary>Sets the value of the object's dropdown.</summary>
        public static void Pick(GameObject go, int index)
        {
            if (!go) return;
            if (go.GetComponent<Dropdown>() is Dropdown dropdown)
            {
                if (Usable(dropdown)) dropdown.value = index;
            }
            else if (go.GetComponent<TMP_Dropdown>() is TMP_Dropdown tmpDropdown)
            {
                if (Usable(tmpDropdown)) tmpDropdown.value = index;
            }
        }

        static bool Usable(Selectable s) => s.isActiveAndEnabled && s.interactable;

        /// <summary>These keys are down (GetKeyDown and GetKey) during the next frame only.</summary>
        public static void PressKeys(params KeyCode[] keys) => Engine.pendingKeys.UnionWith(keys);

        /// <summary>Raised by Say: every microphone in Microphone.devices hears the text.</summary>
        public static event Action<string> Heard;

        public static void Say(string text) => Heard?.Invoke(text);
    }
}
