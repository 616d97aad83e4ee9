// A plain stand-in for the Unity engine, which can't be had here: time, input, saved settings, sound,
// camera, UI and scenes. In place of the speakers and the screen it prints a line for each sound that
// starts, each scene that loads and the quit.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>The scaled time of this frame.</summary>
        public static float deltaTime { get; internal set; }
        public static float fixedDeltaTime = 0.02f;
        public static float timeScale = 1;
    }

    public enum KeyCode { Escape = 27 }

    /// <summary>Input as the host sets it: a press is seen in the one frame after it.</summary>
    public static class Input
    {
        static bool held, pressed;
        static readonly HashSet<KeyCode> keysPressed = new HashSet<KeyCode>();

        /// <summary>In pixels of the 800×600 screen, origin bottom left.</summary>
        public static Vector3 mousePosition { get; set; }
        public static bool GetMouseButton(int button) => button == 0 && held;
        public static bool GetMouseButtonDown(int button) => button == 0 && pressed;
        public static bool GetKeyDown(KeyCode key) => keysPressed.Contains(key);

        /// <summary>Holds or lets go of the left mouse button.</summary>
        public static void SetMouseButton(bool down)
        {
            pressed |= down && !held;
            held = down;
        }

        public static void PressKey(KeyCode key) => keysPressed.Add(key);

        internal static void EndFrame()
        {
            pressed = false;
            keysPressed.Clear();
        }
    }

    /// <summary>Kept for the run.</summary>
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static float GetFloat(string key, float defaultValue) => values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static int GetInt(string key, int defaultValue) => values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static void SetFloat(string key, float value) => values[key] = value;
        public static void SetInt(string key, int value) => values[key] = value;
        public static void DeleteAll() => values.Clear();
    }

    public static class Application
    {
        static bool quitRequested;

        /// <summary>Raised when the player quits, so that the host ends its run.</summary>
        public static event Action quitting;

        /// <summary>Quits at the end of the frame.</summary>
        public static void Quit() => quitRequested = true;

        internal static void EndFrame()
        {
            if (!quitRequested) return;
            quitRequested = false;
            Console.WriteLine("quit");
            quitting?.Invoke();
        }
    }

    public class AudioSource : Component
    {
        float level = 1;
        public float volume { get => level; set => level = Math.Clamp(value, 0, 1); }
        public float pitch = 1;
    }

    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public void SetFloat(string name, float value) => floats[name] = value;
    }

    /// <summary>An orthographic camera over the host's 800×600 screen.</summary>
    public class Camera : Component
    {
        const float width = 800, height = 600;
        public float orthographicSize = 5;

        public static Camera main => GameObject.FindGameObjectWithTag("MainCamera")?.GetComponent<Camera>();

        public Vector3 ScreenToWorldPoint(Vector3 pixel) => transform.position + new Vector3(
            (pixel.x / width * 2 - 1) * orthographicSize * width / height, (pixel.y / height * 2 - 1) * orthographicSize, pixel.z);
    }
}

namespace UnityEngine.UI
{
    public class Slider : Component
    {
        float amount;
        public float value { get => amount; set => amount = Math.Clamp(value, 0, 1); }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData { }
    public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
}

namespace UnityEngine.Rendering.Universal
{
    public class Light2D : Component
    {
        public float intensity = 1;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        static string active, next;
        static Action build;

        public static Scene GetActiveScene() => new Scene { name = active };

        /// <summary>Loads at the end of the frame; a scene the host doesn't have is refused at once.</summary>
        public static void LoadScene(string sceneName)
        {
            var scene = Engine.scenes(sceneName);
            if (scene is null) Console.WriteLine($"no scene {sceneName}");
            else (next, build) = (sceneName, scene);
        }

        internal static void EndFrame()
        {
            if (build is null) return;
            foreach (var gameObject in Engine.objects.ToArray()) Engine.Kill(gameObject);
            active = next;
            Console.WriteLine($"scene {active}");
            var scene = build;
            build = null;
            scene();
        }
    }
}
