// Stand-in for the Unity engine: GUI elements and immediate-mode GUI calls (stored values; calls return their input).
namespace UnityEngine
{
	public class GUIStyle
	{
		public TextAnchor alignment { get; set; }
		public int fontSize { get; set; }
	}

	public class GUIElement : Behaviour
	{
		// The element's screen rectangle: the Transform's position and scale in screen fractions plus the pixel inset.
		internal virtual Rect ScreenRect { get { return new Rect(); } }

		public bool HitTest(Vector3 screenPosition)
		{
			Rect r = ScreenRect;
			if (transform != null)
			{
				Vector3 p = transform.position, s = transform.localScale;
				r = new Rect(r.x + p.x * Screen.width, r.y + p.y * Screen.height, r.width + s.x * Screen.width, r.height + s.y * Screen.height);
			}
			return r.Contains(screenPosition);
		}
	}

	public class GUITexture : GUIElement
	{
		public Texture texture { get; set; }
		public Color color { get; set; } = Color.gray;
		public Rect pixelInset { get; set; }
		internal override Rect ScreenRect { get { return pixelInset; } }
	}

	public class GUIText : GUIElement
	{
		Material mat;
		public string text { get; set; } = "";
		public int fontSize { get; set; }
		public Material material { get { return mat ?? (mat = new Material()); } set { mat = value; } }
		internal override Object Copy() { GUIText t = (GUIText)base.Copy(); if (mat != null) t.mat = (Material)mat.Copy(); return t; }
	}

	public class GUILayer : Behaviour { }

	public static class GUI
	{
		/// <summary>
		/// Always false in this stub, so no click is ever reported; Unity's GUI.Button returns true
		/// on the frame the button is clicked.
		/// </summary>
		public static bool Button(Rect position, Texture image, GUIStyle style) { return false; }
		public static void DrawTexture(Rect position, Texture image) { }
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { }
		public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { }
		public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords, bool alphaBlend) { }
		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue, GUIStyle slider, GUIStyle thumb) { return value; }
		public static void Label(Rect position, string text, GUIStyle style) { }
		public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount, GUIStyle style) { return selected; }
		public static string TextArea(Rect position, string text, GUIStyle style) { return text; }
		public static string TextField(Rect position, string text, int maxLength, GUIStyle style) { return text; }
		public static bool Toggle(Rect position, bool value, string text, GUIStyle style) { return value; }
	}
}
