using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The engine stand-in's state is static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Plays the game through the example's host, with its commands, as a player would.</summary>
public class GameTests
{
    readonly StringWriter output = new StringWriter();
    readonly Host host;

    public GameTests()
    {
        // Redirected before the host is built, so even its first lines land in this test's writer.
        Console.SetOut(output);
        Time.timeScale = 1;
        // Only lets go of a held button; a pending press is not cleared by this call.
        Input.SetMouseButton(false);
        PlayerPrefs.DeleteAll();
        host = new Host();
    }

    void Run(params string[] lines)
    {
        foreach (var line in lines) host.Run(line);
    }

    /// <summary>
    /// LoadScene only records the scene, which is built at the end of a frame, so a zero-length
    /// frame is run to build it now.
    /// </summary>
    static void Level(int number)
    {
        SceneManager.LoadScene("Level" + number);
        Engine.Frame(0);
    }

    /// <summary>
    /// The latest object with that name, or null once all are gone; tests use null to see that
    /// something was destroyed.
    /// </summary>
    static GameObject Find(string name) => Engine.objects.LastOrDefault(o => o.name == name);
    static int Count(string name) => Engine.objects.Count(o => o.name == name);
    /// <summary>
    /// Counts printed lines starting with the prefix; a trailing space in a prefix keeps longer
    /// names that begin the same way from counting.
    /// </summary>
    int Said(string line) => output.ToString().Split('\n').Count(l => l.StartsWith(line));
    static string Scene => SceneManager.GetActiveScene().name;

    [Fact]
    public void MenuPanelsSwapAndClick()
    {
        PlayerPrefs.SetFloat("SoundsVolume", 0.4f);
        (string button, string panel)[] steps = { ("Settings", "SettingsPanel"), ("Back", "MainPanel"), ("About", "AboutPanel"), ("Back", "MainPanel") };
        foreach (var (button, panel) in steps)
        {
            Run("click " + button);
            // After each click exactly one of the three panels is active.
            Assert.Equal(new[] { panel }, new[] { "MainPanel", "SettingsPanel", "AboutPanel" }.Where(p => Find(p).activeSelf));
        }
        // One ButtonClick per step, played at the saved sounds volume.
        Assert.Equal(4, Said("sound ButtonClick volume 0.4 "));
    }

    [Fact]
    public void MenuVolumesFadeInThenFollowTheSliders()
    {
        PlayerPrefs.SetFloat("SoundsVolume", 0.6f);
        PlayerPrefs.SetFloat("MusicVolume", 0.4f);
        // Halfway through the fade-in: Music is near half of 0.4 and Ambience near half of 0.6, so
        // Ambience follows the sounds volume.
        Run("wait 0.25");
        Assert.InRange(Find("Music").GetComponent<AudioSource>().volume, 0.18f, 0.22f);
        Assert.InRange(Find("Ambience").GetComponent<AudioSource>().volume, 0.27f, 0.33f);
        // Play clicked during the fade-in does nothing: no scene load and not even a click sound.
        Run("click Play", "wait 1.5");
        Assert.Equal("Menu", Scene);
        Assert.Equal(0, Said("sound"));
        Run("click Settings", "slider music 0.9", "slider sounds 0.1", "wait 0.1");
        Assert.Equal(0.9f, Find("Music").GetComponent<AudioSource>().volume);
        Assert.Equal(0.1f, Find("Ambience").GetComponent<AudioSource>().volume);
    }

    [Theory]
    [InlineData(0, "Level1")]
    [InlineData(7, "Level7")]
    public void MenuPlaySavesTheVolumesAndLoadsTheSavedLevel(int saved, string level)
    {
        if (saved > 0) PlayerPrefs.SetInt("LastLevelCompleted", saved);
        // Waiting 0.6 s lets the fade-in finish first.
        Run("wait 0.6", "click Settings", "slider sounds 0.7", "slider music 0.2", "click Back", "click Play");
        Assert.Equal(0.7f, PlayerPrefs.GetFloat("SoundsVolume", 0));
        Assert.Equal(0.2f, PlayerPrefs.GetFloat("MusicVolume", 0));
        // Play saves both slider values and starts the fade-out; the level loads between 0.9 s and
        // 1.1 s later, exactly once.
        Assert.True(Find("FadeOut").activeSelf);
        Run("wait 0.9");
        Assert.Equal("Menu", Scene);
        Run("wait 0.2");
        Assert.Equal(level, Scene);
        Assert.Equal(1, Said("scene " + level));
    }

    [Fact]
    public void UnknownLevelIsRefusedAndTheMenuStays()
    {
        // With nothing saved Play loads Level1, otherwise "Level" plus the saved number; Level13
        // doesn't exist, so it is refused.
        PlayerPrefs.SetInt("LastLevelCompleted", 13);
        Run("wait 0.6", "click Play", "wait 1.2");
        Assert.Equal(1, Said("no scene Level13"));
        Assert.Equal("Menu", Scene);
    }

