// A plain stand-in for the Unity engine, which can't be had here: plain 2D physics with no gravity
// and no collision response. Bodies move by their velocity; overlaps send the trigger and collision
// messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode2D { Force, Impulse }

    /// <summary>A body of mass 1.</summary>
    public class Rigidbody2D : Component
    {
        public Vector2 velocity;

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force) =>
            velocity += mode == ForceMode2D.Impulse ? force : force * Time.fixedDeltaTime;
    }

    public struct ContactFilter2D
    {
        public bool useTriggers;

        public ContactFilter2D NoFilter()
        {
            useTriggers = true;
            return this;
        }
    }

    public class Collision2D
    {
        internal Collision2D(GameObject other) => gameObject = other;
        public GameObject gameObject { get; }
    }

    public abstract class Collider2D : Component
    {
        public bool isTrigger;
        static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        /// <summary>How far a point lies outside this shape.</summary>
        internal abstract float Gap(Vector2 point);

        bool Overlaps(Collider2D other)
        {
            if (other is CircleCollider2D circle) return Gap(circle.transform.position) < circle.radius;
            if (this is CircleCollider2D) return other.Overlaps(this);
            BoxCollider2D a = (BoxCollider2D)this, b = (BoxCollider2D)other;
            // Boxes are tested as axis-aligned and rotation is ignored, whereas Unity's box
            // colliders turn with their objects.
            return Math.Abs(a.transform.position.x - b.transform.position.x) < (a.size.x + b.size.x) / 2
                && Math.Abs(a.transform.position.y - b.transform.position.y) < (a.size.y + b.size.y) / 2;
        }

        /// <summary>Every other collider that overlaps this one; triggers only when the filter takes them.</summary>
        public int OverlapCollider(ContactFilter2D filter, List<Collider2D> results)
        {
            results.Clear();
            results.AddRange(Colliders().Where(other => other != this && (filter.useTriggers || !other.isTrigger) && Overlaps(other)));
            return results.Count;
        }

        static List<Collider2D> Colliders() => Engine.objects.Where(o => o.activeInHierarchy)
            .SelectMany(o => o.components.OfType<Collider2D>()).ToList();

        static bool Moves(Collider2D collider) => collider.GetComponent<Rigidbody2D>() != null;

        /// <summary>One fixed step: bodies move, then each pair with a body in it gets its messages.</summary>
        internal static void Step()
        {
            foreach (var gameObject in Engine.objects.ToArray())
                if (gameObject.activeInHierarchy && gameObject.GetComponent<Rigidbody2D>() is Rigidbody2D body)
                    gameObject.transform.position += (Vector3)(body.velocity * Time.fixedDeltaTime);

            var colliders = Colliders();
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    if (!(Moves(a) || Moves(b)) || !a.Overlaps(b)) continue;
                    now.Add((a, b));
                    // A trigger overlap sends OnTriggerStay2D from its first step and never
                    // OnTriggerEnter2D, and a solid contact sends only OnCollisionEnter2D; Unity
                    // sends Enter, Stay and Exit for both.
                    if (a.isTrigger || b.isTrigger)
                        Both(a, b, "OnTriggerStay2D", a, b);
                    else if (!touching.Contains((a, b)))
                        Both(a, b, "OnCollisionEnter2D", new Collision2D(a.gameObject), new Collision2D(b.gameObject));
                }
            foreach (var (a, b) in touching)
                if (!now.Contains((a, b)) && (a.isTrigger || b.isTrigger) && a != null && b != null
                    && a.gameObject.activeInHierarchy && b.gameObject.activeInHierarchy)
                    Both(a, b, "OnTriggerExit2D", a, b);
            touching = now;
        }

        /// <summary>Each of the two gets the message with the other's side.</summary>
        static void Both(Collider2D a, Collider2D b, string message, object ofA, object ofB)
        {
            Engine.Send(a.gameObject, message, ofB);
            Engine.Send(b.gameObject, message, ofA);
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal override float Gap(Vector2 point) => Math.Max(Vector2.Distance(point, transform.position) - radius, 0);
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);

        internal override float Gap(Vector2 point)
        {
            float dx = Math.Max(Math.Abs(point.x - transform.position.x) - size.x / 2, 0);
            float dy = Math.Max(Math.Abs(point.y - transform.position.y) - size.y / 2, 0);
            return (float)Math.Sqrt(dx * dx + dy * dy);
        }
    }
}
