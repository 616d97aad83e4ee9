/*
 * Drives a 2D player that moves by the recoil of its own shots: each live frame it aims at the
 * mouse, fires according to weaponType, damps the Rigidbody2D velocity and eases the camera toward
 * the player. Shoot sets the cooldown that Update counts down and pushes the body opposite the
 * aim. Trigger callbacks end play: leaving all Tilemap-tagged colliders sets is_dead, touching a
 * Star sets is_completed. Update then swaps input handling for a shrink-and-spin or sway-and-zoom
 * animation while a coroutine loads a scene through LoadSceneWithFadeOut. Pause, Resume, Menu and
 * Restart switch panels and Time.timeScale, which also gates every timer here.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PlayerController : MonoBehaviour
{
    [SerializeField] private Slider CooldownSlider;
    [SerializeField] private WeaponType weaponType;

    /// <summary>
    /// One value scales the recoil impulse (SHOOT_POWER / 10), the bullet speed (SHOOT_POWER * 2.5)
    /// and the camera follow speed (through its fourth root).
    /// </summary>
    [Range(0, 100)]
    [SerializeField] private int SHOOT_POWER = 1;

    /// <summary>
    /// Seconds between shots, and the divisor that turns cooldown into the slider's fill.
    /// </summary>
    [Range(0, 10)]
    [SerializeField] private float RELOAD_COOLDOWN = 0.2f;

    /// <summary>
    /// Set to RELOAD_COOLDOWN by Shoot and lowered by deltaTime every live frame with no floor, so
    /// it goes negative. A shot needs it below zero.
    /// </summary>
    private float cooldown;

    [SerializeField] private AudioSource Music;
    [SerializeField] private GameObject MainPanel, PauseMenu;
    [SerializeField] private ButtonController PauseButton, ResumeButton, RestartButton, MenuButton;
    [SerializeField] private AudioSource ButtonClickSound;
    /// <summary>
    /// Shared material whose _Switch float is set to 1 by each shot and back to 0 by Start, death,
    /// completion and the late-cooldown branch.
    /// </summary>
    [SerializeField] private Material ShakeMaterial;
    [SerializeField] private GameObject FadeOut;
    [SerializeField] private GameObject StarCollectPrefab;

    [SerializeField] private GameObject CooldownShotSound, WallHitSound,
        DeathSound, StarCollectSound;

    [Header("Bullet")]
    [SerializeField] private GameObject BulletPrefab;
    [SerializeField] private GameObject ShotLightPrefab;
    [SerializeField] private GameObject ShotSound;

    private Camera cachedCamera;
    private GameObject cachedCameraGO;
    private Rigidbody2D rb;
    private bool is_dead;
    private bool is_completed;
    private float angleCompleted;
    private float timeCompleted;
    private Vector3 previous_frame_mouse_pos;
    /// <summary>
    /// Smoothed camera target with z held at -10. Shake offsets are added only when writing the
    /// camera position, so they never build up here.
    /// </summary>
    private Vector3 camera_expected_position;
    private const float SHAKE_POWER = 0.01f;
    /// <summary>
    /// Scaled seconds since Start, so it stops while timeScale is 0. It drives the music fade-in
    /// and the completion sway.
    /// </summary>
    private float time;
    private float sound_volume, music_volume;
    private bool dead_clockwise = true;

    void Start()
    {
        PauseMenu.SetActive(false);
        MainPanel.SetActive(true);
        // timeScale is global and survives scene loads, so each scene start resets it in case it
        // was left at 0.
        Time.timeScale = 1;

        // These multiply the volume each spawned sound prefab already has. 0.5 is used when the
        // preference was never saved.
        sound_volume = PlayerPrefs.GetFloat("SoundsVolume", 0.5f);
        music_volume = PlayerPrefs.GetFloat("MusicVolume", 0.5f);

        cachedCamera = Camera.main;
        cachedCameraGO = cachedCamera.gameObject;
        rb = GetComponent<Rigidbody2D>();
        previous_frame_mouse_pos = Input.mousePosition;

        ShakeMaterial.SetFloat("_Switch", 0f);
        FadeOut.SetActive(false);
        camera_expected_position = cachedCameraGO.transform.position;
    }

    void Update()
    {
        time += Time.deltaTime;
        // volume
        if (time <= 0.5f)
        {
            // Fades music in linearly over the first half second, e.g. time 0.25 gives half of
            // music_volume. Later frames leave the volume alone.
            Music.volume = music_volume * time * 2;
        }

        Vector3 cur_player_pos = new Vector3(transform.position.x, transform.position.y, -10);
        float distance = Vector3.Distance(camera_expected_position, cur_player_pos);

        // Follow speed grows with the square root of the gap and the fourth root of SHOOT_POWER: a
        // gap of 4 with SHOOT_POWER 16 gives 2 * 2 * 1.5 = 6 units per second. With SHOOT_POWER 0
        // the step is 0.
        camera_expected_position = Vector3.MoveTowards(camera_expected_position, cur_player_pos, Time.deltaTime * Mathf.Sqrt(distance) * Mathf.Pow(SHOOT_POWER, 1f / 4) * 1.5f);

        // Completion is checked before death, so if both flags are set the completion animation
        // plays.
        if (is_completed)
        {
            var rot = transform.eulerAngles;
            // Sways around the facing held at pickup rather than spinning: the sine of elapsed
            // time swings the angle up to 360 degrees each way, with dead_clockwise choosing the
            // sign.
            transform.eulerAngles = new Vector3(rot.x, rot.y, angleCompleted + Mathf.Sin(time - timeCompleted) * 360 * (dead_clockwise ? 1 : -1));
            // Zooms in by a quarter of the current size per second, which slows as it shrinks, and
            // stops at 1. For example, size 5 at deltaTime 0.02 loses 0.025.
            cachedCamera.orthographicSize = Mathf.Max(cachedCamera.orthographicSize - Time.deltaTime * (cachedCamera.orthographicSize / 4), 1f);
            cachedCameraGO.transform.position = camera_expected_position;
        }
        else if (is_dead)
        {
            var scale = transform.localScale;
            // Each frame removes the fraction deltaTime of the current scale, so it shrinks
            // smoothly toward zero, and the clamp keeps a long frame from making it negative.
            transform.localScale = new Vector3(Mathf.Max(scale.x - Time.deltaTime * scale.x, 0), Mathf.Max(scale.y - Time.deltaTime * scale.y, 0), 1f);

            var eulerAngles = transform.eulerAngles;
            // Spins at 180 degrees per second in the direction last recorded in dead_clockwise.
            transform.eulerAngles = new Vector3(eulerAngles.x, eulerAngles.y, eulerAngles.z + Time.deltaTime * 180 * (dead_clockwise ? 1 : -1));
            cachedCameraGO.transform.position = camera_expected_position;
        }
        else
        {
            // Escape toggles whichever panel is showing, like Pause and Resume but without the
            // click sound.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                if (MainPanel.activeSelf)
                {
                    Time.timeScale = 0;
                    PauseMenu.SetActive(true);
                    MainPanel.SetActive(false);
                }
                else
                {
                    PauseMenu.SetActive(false);
                    MainPanel.SetActive(true);
                    Time.timeScale = 1;
                }
            }

            if (cooldown > 0)
            {
                // Fill runs from 1 just after a shot down toward 0 as the shot comes ready.
                CooldownSlider.value = cooldown / RELOAD_COOLDOWN;
                CooldownSlider.gameObject.SetActive(true);
            }
            else
            {
                CooldownSlider.value = 0;
                CooldownSlider.gameObject.SetActive(false);
            }

            var pos = Input.mousePosition;
            Vector3 direction = cachedCamera.ScreenToWorldPoint(pos) - transform.position;
            // Zeroing z keeps the aim in the 2D plane before normalizing.
            direction.z = 0;
            Vector2 direction_normalized = direction.normalized;


            float angle = Mathf.Atan2(direction_normalized.y, direction_normalized.x) * Mathf.Rad2Deg;

            // Only when the mouse moved. The facing here is still last frame's, since rotation is
            // applied below, so the sign compares old facing with new aim.
            if (pos != previous_frame_mouse_pos)
            {
                // It only decides which way the death and completion spins turn.
                dead_clockwise = Mathf.DeltaAngle(transform.eulerAngles.z, angle) >= 0;
            }

            if (MainPanel.activeSelf)
            {
                // While paused the player keeps its facing.
                transform.rotation = Quaternion.Euler(0, 0, angle);
            }

            // Lowered before the weapon check, so a shot can fire on the first frame the cooldown
            // crosses zero.
            cooldown -= Time.deltaTime;

            // HoldShoot and MultipleHoldShoot fire while the button is held, SingleShoot only on
            // the press frame. MultipleHoldShoot fires five bullets from the first five children.
            switch (weaponType)
            {
                case WeaponType.HoldShoot:
                    // Each case has three outcomes: fire and offset the camera by up to
                    // SHAKE_POWER per axis; once cooldown is below RELOAD_COOLDOWN - 0.3, clear
                    // the shake material and recenter; otherwise only recenter. The last two also
                    // play the empty-click sound on a click.
                    if (Input.GetMouseButton(0) && cooldown < 0)
                    {
                        Shoot(direction_normalized, 1);

                        cachedCameraGO.transform.position = camera_expected_position + new Vector3(UnityEngine.Random.Range(-SHAKE_POWER, SHAKE_POWER), UnityEngine.Random.Range(-SHAKE_POWER, SHAKE_POWER));
                    }
                    else if (cooldown < RELOAD_COOLDOWN - 0.3f)
                    {
                        // The IsPressed and MainPanel checks keep a click on a menu button from
                        // also playing the empty-click sound.
                        if (Input.GetMouseButtonDown(0) &&
                            !PauseButton.IsPressed &&
                            !ResumeButton.IsPressed &&
                            !RestartButton.IsPressed &&
                            !MenuButton.IsPressed &&
                            MainPanel.activeSelf)
                        {
                            Instantiate(CooldownShotSound).GetComponent<AudioSource>().volume *= sound_volume;
                        }
                        ShakeMaterial.SetFloat("_Switch", 0f);
                        cachedCameraGO.transform.position = camera_expected_position;
                    }
                    else
                    {
                        if (Input.GetMouseButtonDown(0) &&
                            !PauseButton.IsPressed &&
                            !ResumeButton.IsPressed &&
                            !RestartButton.IsPressed &&
                            !MenuButton.IsPressed &&
                            MainPanel.activeSelf)
                        {
                            Instantiate(CooldownShotSound).GetComponent<AudioSource>().volume *= sound_volume;
                        }
                        cachedCameraGO.transform.position = camera_expected_position;
                    }
                    break;
                case WeaponType.SingleShoot:
                    if (Input.GetMouseButtonDown(0) && cooldown < 0)
                    {
                        Shoot(direction_normalized, 1);

                        cachedCameraGO.transform.position = camera_expected_position + new Vector3(UnityEngine.Random.Range(-SHAKE_POWER, SHAKE_POWER), UnityEngine.Random.Range(-SHAKE_POWER, SHAKE_POWER));
                    }
                    else if (cooldown < RELOAD_COOLDOWN - 0.3f)
                    {
                        if (Input.GetMouseButtonDown(0) &&
                            !PauseButton.IsPressed &&
                            !ResumeButton.IsPressed &&
                            !RestartButton.IsPressed &&
                            !MenuButton.IsPressed &&
                            MainPanel.activeSelf)
                        {
                            Instantiate(CooldownShotSound).GetComponent<AudioSource>().volume *= sound_volume;
                        }
                        ShakeMaterial.SetFloat("_Switch", 0f);
                        cachedCameraGO.transform.position = camera_expected_position;
                    }
                    else
                    {
                        if (Input.GetMouseButtonDown(0) &&
                            !PauseButton.IsPressed &&
                            !ResumeButton.IsPressed &&
                            !RestartButton.IsPressed &&
                            !MenuButton.IsPressed &&
                            MainPanel.activeSelf)
                        {
                            Instantiate(CooldownShotSound).GetComponent<AudioSource>().volume *= sound_volume;
                        }
                        cachedCameraGO.transform.position = camera_expected_position;
                    }
                    break;
                case WeaponType.MultipleHoldShoot:
                    if (Input.GetMouseButton(0) && cooldown < 0)
                    {
                        Shoot(direction_normalized, 5);

                        cachedCameraGO.transform.position = camera_expected_position + new Vector3(UnityEngine.Random.Range(-SHAKE_POWER, SHAKE_POWER), UnityEngine.Random.Range(-SHAKE_POWER, SHAKE_POWER));
                    }
                    else if (cooldown < RELOAD_COOLDOWN - 0.3f)
                    {
                        if (Input.GetMouseButtonDown(0) &&
                            !PauseButton.IsPressed &&
                            !ResumeButton.IsPressed &&
                            !RestartButton.IsPressed &&
                            !MenuButton.IsPressed &&
                            MainPanel.activeSelf)
                        {
                            Instantiate(CooldownShotSound).GetComponent<AudioSource>().volume *= sound_volume;
                        }
                        ShakeMaterial.SetFloat("_Switch", 0f);
                        cachedCameraGO.transform.position = camera_expected_position;
                    }
                    else
                    {
                        if (Input.GetMouseButtonDown(0) &&
                            !PauseButton.IsPressed &&
                            !ResumeButton.IsPressed &&
                            !RestartButton.IsPressed &&
                            !MenuButton.IsPressed &&
                            MainPanel.activeSelf)
                        {
                            Instantiate(CooldownShotSound).GetComponent<AudioSource>().volume *= sound_volume;
                        }
                        cachedCameraGO.transform.position = camera_expected_position;
                    }
                    break;
            }

            // Per axis, speed drops by deltaTime * 0.35 * (|v| + 0.7), clamped at 0 with its sign
            // kept; at v = 2 and deltaTime 0.02 it loses 0.0189. The 0.7 term lets slow motion
            // reach a full stop instead of only decaying.
            Vector2 velocity = rb.velocity;
            float velocity_x = Mathf.Max(Mathf.Abs(velocity.x) - Time.deltaTime * 0.35f * (Mathf.Abs(velocity.x) + 0.7f), 0) * Mathf.Sign(velocity.x);
            float velocity_y = Mathf.Max(Mathf.Abs(velocity.y) - Time.deltaTime * 0.35f * (Mathf.Abs(velocity.y) + 0.7f), 0) * Mathf.Sign(velocity.y);

            rb.velocity = new Vector2(velocity_x, velocity_y);

            previous_frame_mouse_pos = pos;
        }
    }

    /// <summary>
    /// Waits 0.6 scaled seconds so the shrink animation shows, then reloads the current scene.
    /// </summary>
    IEnumerator Death()
    {
        yield return new WaitForSeconds(0.6f);

        LoadSceneWithFadeOut(SceneManager.GetActiveScene().name);
    }

    /// <summary>
    /// Used after the final level; waits one scaled second for the completion animation.
    /// </summary>
    IEnumerator GoToMenu()
    {
        yield return new WaitForSeconds(1);

        LoadSceneWithFadeOut("Menu");
    }

    /// <summary>
    /// Returns without firing or starting the cooldown while any UI button is pressed, so a menu
    /// click never shoots.
    /// </summary>
    private void Shoot(Vector3 direction, int count)
    {
        if (PauseButton.IsPressed ||
            ResumeButton.IsPressed ||
            RestartButton.IsPressed ||
            MenuButton.IsPressed)
        {
            return;
        }

        ShakeMaterial.SetFloat("_Switch", 1);
        Instantiate(ShotSound).GetComponent<AudioSource>().volume *= sound_volume;
        cooldown = RELOAD_COOLDOWN;

        // The impulse is opposite the aim with magnitude SHOOT_POWER / 10, e.g. 1 for SHOOT_POWER
        // 10.
        rb.AddForce(-direction * SHOOT_POWER / 10, ForceMode2D.Impulse);

        // Shoot
        if (count > 1)
        {
            // Each bullet flies outward from the player's center through child i, so the
            // children's layout sets the spread; the player needs at least count children.
            for (int i = 0; i < count; i++)
            {
                Vector3 pos = transform.GetChild(i).transform.position;
                Vector3 direct = (pos - transform.position);
                direct.z = 0;
                Vector3 dn = direct.normalized;
                var gameobj = Instantiate(BulletPrefab, pos, transform.rotation);
                gameobj.GetComponent<BulletController>().Player = transform;

                gameobj.GetComponent<Rigidbody2D>().velocity = dn * SHOOT_POWER * 2.5f;
            }
        }
        else
        {
            // A single bullet leaves from child 0 along the aim itself.
            var pos_default = transform.GetChild(0).transform.position;
            var gameobj_default = Instantiate(BulletPrefab, pos_default, transform.rotation);
            gameobj_default.GetComponent<BulletController>().Player = transform;

            gameobj_default.GetComponent<Rigidbody2D>().velocity = direction * SHOOT_POWER * 2.5f;
        }

        // (count - 1) / 2 picks the middle child: 2 for five bullets, 0 for one.
        Vector3 shot_light_pos = transform.GetChild((count - 1) / 2).transform.position;
        Instantiate(ShotLightPrefab, shot_light_pos, Quaternion.identity);
    }

    /// <summary>
    /// Runs when the body leaves one Tilemap-tagged collider; death follows only if its
    /// CircleCollider2D overlaps no other Tilemap-tagged collider, so crossing between adjoining
    /// tilemaps is allowed.
    /// </summary>
    private void OnTriggerExit2D(Collider2D coll)
    {
        if (coll.gameObject.CompareTag("Tilemap"))
        {
            List<Collider2D> colliders = new List<Collider2D>();
            bool collide_with_tilemap = false;
            var circle_collider2D = GetComponent<CircleCollider2D>();

            if (circle_collider2D.OverlapCollider(new ContactFilter2D().NoFilter(), colliders) > 0)
            {
                foreach (var collider in colliders)
                {
                    // Stops at the first match; without the break a later collider with another
                    // tag would overwrite true.
                    collide_with_tilemap = collider.CompareTag("Tilemap");
                    if (collide_with_tilemap)
                    {
                        break;
                    }
                }
            }

            if (!collide_with_tilemap)
            {
                // is_dead keeps a second exit from starting another death sequence.
                if (!is_dead)
                {
                    Instantiate(DeathSound).GetComponent<AudioSource>().volume *= sound_volume;
                    is_dead = true;
                    rb.velocity = Vector2.zero;
                    CooldownSlider.gameObject.SetActive(false);
                    ShakeMaterial.SetFloat("_Switch", 0f);
                    StartCoroutine(Death());
                }
            }
        }
    }

    /// <summary>
    /// WaitForSeconds runs on scaled time, so the load happens only once timeScale is above 0; Menu
    /// and Restart call Resume first for this reason.
    /// </summary>
    private void LoadSceneWithFadeOut(string scene_name)
    {
        FadeOut.SetActive(true);
        IEnumerator inner()
        {
            yield return new WaitForSeconds(0.5f);

            SceneManager.LoadScene(scene_name);
        }

        StartCoroutine(inner());
    }

    private void OnTriggerStay2D(Collider2D coll)
    {
        // The star is destroyed in the same call, so each star completes the level once.
        if (coll.gameObject.CompareTag("Star"))
        {
            Instantiate(StarCollectSound).GetComponent<AudioSource>().volume *= sound_volume;
            timeCompleted = time;
            angleCompleted = transform.eulerAngles.z;
            ShakeMaterial.SetFloat("_Switch", 0f);
            is_completed = true;
            rb.velocity = Vector2.zero;
            CooldownSlider.gameObject.SetActive(false);
            Instantiate(StarCollectPrefab, coll.gameObject.transform.position, Quaternion.identity);
            Destroy(coll.gameObject);

            // Scene names are read as a five-character prefix plus a number: Level3 stores 4 and
            // loads Level4 after one second plus the 0.5 s fade. Level12 stores 1 and returns to
            // the menu.
            string active_scene = SceneManager.GetActiveScene().name;
            if (active_scene == "Level12")
            {
                PlayerPrefs.SetInt("LastLevelCompleted", 1);
                StartCoroutine(GoToMenu());
            }
            else
            {
                // Progress is derived from the scene number, so replaying an already completed
                // level doesn't raise it.
                PlayerPrefs.SetInt("LastLevelCompleted", int.Parse(active_scene.Substring(5)) + 1);

                IEnumerator GoToNextLevel()
                {
                    yield return new WaitForSeconds(1);

                    string scene_name_to_change = active_scene.Substring(0, 5) + ((int.Parse(active_scene.Substring(5, active_scene.Length - 5)) + 1).ToString());

                    LoadSceneWithFadeOut(scene_name_to_change);
                }

                StartCoroutine(GoToNextLevel());
            }
        }
    }

    /// <summary>
    /// Every collision plays the wall-hit sound, whatever it hits.
    /// </summary>
    private void OnCollisionEnter2D(Collision2D collision)
    {
        Instantiate(WallHitSound).GetComponent<AudioSource>().volume *= sound_volume;
    }

    /// <summary>
    /// Pitch varies between 0.9 and 1.1 so repeated clicks sound less alike. timeScale 0 also
    /// freezes cooldown, time and the coroutine waits.
    /// </summary>
    public void Pause()
    {
        var source = Instantiate(ButtonClickSound).GetComponent<AudioSource>();
        source.volume *= sound_volume;
        source.pitch = UnityEngine.Random.Range(0.9f, 1.1f);

        Time.timeScale = 0;
        PauseMenu.SetActive(true);
        MainPanel.SetActive(false);
    }

    public void Resume()
    {
        var source = Instantiate(ButtonClickSound).GetComponent<AudioSource>();
        source.volume *= sound_volume;
        source.pitch = UnityEngine.Random.Range(0.9f, 1.1f);

        PauseMenu.SetActive(false);
        MainPanel.SetActive(true);
        Time.timeScale = 1;
    }

    /// <summary>
    /// Resume restores timeScale 1 first so the fade's wait can finish.
    /// </summary>
    public void Menu()
    {
        Resume();

        LoadSceneWithFadeOut("Menu");
    }

    public void Restart()
    {
        Resume();

        LoadSceneWithFadeOut(SceneManager.GetActiveScene().name);
    }
}

enum Direction
{
    Horizontal,
    Vertical
}
/// <summary>
/// Read by Update to choose how the mouse button fires.
/// </summary>
enum WeaponType
{
    HoldShoot,
    SingleShoot,
    MultipleHoldShoot
}
enum HintType
{
    PointAndShoot,
    Pistol,
    MovingContraptions,
    Boxes
}
