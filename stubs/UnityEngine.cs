// Stand-in for the Unity engine, a host that is not rebuilt here: only the members that the mod calls,
// plain data with no rendering. A HUD text is "shown" while it is enabled.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public struct Vector3 {
		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z) {
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public float magnitude {
			get { return (float)Math.Sqrt(x * x + y * y + z * z); }
		}

		public static Vector3 operator -(Vector3 a, Vector3 b) {
			return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		}

		public string ToString(string format) {
			return $"({x.ToString(format)}, {y.ToString(format)}, {z.ToString(format)})";
		}
	}

	public struct Vector2 {
		public float x;
		public float y;

		public Vector2(float x, float y) {
			this.x = x;
			this.y = y;
		}
	}

	public struct Rect {
		public float x;
		public float y;
		public float width;
		public float height;

		public Rect(float x, float y, float width, float height) {
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}
	}

	public enum FontStyle { Normal, BoldAndItalic }

	public enum TextAnchor { UpperLeft, UpperRight }

	public class MonoBehaviour {
		public bool enabled = true;
	}

	/// <summary>
	/// The HUD: its rectangle and the texts put on it, in the order they were made.
	/// </summary>
	public class Canvas : MonoBehaviour {
		public Rect pixelRect;
		public List<UI.Text> texts = new List<UI.Text>();
	}
}

namespace UnityEngine.UI {
	public class Text : MonoBehaviour {
		public string text;
		public int fontSize;
		public FontStyle fontStyle;
		public TextAnchor alignment;
		public Vector2 position;
	}
}