    [Fact]
    public void MenuExitQuits()
    {
        Run("wait 0.6", "click Exit");
        // The quit is seen through both the host's flag and the single printed line.
        Assert.True(host.Quit);
        Assert.Equal(1, Said("quit"));
    }

    [Theory]
    [InlineData(1, 1, 3)]
    [InlineData(2, 1, 1)]
    [InlineData(3, 5, 3)]
    public void ShotPushesThePlayerBackAndFiresEachWeapon(int level, int bulletsAShot, int shotsWhileHeld)
    {
        Level(level);
        // Pixel (200, 300) lies left of centre: with orthographicSize 5, x =
        // (200/800·2−1)·5·800/600 ≈ −3.3 from the camera. Bullets fly that way while the player is
        // pushed right.
        Run("mouse 200 300", "wait 0.1", "down", "wait 0.05");
        var player = Find("Player");
        Assert.True(player.GetComponent<Rigidbody2D>().velocity.x > 1.5f);
        var bullets = Engine.objects.Where(o => o.name == "Bullet").Select(o => o.GetComponent<Rigidbody2D>()).ToList();
        Assert.Equal(bulletsAShot, bullets.Count);
        Assert.All(bullets, bullet => Assert.True(bullet.velocity.x < -30));
        if (bulletsAShot == 1)
            Assert.True(Vector2.Distance(bullets[0].transform.position, player.transform.GetChild(0).position) < 2.5f);
        Assert.Equal(1, Count("ShotLight"));
        Assert.True(Find("CooldownSlider").activeSelf);
        float cooldown = Find("CooldownSlider").GetComponent<Slider>().value;
        Run("wait 0.1");
        // In 0.1 s the cooldown slider drops by at least 0.4 but not to zero.
        Assert.InRange(Find("CooldownSlider").GetComponent<Slider>().value, 0.01f, cooldown - 0.4f);
        Run("wait 0.4");
        // Holding 0.55 s gives three shots in levels 1 and 3 but only one in level 2.
        Assert.Equal(shotsWhileHeld, Said("sound Shot "));
    }

    [Fact]
    public void ClickDuringCooldownGivesTheEmptyShotButAUIButtonGivesNothing()
    {
        Level(1);
        // The second press comes during the cooldown and gives the empty shot instead.
        Run("mouse 200 300", "down", "wait 0.05", "up", "wait 0.05", "down", "wait 0.02", "up");
        Assert.Equal(1, Said("sound Shot "));
        Assert.Equal(1, Said("sound CooldownShot "));
        // Clicks on UI buttons fire nothing, even after the cooldown has run out.
        Run("click Pause", "click Resume", "wait 0.5", "click Pause", "click Resume");
        Assert.Equal(1, Said("sound Shot "));
        Assert.Equal(1, Said("sound CooldownShot "));
        Assert.Equal(0, Count("Bullet"));
    }

