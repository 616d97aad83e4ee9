/*
 * Moves a platform back and forth along one axis between min_value and max_value on a repeating
 * timer. It travels toward max_value for half_period seconds, waits waiting_time, travels back for
 * half_period, then waits again before the timer resets. Start places it at the point of the cycle
 * given by start_offset, and FixedUpdate moves it by a fixed step on each physics tick. While the
 * Player-tagged object is inside its trigger, the player is shifted by the same step so it rides
 * along.
 */
using UnityEngine;

public class MovingContraption : MonoBehaviour
{
    [SerializeField] private Direction direction;
    /// <summary>
    /// Seconds for one leg; the speed is (max_value - min_value) / half_period, e.g. 0 to 10 over 5
    /// s gives 2 units per second.
    /// </summary>
    [SerializeField] private float half_period = 5;
    [SerializeField] private float min_value, max_value;
    [SerializeField] private float waiting_time = 2;
    /// <summary>
    /// Seconds into the cycle at which the platform starts; e.g. 6 with half_period 5 and
    /// waiting_time 2 starts it parked at max_value.
    /// </summary>
    [SerializeField] private float start_offset;
    private float timer;
    /// <summary>
    /// Set while the player's collider stays in this trigger and cleared when it leaves;
    /// FixedUpdate reads it to carry the player.
    /// </summary>
    private bool carrying_player;
    private GameObject Player;

    private void Start()
    {
        timer = start_offset;
        Player = GameObject.FindGameObjectWithTag("Player");
        switch (direction)
        {
            case Direction.Horizontal:
                // Start sets the position directly from the cycle phase, while FixedUpdate only
                // adds steps, so all later motion builds on this point; e.g. for 0 to 10 with
                // half_period 5, waiting_time 2 and start_offset 8, the return leg gives 10 - (8 -
                // 5 - 2) * 10 / 5 = 8.
                if (timer < half_period)
                    this.transform.position = new Vector2
                        (min_value + timer * (max_value - min_value) / half_period, 
                        this.transform.position.y);
                else if (timer < half_period + waiting_time)
                    this.transform.position = new Vector2
                        (max_value, this.transform.position.y);
                else if (timer < half_period * 2 + waiting_time)
                    this.transform.position = new Vector2
                        (max_value - (timer - half_period - waiting_time) * (max_value - min_value) / half_period, 
                        this.transform.position.y);
                else
                    this.transform.position = new Vector2
                        (min_value, this.transform.position.y);
                break;
            case Direction.Vertical:
                if (timer < half_period)
                    this.transform.position = new Vector2
                        (this.transform.position.x, 
                        min_value + timer * (max_value - min_value) / half_period);
                else if (timer < half_period + waiting_time)
                    this.transform.position = new Vector2
                        (this.transform.position.x, max_value);
                else if (timer < half_period * 2 + waiting_time)
                    this.transform.position = new Vector2
                        (this.transform.position.x, 
                        max_value - (timer - half_period - waiting_time) * (max_value - min_value) / half_period);
                else
                    this.transform.position = new Vector2
                        (this.transform.position.x, min_value);
                break;
        }
    }
    private void FixedUpdate()
    {
        // The timer advances in fixed steps; the full cycle lasts (half_period + waiting_time) *
        // 2, e.g. (5 + 2) * 2 = 14 seconds, before it resets to 0.
        timer += Time.fixedDeltaTime;
        switch (direction)
        {
            case Direction.Horizontal:
                if (timer < half_period)
                {
                    // The player is shifted by the same step as the platform, so it keeps its
                    // place on it.
                    if (carrying_player)
                    {
                        Player.transform.position = new Vector2
                            (Player.transform.position.x +
                            Time.fixedDeltaTime * (max_value - min_value) / half_period,
                            Player.transform.position.y);
                    }
                    this.transform.position = new Vector2
                        (this.transform.position.x +
                        Time.fixedDeltaTime * (max_value - min_value) / half_period,
                        this.transform.position.y);
                }
                else if (timer < half_period + waiting_time)
                {
                    /*do nothing*/;
                }
                else if (timer < half_period * 2 + waiting_time)
                {
                    if (carrying_player)
                    {
                        Player.transform.position = new Vector2
                            (Player.transform.position.x -
                            Time.fixedDeltaTime * (max_value - min_value) / half_period,
                            Player.transform.position.y);
                    }
                    this.transform.position = new Vector2
                        (this.transform.position.x - 
                        Time.fixedDeltaTime * (max_value - min_value) / half_period,
                        this.transform.position.y);
                }
                else if (timer >= (half_period + waiting_time) * 2)
                {
                    // Reached only after the second wait; resetting to 0 restarts the outward leg
                    // from min_value.
                    timer = 0;
                }
                break;
            case Direction.Vertical:
                // Vertical mode repeats the horizontal steps on the y axis.
                if (timer < half_period)
                {
                    if (carrying_player)
                    {
                        Player.transform.position = new Vector2
                            (Player.transform.position.x,
                            Player.transform.position.y +
                            Time.fixedDeltaTime * (max_value - min_value) / half_period);
                    }
                    this.transform.position = new Vector2
                        (this.transform.position.x,
                        this.transform.position.y + Time.fixedDeltaTime * (max_value - min_value) / half_period);
                }
                else if (timer < half_period + waiting_time)
                {
                    /*do nothing*/;
                }
                else if (timer < half_period * 2 + waiting_time)
                {
                    if (carrying_player)
                    {
                        Player.transform.position = new Vector2
                            (Player.transform.position.x,
                            Player.transform.position.y -
                            Time.fixedDeltaTime * (max_value - min_value) / half_period);
                    }
                    this.transform.position = new Vector2
                        (this.transform.position.x,
                        this.transform.position.y - Time.fixedDeltaTime * (max_value - min_value) / half_period);
                }
                else if (timer >= (half_period + waiting_time) * 2)
                {
                    timer = 0;
                }
                break;
        }
    }

    /// <summary>
    /// Set on every physics step that the player overlaps the trigger, so the flag stays true while
    /// the player is inside.
    /// </summary>
    private void OnTriggerStay2D(Collider2D coll)
    {
        if (coll.gameObject.CompareTag("Player"))
        {
            carrying_player = true;
        }
    }
    private void OnTriggerExit2D(Collider2D coll)
    {
        if (coll.gameObject.CompareTag("Player"))
        {
            carrying_player = false;
        }
    }
}
