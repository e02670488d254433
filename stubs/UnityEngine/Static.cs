// Stand-in for the Unity engine: Time, Input, Screen, Random, Debug, Application, Resources and the enums; a host sets the values.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; set; }
		public static float deltaTime { get; set; }
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId;
		public Vector2 position;
		public TouchPhase phase;
		public int tapCount;
	}

	// A host sets what is held or pressed this frame.
	public static class Input
	{
		public static readonly HashSet<KeyCode> heldKeys = new HashSet<KeyCode>();
		public static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		public static readonly HashSet<int> mouseButtonsDown = new HashSet<int>();
		public static readonly HashSet<int> mouseButtonsUp = new HashSet<int>();

		public static Vector3 mousePosition { get; set; }
		public static Vector3 acceleration { get; set; }
		public static Touch[] touches { get; set; } = new Touch[0];
		public static int touchCount { get { return touches.Length; } }

		public static bool GetKey(KeyCode key) { return heldKeys.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
		public static bool GetMouseButtonDown(int button) { return mouseButtonsDown.Contains(button); }
		public static bool GetMouseButtonUp(int button) { return mouseButtonsUp.Contains(button); }
	}

	public static class Screen
	{
		public static int width { get; set; } = 1024;
		public static int height { get; set; } = 768;
		public static int sleepTimeout { get; set; }
	}

	public static class SleepTimeout { public const int NeverSleep = -1; }

	public class Random
	{
		static System.Random rng = new System.Random();

		// Host hook: a fixed seed makes the ranges repeatable.
		public static int seed { set { rng = new System.Random(value); } }

		// Both ends included.
		public static float Range(float min, float max) { return min + (max - min) * (float)(rng.Next(int.MaxValue) / (double)(int.MaxValue - 1)); }
		// max excluded.
		public static int Range(int min, int max) { return max > min ? rng.Next(min, max) : min; }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void Log(object message, Object context) { Console.WriteLine(message); }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration, bool depthTest) { }
	}

	public static class Application
	{
		// No scenes exist: the names asked for are recorded here, for a host to read.
		public static readonly List<string> loadedLevels = new List<string>();
		public static bool quitRequested { get; set; }
		public static string dataPath { get; set; } = AppContext.BaseDirectory;

		public static void LoadLevelAdditive(string name) { loadedLevels.Add(name); Console.WriteLine("LoadLevelAdditive: " + name); }
		public static void Quit() { quitRequested = true; }
	}

	// No assets exist: Load answers what a host registered under that path, or null.
	public static class Resources
	{
		public static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

		public static Object Load(string path) { Object o; return assets.TryGetValue(path, out o) ? o : null; }
		public static Object Load(string path, Type systemTypeInstance)
		{
			Object o = Load(path);
			return systemTypeInstance.IsInstanceOfType(o) ? o : null;
		}
	}

	public static class RenderSettings { public static Color ambientLight { get; set; } }

	public struct LayerMask
	{
		// Unity's built-in layers; any other name is given the next user layer (from 8), as if the project defined it.
		static readonly List<string> layers = new List<string> { "Default", "TransparentFX", "Ignore Raycast", null, "Water", null, null, null };
		public static int NameToLayer(string layerName)
		{
			if (!layers.Contains(layerName)) layers.Add(layerName);
			return layers.IndexOf(layerName);
		}
	}

	public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
	public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }
	public enum RenderTextureFormat { Default = 7 }
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public enum KeyCode
	{
		Escape = 27, A = 97, C = 99, F = 102, H = 104, L = 108, M = 109, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116,
		U = 117, X = 120, Y = 121, Z = 122, Keypad1 = 257, Home = 278, LeftControl = 306, Menu = 319
	}
}
