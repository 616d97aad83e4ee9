/*
 * Removes the bullet once it is more than 25 units from Player. On any collision it spawns each
 * hit prefab and a hit sound at its own position and then destroys itself; if the target is tagged
 * Box, it first destroys the box and puts the break effect and crash sound in its place. Sound
 * volumes are scaled by the saved sounds setting.
 */
using UnityEngine;

public class BulletController : MonoBehaviour
{
    /// <summary>
    /// Hidden from the Inspector, so code must set it before Update first reads its position.
    /// </summary>
    [HideInInspector] public Transform Player;

    [SerializeField] private GameObject[] HitPrefabs;
    [SerializeField] private GameObject DestroyBoxPrefab;
    [SerializeField] private GameObject BulletHitSound;
    [SerializeField] private GameObject BoxCrashSound;

    private float sound_volume;

    private void Start()
    {
        sound_volume = PlayerPrefs.GetFloat("SoundsVolume", 0.5f);
    }

    private void Update()
    {
        if (Vector2.Distance(transform.position, Player.position) > 25)
            Destroy(gameObject);
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.gameObject.CompareTag("Box"))
        {
            Vector3 pos = collision.gameObject.transform.position;
            Destroy(collision.gameObject);
            Instantiate(DestroyBoxPrefab, pos, Quaternion.identity);
            Instantiate(BoxCrashSound).GetComponent<AudioSource>().volume *= sound_volume;
        }
        for (int i = 0; i < HitPrefabs.Length; i++)
        {
            Instantiate(HitPrefabs[i], transform.position, Quaternion.identity);
        }
        Instantiate(BulletHitSound).GetComponent<AudioSource>().volume *= sound_volume;
        Destroy(gameObject);
    }
}
