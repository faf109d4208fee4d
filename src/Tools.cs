using System.Reflection;
using UnityEngine;

namespace Telvelix.Tools
{
	public static class Tools
	{
		/// <summary>
		/// The git commit this assembly was built from, which the SDK writes after '+' in the informational version
		/// </summary>
		public static string CommitID()
		{
			var version = typeof(Tools).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion;
			var plus = version.IndexOf('+');
			return plus < 0 ? string.Empty : version.Substring(plus + 1);
		}
	}

	public static class Extensions
	{
		/// <summary>
		/// Wraps the text in a rich text color tag
		/// </summary>
		public static string Color(this string text, Color color)
		{
			return string.Format("<color=#{0:X2}{1:X2}{2:X2}>{3}</color>", Channel(color.r), Channel(color.g), Channel(color.b), text);
		}

		static int Channel(float value)
		{
			return (int)System.Math.Round(System.Math.Clamp(value, 0f, 1f) * 255f);
		}
	}
}
