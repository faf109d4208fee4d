// A plain stand-in for the Unity engine: only the members that the project calls, each doing the plain thing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		private static readonly List<Object> loaded = new List<Object>();

		public Object()
		{
			loaded.Add(this);
		}

		internal static T[] Loaded<T>() where T : Object
		{
			return loaded.OfType<T>().ToArray();
		}
	}

	public static class Resources
	{
		public static T[] FindObjectsOfTypeAll<T>() where T : Object
		{
			return Object.Loaded<T>();
		}
	}

	public class GameObject : Object
	{
		public string name;
		internal readonly List<Component> components = new List<Component>();

		public GameObject(string name)
		{
			this.name = name;
			AddComponent<Transform>();
		}

		public Transform transform
		{
			get { return (Transform)components[0]; }
		}

		public T AddComponent<T>() where T : Component, new()
		{
			var component = new T();
			component.gameObject = this;
			components.Add(component);
			return component;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public Transform transform
		{
			get { return gameObject.transform; }
		}

		public T GetComponent<T>() where T : Component
		{
			return gameObject.components.OfType<T>().FirstOrDefault();
		}

		public T[] GetComponentsInParent<T>() where T : Component
		{
			var result = new List<T>();
			for (var current = transform; current != null; current = current.parent)
				result.AddRange(current.gameObject.components.OfType<T>());
			return result.ToArray();
		}
	}

	public class Transform : Component
	{
		public Transform parent;
	}

	public class MonoBehaviour : Component
	{
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}

		public static void LogWarning(object message)
		{
			Console.WriteLine("Warning: " + message);
		}

		public static void LogError(object message)
		{
			Console.WriteLine("Error: " + message);
		}
	}

	public static class Application
	{
		public static string persistentDataPath;
		public static bool isPlaying = true;

		public static void OpenURL(string url)
		{
			Console.WriteLine("OpenURL: " + url);
		}
	}

	public static class PlayerPrefs
	{
		private static readonly Dictionary<string, int> ints = new Dictionary<string, int>();

		public static void SetInt(string key, int value)
		{
			ints[key] = value;
		}
	}

	public struct Color
	{
		public float r, g, b, a;

		public Color(float r, float g, float b, float a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public static Color magenta
		{
			get { return new Color(1f, 0f, 1f, 1f); }
		}
	}

	public static class Random
	{
		private static readonly System.Random random = new System.Random();

		public static float Range(float min, float max)
		{
			return min + (float)random.NextDouble() * (max - min);
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name;
	}

	public static class SceneManager
	{
		private static Scene activeScene;

		public static Scene GetActiveScene()
		{
			return activeScene;
		}

		public static void LoadScene(string sceneName)
		{
			activeScene = new Scene { name = sceneName };
		}
	}
}