    [Fact]
    public void PauseResumeRestartAndMenu()
    {
        Level(1);
        // The Escape key needs a following frame to be seen, hence the wait after it.
        foreach (var pause in new[] { new[] { "click Pause" }, new[] { "key escape", "wait 0.02" } })
        {
            Run(pause);
            Assert.Equal(0, Time.timeScale);
            Assert.True(Find("PauseMenu").activeSelf);
            Assert.False(Find("MainPanel").activeSelf);
            Run(pause[0] == "click Pause" ? new[] { "click Resume" } : pause);
            Assert.Equal(1, Time.timeScale);
            Assert.False(Find("PauseMenu").activeSelf);
            Assert.True(Find("MainPanel").activeSelf);
        }
        // Only the two button clicks play ButtonClick; Escape plays none.
        Assert.Equal(2, Said("sound ButtonClick "));
        Run("click Pause", "click Restart", "wait 0.6");
        Assert.Equal(2, Said("scene Level1"));
        Run("click Pause", "click Menu", "wait 0.6");
        Assert.Equal("Menu", Scene);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void LeavingTheAreaKillsUnlessAnotherTilemapHoldsThePlayer(bool secondTilemap)
    {
        Level(1);
        if (secondTilemap)
        {
            // A trigger box spanning x −12..12, y −22..−6, below the level's area.
            var below = new GameObject("Tilemap", typeof(BoxCollider2D)) { tag = "Tilemap" };
            below.transform.position = new Vector3(0, -14);
            below.GetComponent<BoxCollider2D>().size = new Vector2(24, 16);
            below.GetComponent<BoxCollider2D>().isTrigger = true;
        }
        // Aiming straight up pushes the player down for a second, to below y −8.5.
        Run("mouse 400 600", "down", "wait 1", "up", "wait 1.2");
        Assert.True(Find("Player").transform.position.y < -8.5f);
        Run("wait 1.5");
        Assert.Equal(secondTilemap ? 0 : 1, Said("sound Death "));
        Assert.Equal(secondTilemap ? 1 : 2, Said("scene Level1"));
    }

    [Theory]
    [InlineData(4, 5, "Level5", false)]
    [InlineData(12, 1, "Menu", false)]
    [InlineData(4, 5, "Level5", true)]
    public void StarSavesProgressAndLoadsTheNextLevel(int level, int progress, string next, bool replayed)
    {
        Level(level);
        // Progress is set to this level, so the star raises it by one, or back to 1 after level
        // 12, whose next scene is the menu.
        PlayerPrefs.SetInt("LastLevelCompleted", level);
        // Restarting in the second before the next level loads replays a completed level.
        if (replayed) Run("mouse 600 300", "down", "wait 0.5", "up", "wait 1", "click Pause", "click Restart", "wait 0.6");
        Run("mouse 600 300", "down", "wait 0.5", "up", "wait 1.5");
        Assert.Equal(replayed ? 2 : 1, Said("sound StarCollect "));
        Assert.Null(Find("Star"));
        // A replay collects the star again but doesn't raise progress twice.
        Assert.Equal(progress, PlayerPrefs.GetInt("LastLevelCompleted", 0));
        // Substring(5) drops "Level"; the level is still shown 1.5 s after the star, and the next
        // loads by 3 s.
        Assert.Equal(level, int.Parse(Scene.Substring(5)));
        Run("wait 1.5");
        Assert.Equal(next, Scene);
    }

    [Fact]
    public void BulletsSmashTheCrateHitWallsAndGoFarAway()
    {
        Level(1);
        Run("mouse 600 300", "down", "wait 0.02", "up", "wait 0.3");
        Assert.Null(Find("Crate"));
        // The debris appears where the smashed crate was.
        Assert.Equal(new Vector3(6, 0), Find("CrateDebris").transform.position);
        Assert.Equal(1, Said("sound Crash "));
        Run("mouse 400 600", "down", "wait 0.02", "up", "wait 0.3");
        Assert.NotNull(Find("Wall"));
        // Two hits so far, the crate's and the wall's; the wall stays.
        Assert.Equal(2, Count("HitEffect"));
        Assert.Equal(2, Said("sound Hit "));
        Assert.Equal(0, Count("Bullet"));
        // Aimed left at nothing, the bullet still flies after 0.47 s and is gone by 0.67 s without
        // any Hit.
        Run("mouse 0 300", "down", "wait 0.02", "up", "wait 0.45");
        Assert.Equal(1, Count("Bullet"));
        Run("wait 0.2");
        Assert.Equal(0, Count("Bullet"));
        Assert.Equal(2, Said("sound Hit "));
    }

    [Fact]
    public void ShotLightFadesAndGoes()
    {
        Level(1);
        Run("down", "wait 0.02", "up", "wait 0.25");
        // Fired at the aim left by earlier commands; the light is still bright after about a
        // quarter second and gone by 0.57 s.
        Assert.InRange(Find("ShotLight").GetComponent<Light2D>().intensity, 0.8f, 1.3f);
        Run("wait 0.3");
        Assert.Null(Find("ShotLight"));
    }

    [Fact]
    public void PlatformCyclesAndCarriesThePlayer()
    {
        Level(1);
        var platform = Find("Platform").transform;
        // Out for 5 s, waits 2 s, back for 5 s, waits 2 s: seen every 3.5 s from 2.5 s on.
        foreach (var (wait, x) in new[] { ("wait 2.5", 1), ("wait 3.5", 4), ("wait 3.5", 1), ("wait 3.5", -2), ("wait 3.5", 1) })
        {
            Run(wait);
            // From x −2 to 4 at 1.2 units/s, so mid-run (1) at 2.5 s, resting at 4 at 6 s, mid-run
            // at 9.5 s, resting at −2 at 13 s and mid-run again at 16.5 s.
            Assert.InRange(platform.position.x, x - 0.1f, x + 0.1f);
        }
        Run("mouse 400 600", "down", "wait 0.02", "up", "wait 1");
        var player = Find("Player").transform;
        float start = player.position.x;
        Run("wait 1");
        // Landed during the outward run, the player moves with the platform's 1.2 units/s.
        Assert.InRange(player.position.x - start, 1.1f, 1.3f);
    }

    [Theory]
    [InlineData(1, "down", "wait 0.1")]
    [InlineData(2, "down", "wait 0.1")]
    [InlineData(3, "mouse 400 600", "down", "wait 0.02", "up", "wait 4")]
    [InlineData(4, "mouse 600 300", "down", "wait 0.3")]
    public void HintStaysUntilItsStepIsDone(int level, params string[] step)
    {
        Level(level);
        Run("wait 0.5");
        Assert.NotNull(Find("HintText"));
        // Half a second in, the hint is still up and the animated text isn't shown.
        Assert.False(Find("TextWithAnimation").activeSelf);
        Run(step);
        Assert.Null(Find("HintText"));
        Assert.True(Find("TextWithAnimation").activeSelf);
    }

    [Fact]
    public void TouchingTheWallPlaysTheWallHit()
    {
        Level(1);
        // Aimed down, so the player is pushed up; the wall is reached between 0.82 s and 1.82 s.
        Run("mouse 400 0", "down", "wait 0.02", "up", "wait 0.8");
        Assert.Equal(0, Said("sound WallHit "));
        Run("wait 1");
        Assert.Equal(1, Said("sound WallHit "));
    }
}
