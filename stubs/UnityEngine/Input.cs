// Stand-in for the Unity engine: input whose state the host sets, keys and mouse buttons alike.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode { None = 0, Pause = 19, Escape = 27, A = 97, D = 100, S = 115, W = 119, Y = 121, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, LeftShift = 304, Mouse0 = 323, Mouse1 = 324 }

	public enum CursorLockMode { None, Locked, Confined }

	public static class Cursor
	{
		public static CursorLockMode lockState;
		public static bool visible = true;
	}

	public static class Input
	{
		// Set by the host: the keys and mouse buttons held, and each axis ("Mouse X", "Mouse Y").
		public static HashSet<KeyCode> held = new HashSet<KeyCode>();
		public static Dictionary<string, float> axes = new Dictionary<string, float>();
		static HashSet<KeyCode> heldLastFrame = new HashSet<KeyCode>();

		public static bool GetKey(KeyCode key) { return held.Contains(key); }
		// True on the first frame the key is held.
		public static bool GetKeyDown(KeyCode key) { return held.Contains(key) && !heldLastFrame.Contains(key); }
		public static bool GetMouseButton(int button) { return held.Contains(KeyCode.Mouse0 + button); }
		public static float GetAxis(string axisName) { return axes.TryGetValue(axisName, out float v) ? v : 0; }

		internal static void EndFrame() { heldLastFrame = new HashSet<KeyCode>(held); }
	}
}
