/*
 * Fades the attached 2D light linearly to zero over destroy_delay seconds, then destroys the
 * object.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class LightDelayDestroyController : MonoBehaviour
{
    Light2D light2D;
    [SerializeField] private float destroy_delay;
    private float speed;

    private void Start()
    {
        light2D = GetComponent<Light2D>();
        // Loss per second; e.g. intensity 2 with a delay of 0.5 drops by 4 each second.
        speed = light2D.intensity / destroy_delay;
    }
    private void Update()
    {
        light2D.intensity -= Time.deltaTime * speed;
        if (light2D.intensity < 0)
        {
            Destroy(gameObject);
        }
    }
}
