using UnityEngine;

namespace TelvelixPlatform
{
	/// <summary>
	/// The product settings of one app, on its settings object
	/// </summary>
	public class ProductInfo : MonoBehaviour
	{
		public string DisplayName;
		public string StoreUrl;
		public string Identifier;
		public string[] Scenes;
		public string ConfigurationId;
		public string ParentsUrl;
	}

	public class PlatformSettingsPrefab : MonoBehaviour
	{
		public string Platform;
	}

	public static class PlatformUtil
	{
		/// <summary>
		/// Every loaded settings component of type T
		/// </summary>
		public static T[] GetAllSettings<T>() where T : Object
		{
			return Resources.FindObjectsOfTypeAll<T>();
		}
	}
}
