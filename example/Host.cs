// Does Unity's part for the example: builds each scene's objects in code, fills the scripts'
// serialized fields by name as Unity's loader does, and plays them from typed commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static System.FormattableString;

public class Host
{
    /// <summary>
    /// One frame of a 60-frame second; Engine.Frame multiplies it by Time.timeScale, so at time
    /// scale 0 frames still run but game time stays put.
    /// </summary>
    const float FrameTime = 1 / 60f;
    /// <summary>The current scene's buttons and what a click on each runs.</summary>
    readonly Dictionary<GameObject, Action> clicks = new Dictionary<GameObject, Action>();

    /// <summary>
    /// Set once Application.quitting fires; wait then stops stepping frames and Program.cs stops
    /// reading commands.
    /// </summary>
    public bool Quit { get; private set; }

    /// <summary>Starts in the Menu.</summary>
    public Host()
    {
        Engine.scenes = Scene;
        Application.quitting += () => Quit = true;
        SceneManager.LoadScene("Menu");
        // A zero-second frame, so no game time passes before the first command.
        Engine.Frame(0);
    }

    /// <summary>
    /// Every word after the first is parsed as a float, NaN when it isn't a number, so the guards
    /// below can check counts and finiteness. A line that no guard accepts, a blank one included,
    /// is printed back and does nothing. For example, "slider sounds 0.3" gives numbers [NaN, 0.3].
    /// </summary>
    public void Run(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        float[] numbers = words.Skip(1).Select(word =>
            float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out float n) ? n : float.NaN).ToArray();
        switch (words.FirstOrDefault())
        {
            case "wait" when numbers.Length == 1 && numbers[0] >= 0:
                // "wait 0.5" runs 30 frames and "wait 0" runs none; the bound is checked again on
                // each pass, so a quit stops the wait midway.
                for (int i = 0; i < Math.Round(numbers[0] * 60) && !Quit; i++) Engine.Frame(FrameTime);
                break;
            case "mouse" when numbers.Length == 2 && numbers.All(float.IsFinite):
                // No frame runs for mouse, down, up or key; scripts see the change only in a later
                // frame run by wait or click.
                Input.mousePosition = new Vector3(numbers[0], numbers[1]);
                break;
            case "down" when words.Length == 1:
                Input.SetMouseButton(true);
                break;
            case "up" when words.Length == 1:
                Input.SetMouseButton(false);
                break;
            case "key" when words.Length == 2 && words[1] == "escape":
                Input.PressKey(KeyCode.Escape);
                break;
            case "click" when words.Length == 2:
                Click(words[1]);
                break;
            // numbers[1] is the third word, and the parse of the name is unused. The first active
            // object with that name must carry a Slider.
            case "slider" when words.Length == 3 && float.IsFinite(numbers[1]):
                var slider = Engine.objects.FirstOrDefault(o => o.name == words[1] && o.activeInHierarchy)?.GetComponent<Slider>();
                if (slider is null) Console.WriteLine($"no slider {words[1]} shown");
                else slider.value = numbers[1];
                break;
            case "show" when words.Length == 1:
                Show();
                break;
            default:
                Console.WriteLine($"can't read: {line}");
                break;
        }
    }

    /// <summary>The mouse button and the pointer go down on the button in one frame; in the next they go up and the click runs.</summary>
    void Click(string name)
    {
        // The first active button with the name wins. The menu has a Back on both the settings and
        // about panels, so with only one of those panels active, that panel's Back runs.
        var button = clicks.Keys.FirstOrDefault(b => b.name == name && b.activeInHierarchy);
        if (button is null)
        {
            Console.WriteLine($"no button {name} shown");
            return;
        }
        Input.SetMouseButton(true);
        // Menu buttons carry only a Transform, so GetComponent gives null and ?. skips the call;
        // level buttons carry a ButtonController.
        button.GetComponent<IPointerDownHandler>()?.OnPointerDown(new PointerEventData());
        Engine.Frame(FrameTime);
        Input.SetMouseButton(false);
        button.GetComponent<IPointerUpHandler>()?.OnPointerUp(new PointerEventData());
        // The action runs after the release, and one more frame then lets the scripts it changed
        // Start and Update before the next command.
        clicks[button]();
        Engine.Frame(FrameTime);
    }

    /// <summary>
    /// Numbers use the invariant culture with at most two decimals, or one for rotation, so 3.14159
    /// prints as 3.14. Prefabs are out of Engine.objects and are not listed.
    /// </summary>
    void Show()
    {
        Console.WriteLine(Invariant($"scene {SceneManager.GetActiveScene().name} time-scale {Time.timeScale}"));
        foreach (var o in Engine.objects)
        {
            var p = o.transform.position;
            var line = Invariant($"{o.name} {(o.activeInHierarchy ? "active" : "inactive")} at {p.x:0.##} {p.y:0.##} rot {o.transform.eulerAngles.z:0.#}");
            if (o.GetComponent<Rigidbody2D>() is Rigidbody2D body) line += Invariant($" velocity {body.velocity.x:0.##} {body.velocity.y:0.##}");
            if (o.GetComponent<AudioSource>() is AudioSource sound) line += Invariant($" volume {sound.volume:0.##}");
            if (o.GetComponent<Slider>() is Slider slider) line += Invariant($" slider {slider.value:0.##}");
            if (o.GetComponent<Light2D>() is Light2D light) line += Invariant($" light {light.intensity:0.##}");
            if (o.GetComponent<Camera>() is Camera camera) line += Invariant($" camera size {camera.orthographicSize:0.##}");
            Console.WriteLine(line);
        }
    }

    /// <summary>
    /// Level1 to Level12 give BuildLevel with that number. With no match, FirstOrDefault yields 0,
    /// so "Level13" or any other unknown name gives null.
    /// </summary>
    Action Scene(string name)
    {
        int level = Enumerable.Range(1, 12).FirstOrDefault(n => name == "Level" + n);
        return name == "Menu" ? BuildMenu : level > 0 ? () => BuildLevel(level) : null;
    }

    void BuildMenu()
    {
        // Emptied so that Click can't find a button of the scene left behind.
        clicks.Clear();
        Place("Main Camera", "MainCamera", 0, 0, typeof(Camera)).transform.position = new Vector3(0, 0, -10);
        var menu = new GameObject("MenuManager", typeof(MenuManager)).GetComponent<MenuManager>();
        GameObject main = new GameObject("MainPanel"), settings = new GameObject("SettingsPanel"),
            about = new GameObject("AboutPanel"), fadeOut = new GameObject("FadeOut");
        fadeOut.SetActive(false);
        Button(main, "Play", menu.Play);
        Button(main, "Settings", menu.Settings);
        Button(main, "About", menu.About);
        Button(main, "Exit", menu.Exit);
        Button(settings, "Back", menu.Back);
        Button(about, "Back", menu.Back);
        // The names must match MenuManager's fields. The sliders are children of SettingsPanel, so
        // the slider command finds them only while that panel is active.
        Fill(menu, ("MainPanel", main), ("SettingsPanel", settings), ("AboutPanel", about),
            ("FadeIn", new GameObject("FadeIn")), ("FadeOut", fadeOut),
            ("SoundsVolumeSlider", Child(settings, new GameObject("sounds", typeof(Slider))).GetComponent<Slider>()),
            ("MusicVolumeSlider", Child(settings, new GameObject("music", typeof(Slider))).GetComponent<Slider>()),
            ("MusicSource", new GameObject("Music", typeof(AudioSource)).GetComponent<AudioSource>()),
            ("SoundSources", new[] { new GameObject("Ambience", typeof(AudioSource)).GetComponent<AudioSource>() }),
            ("ButtonClickSound", Sound("ButtonClick").GetComponent<AudioSource>()));
    }

    /// <summary>One layout for all twelve: the level number picks the weapon and the hint.</summary>
    void BuildLevel(int level)
    {
        clicks.Clear();
        Place("Main Camera", "MainCamera", 0, 0, typeof(Camera)).transform.position = new Vector3(0, 0, -10);
        Fill(Place("Tilemap", "Tilemap", 0, 0, typeof(BoxCollider2D)).GetComponent<BoxCollider2D>(),
            ("size", new Vector2(24, 16)), ("isTrigger", true));
        // The player's collider keeps radius 0.5. The fan puts ShotPoint0 to ShotPoint4 at
        // distance 1 and at angles from -30 to 30 degrees, with ShotPoint0 at about (0.87, -0.5).
        var player = Place("Player", "Player", 0, 0, typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(PlayerController));
        // Shot points in a fan ahead of the player, 15 degrees apart, outside its collider.
        for (int i = 0; i < 5; i++)
            Child(player, Place("ShotPoint" + i, "Untagged", (float)Math.Cos((i - 2) * Math.PI / 12), (float)Math.Sin((i - 2) * Math.PI / 12)));
        Fill(Place("Star", "Star", -6, 0, typeof(CircleCollider2D)).GetComponent<CircleCollider2D>(), ("isTrigger", true));
        // A bullet moves 0.8 a step, less than the crate and its own size together.
        var crate = Place("Crate", "Box", 6, 0, typeof(BoxCollider2D));
        // The crate spans x 5 to 7 and y -1 to 1; needed_obj holds it for hint type 3.
        Fill(crate.GetComponent<BoxCollider2D>(), ("size", new Vector2(2, 2)));
        Fill(Place("Wall", "Untagged", 0, 2.5f, typeof(BoxCollider2D)).GetComponent<BoxCollider2D>(), ("size", new Vector2(6, 1)));
        var platform = Place("Platform", "Untagged", 0, -1.5f, typeof(BoxCollider2D), typeof(MovingContraption));
        Fill(platform.GetComponent<BoxCollider2D>(), ("size", new Vector2(4, 1)), ("isTrigger", true));
        Fill(platform.GetComponent<MovingContraption>(), ("min_value", -2f), ("max_value", 4f));
        // Levels 1, 5 and 9 get hint type 0, and levels 4, 8 and 12 get type 3.
        int hint = (level - 1) % 4;
        Fill(new GameObject("Hint", typeof(HintController)).GetComponent<HintController>(),
            ("HintText", new GameObject("HintText")), ("TextWithAnimation", new GameObject("TextWithAnimation")),
            ("type", hint), ("needed_vars", new float[] { 3, 12, -8, 0 }), ("needed_obj", new[] { hint == 3 ? crate : player }));

        // Out of Engine.objects, the bullet template never updates or collides; only copies of it
        // do.
        var bullet = Engine.Prefab(new GameObject("Bullet", typeof(BulletController), typeof(Rigidbody2D), typeof(CircleCollider2D)));
        Fill(bullet.GetComponent<CircleCollider2D>(), ("radius", 0.1f));
        Fill(bullet.GetComponent<BulletController>(), ("HitPrefabs", new[] { Engine.Prefab(new GameObject("HitEffect")) }),
            ("DestroyBoxPrefab", Engine.Prefab(new GameObject("CrateDebris"))), ("BulletHitSound", Sound("Hit")), ("BoxCrashSound", Sound("Crash")));
        var shotLight = Engine.Prefab(new GameObject("ShotLight", typeof(Light2D), typeof(LightDelayDestroyController)));
        Fill(shotLight.GetComponent<Light2D>(), ("intensity", 2f));
        Fill(shotLight.GetComponent<LightDelayDestroyController>(), ("destroy_delay", 0.5f));

        GameObject main = new GameObject("MainPanel"), pause = new GameObject("PauseMenu");
        var controller = player.GetComponent<PlayerController>();
        // weaponType follows (level - 1) % 3 and the hint follows (level - 1) % 4. Since 3 and 4
        // share no factor, the twelve levels get twelve different pairs; level 7, for example, has
        // weapon 0 with hint 2. Fill turns an int into the enum type of an enum field.
        Fill(controller, ("weaponType", (level - 1) % 3), ("SHOOT_POWER", 16),
            ("CooldownSlider", Child(main, new GameObject("CooldownSlider", typeof(Slider))).GetComponent<Slider>()),
            ("Music", new GameObject("Music", typeof(AudioSource)).GetComponent<AudioSource>()), ("MainPanel", main), ("PauseMenu", pause),
            ("PauseButton", Press(main, "Pause", controller.Pause)), ("ResumeButton", Press(pause, "Resume", controller.Resume)),
            ("RestartButton", Press(pause, "Restart", controller.Restart)), ("MenuButton", Press(pause, "Menu", controller.Menu)),
            ("ButtonClickSound", Sound("ButtonClick").GetComponent<AudioSource>()), ("ShakeMaterial", new Material()),
            ("FadeOut", new GameObject("FadeOut")), ("StarCollectPrefab", Engine.Prefab(new GameObject("StarCollectEffect"))),
            ("CooldownShotSound", Sound("CooldownShot")), ("WallHitSound", Sound("WallHit")), ("DeathSound", Sound("Death")),
            ("StarCollectSound", Sound("StarCollect")), ("BulletPrefab", bullet), ("ShotLightPrefab", shotLight), ("ShotSound", Sound("Shot")));
    }

    static GameObject Place(string name, string tag, float x, float y, params Type[] components)
    {
        var placed = new GameObject(name, components) { tag = tag };
        placed.transform.position = new Vector3(x, y);
        return placed;
    }

    /// <summary>
    /// Transform.SetParent keeps the local offset, so a position set before parenting becomes the
    /// offset from the parent. ShotPoint2, placed at (1, 0), stays one unit ahead of the player as
    /// it moves and turns.
    /// </summary>
    static GameObject Child(GameObject parent, GameObject child)
    {
        child.transform.SetParent(parent.transform);
        return child;
    }

    /// <summary>
    /// Kept out of the scene; Engine.Copy prints a sound line at the frame's end each time an
    /// object with an AudioSource is copied.
    /// </summary>
    static GameObject Sound(string name) => Engine.Prefab(new GameObject(name, typeof(AudioSource)));

    /// <summary>
    /// Registering the same object again replaces its action. Two objects that share a name are
    /// both kept, and Click takes the first active one.
    /// </summary>
    GameObject Button(GameObject panel, string name, Action onClick, params Type[] components)
    {
        var button = Child(panel, new GameObject(name, components));
        clicks[button] = onClick;
        return button;
    }

    ButtonController Press(GameObject panel, string name, Action onClick) =>
        Button(panel, name, onClick, typeof(ButtonController)).GetComponent<ButtonController>();

    /// <summary>
    /// Finds each field by name among the type's instance fields, public or private, but not the
    /// private fields of a base class. An unknown name leaves field null, and SetValue then throws.
    /// Enum fields take an int through Enum.ToObject; other values are set as given.
    /// </summary>
    static void Fill(object target, params (string field, object value)[] fields)
    {
        foreach (var (name, value) in fields)
        {
            var field = target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            field.SetValue(target, field.FieldType.IsEnum ? Enum.ToObject(field.FieldType, value) : value);
        }
    }
}
