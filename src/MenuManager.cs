/*
 * Runs the main menu. At start it fades music and sounds in over about half a second, then copies
 * the two sliders into the audio sources each frame. Once Play is chosen, it activates FadeOut,
 * fades the audio out and loads the last completed level a second later. Slider values are written
 * to PlayerPrefs in Play, under the keys that are read back at start. The other buttons play a
 * click at a random pitch and switch which panel is shown.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MenuManager : MonoBehaviour
{
    [SerializeField] private GameObject MainPanel, SettingsPanel, AboutPanel;
    [SerializeField] private GameObject FadeIn, FadeOut;

    [SerializeField] private Slider SoundsVolumeSlider, MusicVolumeSlider;
    [SerializeField] private AudioSource MusicSource;
    [SerializeField] private AudioSource[] SoundSources;
    [SerializeField] private AudioSource ButtonClickSound;

    private float sounds_volume, music_volume;
    /// <summary>
    /// Starts true, so the fade-in runs first and Play is ignored until it ends.
    /// </summary>
    private bool is_starting = true;
    private bool is_loading;
    /// <summary>
    /// Shared fade factor: it counts up to just over 1 during the fade-in, then counts down from
    /// there while loading.
    /// </summary>
    private float timer;

    private void Start()
    {
        FadeIn.SetActive(true);
        MainPanel.SetActive(true);
        SettingsPanel.SetActive(false);
        AboutPanel.SetActive(false);

        sounds_volume = PlayerPrefs.GetFloat("SoundsVolume", .5f);
        music_volume = PlayerPrefs.GetFloat("MusicVolume", .5f);
        SoundsVolumeSlider.value = sounds_volume;
        MusicVolumeSlider.value = music_volume;
    }
    private void Update()
    {
        if (is_starting)
        {
            // Doubling deltaTime makes the fade-in last about half a second; e.g. at 60 fps the
            // timer passes 1 after about 30 frames.
            timer += Time.deltaTime * 2;
            MusicSource.volume = music_volume * timer;
            foreach (AudioSource audioSource in SoundSources)
            {
                audioSource.volume = sounds_volume * timer;
            }
            if (timer > 1)
            {
                is_starting = false;
                Destroy(FadeIn);
            }
        }
        else
        {
            if (is_loading)
            {
                // The timer enters this phase just above 1 and falls by one per second, matching
                // the one-second wait before the scene loads.
                timer -= Time.deltaTime;
                MusicSource.volume = music_volume * timer;
                foreach (AudioSource audioSource in SoundSources)
                {
                    audioSource.volume = sounds_volume * timer;
                }
            }
            else
            {
                // The sliders are read every frame, so volume changes are heard at once.
                sounds_volume = SoundsVolumeSlider.value;
                music_volume = MusicVolumeSlider.value;
                foreach (AudioSource audioSource in SoundSources)
                {
                    audioSource.volume = sounds_volume;
                }
                MusicSource.volume = music_volume;
            }
        }
    }
    public void Play()
    {
        if (!is_starting)
        {
            AudioSource sound = Instantiate(ButtonClickSound).GetComponent<AudioSource>();
            sound.volume *= sounds_volume;
            sound.pitch = Random.Range(0.9f, 1.1f);
            FadeOut.SetActive(true);
            is_loading = true;
            // The volumes are saved only here, so slider changes are kept only if Play is pressed.
            PlayerPrefs.SetFloat("SoundsVolume", sounds_volume);
            PlayerPrefs.SetFloat("MusicVolume", music_volume);
            StartCoroutine(LoadTheScene());
        }
    }
    private IEnumerator LoadTheScene()
    {
        yield return new WaitForSeconds(1);
        // Builds the scene name from Level plus the saved number, e.g. Level3 when
        // LastLevelCompleted is 3, or Level1 if nothing is saved.
        SceneManager.LoadScene("Level"
            + PlayerPrefs.GetInt("LastLevelCompleted", 1).ToString());
    }

    public void Back()
    {
        AudioSource sound = Instantiate(ButtonClickSound).GetComponent<AudioSource>();
        sound.volume *= sounds_volume;
        sound.pitch = Random.Range(0.9f, 1.1f);

        MainPanel.SetActive(true);
        SettingsPanel.SetActive(false);
        AboutPanel.SetActive(false);
    }
    public void Settings()
    {
        AudioSource sound = Instantiate(ButtonClickSound).GetComponent<AudioSource>();
        sound.volume *= sounds_volume;
        sound.pitch = Random.Range(0.9f, 1.1f);

        MainPanel.SetActive(false);
        SettingsPanel.SetActive(true);
        AboutPanel.SetActive(false);
    }
    public void About()
    {
        AudioSource sound = Instantiate(ButtonClickSound).GetComponent<AudioSource>();
        sound.volume *= sounds_volume;
        sound.pitch = Random.Range(0.9f, 1.1f);

        MainPanel.SetActive(false);
        SettingsPanel.SetActive(false);
        AboutPanel.SetActive(true);
    }
    public void Exit()
    {
        AudioSource sound = Instantiate(ButtonClickSound).GetComponent<AudioSource>();
        sound.volume *= sounds_volume;
        sound.pitch = Random.Range(0.9f, 1.1f);

        Application.Quit();
    }
}
