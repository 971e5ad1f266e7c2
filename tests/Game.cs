using System;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// The engine stand-in is one static world, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValnoDor.Tests
{
    /// <summary>Drives the game as the player does: scene 0 with a PlayerPrefs file, frames, clicks, sends.</summary>
    public static class Game
    {
        public static string Save { get; private set; }

        /// <summary>Starts the game on a fresh save file and steps frames until it has loaded.</summary>
        public static GameState Start()
        {
            Save = Path.Combine(Path.GetTempPath(), "valnodor-" + Guid.NewGuid().ToString("N"), "PlayerPrefs.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(Save));
            Environment.SetEnvironmentVariable("VALNODOR_PLAYERPREFS", Save);
            return Restart();
        }

        /// <summary>Starts the game again on the same save file.</summary>
        public static GameState Restart()
        {
            Host.Start();
            for (int i = 0; i < 200 && !(GameState.CurrentState != null && GameState.CurrentState.GameLoaded.Value); i++)
                Host.Frame(0.05f);
            Assert.True(GameState.CurrentState.GameLoaded.Value, "the game did not load");
            Frames(2);
            return GameState.CurrentState;
        }

        /// <summary>Pauses the game, which stores its state, as the player's quit does.</summary>
        public static void Quit() => Host.Pause(true);

        public static void Frames(int count, float seconds = 0.05f)
        {
            for (int i = 0; i < count; i++) Host.Frame(seconds);
        }

        public static GameObject Find(string path)
        {
            var go = Host.Find("Canvas/" + path);
            Assert.True(go != null, "no object at " + path);
            return go;
        }

        /// <summary>Presses the button at <paramref name="path"/> as a finger would: only if active and interactable.</summary>
        public static void Click(string path)
        {
            var go = Find(path);
            Assert.True(go.TryGetComponent<Button>(out var button) && go.activeInHierarchy && button.interactable, "not clickable: " + path);
            button.onClick.Invoke();
            Frames(1);
        }

        /// <summary>Drags the handle at <paramref name="path"/> to <paramref name="fraction"/> of its track (its parent), as a finger would.</summary>
        public static void Drag(string path, float fraction)
        {
            var go = Find(path);
            Assert.True(go.TryGetComponent<IDragHandler>(out var handler) && ((Behaviour)handler).isActiveAndEnabled, "not draggable: " + path);
            var track = (RectTransform)go.transform.parent;
            handler.OnDrag(new PointerEventData(null) { position = new Vector2(track.position.x + (fraction - 0.5f) * track.sizeDelta.x, track.position.y) });
            Frames(1);
        }

        /// <summary>What the scene's own wiring does: a public method called by name, or the object's SetActive.</summary>
        public static void Send(string path, string method, object arg = null)
        {
            var go = Find(path);
            if (method == "SetActive") go.SetActive((bool)arg);
            else if (arg == null) go.SendMessage(method); else go.SendMessage(method, arg);
            Frames(1);
        }

        public static string Text(string path)
        {
            var go = Find(path);
            return go.TryGetComponent<TMP_Text>(out var text) ? text.text : null;
        }

        public static bool Active(string path) => Host.Find("Canvas/" + path) is GameObject go && go.activeInHierarchy;

        public static T Component<T>(string path) => Find(path).GetComponent<T>();

        public static ReactiveProperty<double> Resource(short id) => GameState.CurrentState.ResourceMap[id];
    }
}
