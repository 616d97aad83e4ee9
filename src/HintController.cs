/*
 * Shows a hint until its condition is met, then destroys the hint text and reveals the animated
 * text. The condition is picked by type and checked every frame: holding the left mouse button,
 * clicking it, the first needed object entering a box, or any needed object being destroyed.
 */
using UnityEngine;

public class HintController : MonoBehaviour
{
    [SerializeField] private GameObject HintText;
    [SerializeField] private GameObject TextWithAnimation;
    [SerializeField] private HintType type;
    [SerializeField] private float[] needed_vars;
    [SerializeField] private GameObject[] needed_obj;

    private void Start()
    {
        TextWithAnimation.SetActive(false);
    }
    private void Update()
    {
        switch (type)
        {
            case HintType.PointAndShoot:
                if (Input.GetMouseButton(0))
                {
                    DestroyHint();
                }
                break;
            case HintType.Pistol:
                if (Input.GetMouseButtonDown(0))
                {
                    DestroyHint();
                }
                break;
            case HintType.MovingContraptions:
                // needed_vars holds exclusive bounds in the order min x, max x, min y, max y; e.g.
                // 0, 10, -2, 2 ends the hint once the object reaches x=5, y=0.
                Vector2 pos = needed_obj[0].transform.position;
                if (pos.x > needed_vars[0] && pos.x < needed_vars[1]
                    && pos.y > needed_vars[2] && pos.y < needed_vars[3])
                {
                    DestroyHint();
                }
                break;
            case HintType.Boxes:
                for (int i = 0; i < needed_obj.Length; i++)
                {
                    // A destroyed object compares equal to null through Unity's equality, so
                    // breaking any one box ends the hint.
                    if (needed_obj[i] == null)
                    {
                        DestroyHint();
                    }
                }
                break;
            default:
                break;
        }
    }

    private void DestroyHint()
    {
        TextWithAnimation.SetActive(true);
        Destroy(HintText);
    }
}
