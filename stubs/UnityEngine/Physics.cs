// Stand-in for the Unity engine: plain physics with spheres, rays and bodies that move each fixed
// step without gravity.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public float mass = 1;
		public float drag;
		internal Vector3 force;

		// The force is given in the body's own axes.
		public void AddRelativeForce(Vector3 relativeForce) { force += transform.rotation * relativeForce; }
	}

	public class Collider : Behaviour
	{
		// The Rigidbody on this object or above it, if there is one.
		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody body = t.GetComponent<Rigidbody>();
					if (body != null) return body;
				}
				return null;
			}
		}
		internal Transform body { get { Rigidbody b = attachedRigidbody; return b != null ? b.transform : transform; } }
	}

	public class SphereCollider : Collider
	{
		public float radius = 0.5f;
	}

	public struct Ray
	{
		public Vector3 origin, direction;
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
	}

	public struct RaycastHit
	{
		public Vector3 point;
		public Collider collider;
		public Transform transform;
	}

	public class Collision
	{
		public Collider collider;
		public Transform transform;
		public GameObject gameObject;
	}

	public static class Physics
	{
		static HashSet<(int, int)> ignored = new HashSet<(int, int)>();
		internal static HashSet<(SphereCollider, SphereCollider)> touching = new HashSet<(SphereCollider, SphereCollider)>();

		public static void IgnoreLayerCollision(int layer1, int layer2)
		{
			ignored.Add((layer1, layer2));
			ignored.Add((layer2, layer1));
		}

		static List<SphereCollider> Colliders()
		{
			var found = new List<SphereCollider>();
			foreach (SphereCollider c in Object.FindObjectsOfType<SphereCollider>())
				if (c.enabled) found.Add(c);
			return found;
		}

		// The nearest collider that the ray enters within maxDistance.
		public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance)
		{
			hit = new RaycastHit();
			float best = maxDistance;
			// Only enabled SphereColliders are tested, on every layer; Unity tests every collider
			// type and by default skips the Ignore Raycast layer.
			foreach (SphereCollider c in Colliders())
			{
				Vector3 toCentre = c.transform.position - ray.origin;
				float along = Vector3.Dot(toCentre, ray.direction);
				float across = Vector3.Dot(toCentre, toCentre) - along * along;
				float inside = c.radius * c.radius - across;
				if (inside < 0) continue;
				float d = along - Mathf.Sqrt(inside);
				if (d < 0 || d > best) continue;
				best = d;
				hit = new RaycastHit { point = ray.origin + ray.direction * d, collider = c, transform = c.body };
			}
			return hit.collider != null;
		}

		internal static void Step(float dt)
		{
			foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>())
			{
				body.velocity += body.force / body.mass * dt;
				body.velocity *= 1 / (1 + body.drag * dt);
				body.force = Vector3.zero;
				body.transform.position += body.velocity * dt;
			}
			// OnCollisionEnter once when two colliders start to overlap, one of them on a body.
			List<SphereCollider> all = Colliders();
			touching.RemoveWhere(p => p.Item1.destroyed || p.Item2.destroyed);
			for (int i = 0; i < all.Count; i++)
				for (int j = i + 1; j < all.Count; j++)
				{
					SphereCollider a = all[i], b = all[j];
					Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
					if ((ra == null && rb == null) || ra == rb || ignored.Contains((a.gameObject.layer, b.gameObject.layer))) continue;
					bool overlap = Vector3.Distance(a.transform.position, b.transform.position) < a.radius + b.radius;
					if (!overlap) { touching.Remove((a, b)); continue; }
					if (!touching.Add((a, b))) continue;
					Hit(a, b);
					Hit(b, a);
				}
		}

		static void Hit(Collider self, Collider other)
		{
			var collision = new Collision { collider = other, transform = other.body, gameObject = other.body.gameObject };
			// Only enabled scripts get the message here; Unity also sends collision events to
			// disabled MonoBehaviours.
			foreach (Component c in self.body.gameObject.components.ToArray())
				if (c is MonoBehaviour mb && mb.enabled && !mb.destroyed) Engine.Send(mb, "OnCollisionEnter", collision);
		}
	}
}
