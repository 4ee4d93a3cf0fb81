// Stand-in for the Unity engine: renderers, sound, particles, animation and UI, plain. Nothing is
// drawn or played; each keeps the state that the scripts set.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		public Material(string name) { this.name = name; }
	}

	public class Renderer : Component
	{
		public Material material;
		public bool receiveShadows = true;
		public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;
	}
	public class MeshRenderer : Renderer { }
	public class SkinnedMeshRenderer : Renderer { }

	public class AudioClip : Object { }

	public class AudioSource : Behaviour
	{
		public float pitch = 1;
		public void PlayOneShot(AudioClip clip) { }
	}

	public class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
	}

	public class Animator : Behaviour
	{
		Dictionary<string, int> integers = new Dictionary<string, int>();
		/// <summary>
		/// Any name is stored here; Unity accepts only parameters defined in the controller and
		/// warns about others.
		/// </summary>
		public void SetInteger(string name, int value) { integers[name] = value; }
		public int GetInteger(string name) { return integers.TryGetValue(name, out int v) ? v : 0; }
		internal override void Cloned() { integers = new Dictionary<string, int>(integers); }
	}

	public class Camera : Behaviour { }
	public class RenderTexture : Object { }
}

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine.UI
{
	public class Text : Behaviour
	{
		public string text = "";
	}

	public class Image : Behaviour
	{
		public Color color = Color.white;
	}
}

// The image effects: components that are only switched on and off here.
namespace UnityStandardAssets.CinematicEffects
{
	public class Bloom : UnityEngine.MonoBehaviour { }
	public class AmbientOcclusion : UnityEngine.MonoBehaviour { }
	public class AntiAliasing : UnityEngine.MonoBehaviour { }
}

namespace UnityStandardAssets.ImageEffects
{
	public class SunShafts : UnityEngine.MonoBehaviour { }
}
