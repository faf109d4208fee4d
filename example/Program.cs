using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using TelvelixPlatform;

// Plays the engine's part: loads the product settings and a scene, then prints what PlaysetPlugin gives.
public static class Program
{
	static void AddProduct(string title, string identifier, params string[] scenes)
	{
		var settings = new GameObject(title);
		settings.AddComponent<PlatformSettingsPrefab>().Platform = "iOS";
		var info = settings.AddComponent<ProductInfo>();
		info.DisplayName = title;
		info.Identifier = identifier;
		info.ConfigurationId = identifier;
		info.StoreUrl = "https://store.example/" + identifier;
		info.ParentsUrl = "https://parents.example/" + identifier;
		info.Scenes = scenes;
	}

	public static void Main()
	{
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "playset-example-" + Guid.NewGuid().ToString("N"));
		AddProduct("Telvelix Life World", PlaysetPlugin.MEGA_APP_IDENTIFIER, "Assets/World/WorldStart.unity");
		AddProduct("Telvelix Life City", "com.draletra.tocacity", "Assets/City/CityStart.unity");
		AddProduct("Telvelix Life Pets", "com.draletra.tocapets", "Assets/Pets/PetsStart.unity", "Assets/Pets/Locations/PetShop.unity", "Assets/Pets/Locations/Vet.unity");

		// The default save file shipped for PetShop: two objects, the second a character
		var defaultPath = PlaysetScene.DefaultSavePathFromSceneTitle("com.draletra.tocapets", "PetShop");
		Directory.CreateDirectory(Path.GetDirectoryName(defaultPath));
		using (var writer = new BinaryWriter(File.Create(defaultPath)))
		{
			writer.Write(2);
			writer.Write(1); writer.Write("PetShop"); writer.Write(0); writer.Write(false);
			writer.Write(2); writer.Write("PetShop"); writer.Write(0); writer.Write(true); writer.Write(12.5f);
		}
		SceneManager.LoadScene("PetShop");

		Console.WriteLine("Apps: " + string.Join(", ", PlaysetPlugin.Apps.Select((app) => app.Title + " (" + app.Identifier + ")")));
		Console.WriteLine("Mega app: " + PlaysetPlugin.MegaApp.Title);
		Console.WriteLine("Current app: " + PlaysetPlugin.CurrentApp.Title + ", scene: " + PlaysetPlugin.CurrentScene.Title);
		Console.WriteLine("Locations: " + string.Join(", ", PlaysetPlugin.GetAllAppLocations()));
		Console.WriteLine("World key: " + PlaysetPlugin.WorldKey);
		foreach (var kvp in PlaysetPlugin.CurrentScene.GetOrPopulateActiveStateDict())
			Console.WriteLine("Active state: object " + kvp.Key + " from " + kvp.Value.serializableSaveState.IDComponent.OriginalScene + " (" + kvp.Value.GetType().Name + ")");
	}
}
