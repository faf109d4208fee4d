using System;
using System.IO;
using System.Linq;
using Xunit;
using UnityEngine;
using UnityEngine.SceneManagement;
using TelvelixPlatform;
using Telvelix.Logic;
using Life.Serialization;
using SWCategory = Telvelix.Logic.ComponentContainer.SerializableInternalCC.SideData.SWCategory;

// PlaysetPlugin keeps its apps and scenes in statics: every test stays in this one class and the settings are made once
public class PlaysetPluginTests
{
	const string PETS = "com.draletra.tocapets";
	const string VACATION = "com.draletra.tocapets.vacation";
	static readonly Exception noSettings, noPlaysetApps;

	static PlaysetPluginTests()
	{
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "playset-tests-" + Guid.NewGuid().ToString("N"));
		noSettings = Record.Exception(() => PlaysetPlugin.Apps);
		AddProduct("Telvelix Life World", PlaysetPlugin.MEGA_APP_IDENTIFIER, "Assets/World/WorldStart.unity");
		AddProduct("Telvelix Life City", "com.draletra.tocacity", "Assets/City/CityStart.unity");
		noPlaysetApps = Record.Exception(() => PlaysetPlugin.Apps);
		AddProduct("Telvelix Life Vacation", VACATION, "Assets/Vacation/Locations/Beach.unity", "Assets/Shared/Vet.unity");
		AddProduct("Telvelix Life Pets", PETS, "Assets/Pets/PetsStart.unity", "Assets/Pets/PetsIntro.unity", "Assets/Pets/Locations/PostOffice.unity",
			"Assets/Pets/GlobalMap.unity", "Assets/Pets/MakiNews.unity", "Assets/Pets/Locations/Park.unity", "Assets/Pets/ElevatorSceneTelvelix Life Pets.unity", "Assets/Shared/Vet.unity");
	}

	static void AddProduct(string title, string identifier, params string[] scenes)
	{
		var settings = new GameObject(title);
		settings.AddComponent<PlatformSettingsPrefab>();
		var info = settings.AddComponent<ProductInfo>();
		info.DisplayName = title;
		info.Identifier = info.ConfigurationId = identifier;
		info.StoreUrl = "https://store.example/" + identifier;
		info.ParentsUrl = "https://parents.example/" + identifier;
		info.Scenes = scenes;
	}

	// A scene's objects in LifeSerialization.ReadScene's layout; a character's time stamp is 0
	static byte[] SceneBytes(params (int id, string scene, bool character)[] objects)
	{
		var stream = new MemoryStream();
		using (var writer = new BinaryWriter(stream))
		{
			writer.Write(objects.Length);
			foreach (var obj in objects)
			{
				writer.Write(obj.id);
				writer.Write(obj.scene);
				writer.Write(0);
				writer.Write(obj.character);
				if (obj.character)
					writer.Write(0f);
			}
		}
		return stream.ToArray();
	}

	static string WriteDefault(string title, byte[] data)
	{
		var path = PlaysetScene.DefaultSavePathFromSceneTitle(PETS, title);
		LifeSerialization.Instance.FilePool.Close(path);
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		File.WriteAllBytes(path, data);
		return path;
	}

	static PlaysetScene Scene(string title)
	{
		var scene = PlaysetPlugin.GetAppByIdentifier(PETS).FindScene(title);
		scene.ClearActiveStateDict();
		scene.ClearOriginalStateDict();
		return scene;
	}

	static ComponentContainer.SerializableInternalCC Live(int id, Transform parent, SWCategory category)
	{
		var container = new GameObject("Object" + id).AddComponent<ComponentContainer>();
		container.transform.parent = parent;
		container.MySaveState = new ComponentContainer.SerializableInternalCC { MyCC = container, SideWalkCategory = category };
		container.MySaveState.serializableSaveState.IDComponent = new IDcomponent { ID = id, OriginalScene = "Park" };
		return container.MySaveState;
	}

	static string Logged(Action action)
	{
		var writer = new StringWriter();
		var previous = Console.Out;
		Console.SetOut(writer);
		try
		{
			action();
		}
		finally
		{
			Console.SetOut(previous);
		}
		return writer.ToString();
	}

	[Fact]
	public void AppCatalogue_HoldsOnlyThePetsApps()
	{
		Assert.Equal("Found no product infos!", noSettings.Message);
		Assert.Equal("Found no playset app(s)!", noPlaysetApps.Message);
		Assert.Equal(new[] { VACATION, PETS }, PlaysetPlugin.Apps.Select((app) => app.Identifier));
		Assert.Equal("Telvelix Life Vacation", PlaysetPlugin.GetAppByIdentifier(VACATION).Title);
		Assert.Null(PlaysetPlugin.GetAppByIdentifier("com.draletra.tocacity"));
		Assert.Same(PlaysetPlugin.GetAppByIdentifier(PETS), PlaysetPlugin.GetAppByCodename(PETS));
		Assert.Equal(2, PlaysetPlugin.AppsInSync.Length);
		Assert.Equal(2, PlaysetPlugin.AppsCountInSync());
		Assert.Equal(PETS, PlaysetPlugin.GetCurrentAppIdentifier());
	}

	[Fact]
	public void MegaApp_ComesFromTheMegaAppSettings()
	{
		var mega = PlaysetPlugin.MegaApp;
		Assert.Equal("Telvelix Life World", mega.Title);
		Assert.Equal("WorldStart", mega.Scenes.Single().Title);
		Assert.DoesNotContain(mega.Identifier, PlaysetPlugin.Apps.Select((app) => app.Identifier));
	}

	[Fact]
	public void CurrentApp_FollowsTheActiveScene()
	{
		SceneManager.LoadScene("Beach");
		Assert.Equal("Beach", PlaysetPlugin.CurrentSceneName());
		var vacation = PlaysetPlugin.CurrentApp;
		Assert.Equal(VACATION, vacation.Identifier);
		Assert.True(vacation.IsCurrent);
		Assert.Same(vacation.FindScene("Beach"), PlaysetPlugin.CurrentScene);

		SceneManager.LoadScene("Park");
		Assert.Equal(PETS, PlaysetPlugin.CurrentApp.Identifier);
		Assert.False(vacation.IsCurrent);
		Assert.Equal("ElevatorSceneTelvelix Life Pets", PlaysetPlugin.GetElevatorSceneNameForCurrentApp());

		// a scene in several apps, or in none, keeps the last app found
		SceneManager.LoadScene("Beach");
		PlaysetPlugin.UpdateCurrentApp();
		SceneManager.LoadScene("Vet");
		Assert.Same(vacation, PlaysetPlugin.CurrentApp);
		SceneManager.LoadScene("Nowhere");
		Assert.Same(vacation, PlaysetPlugin.CurrentApp);
		Assert.Null(PlaysetPlugin.CurrentScene);

		// with none found before, it falls back to the last pets app read
		PlaysetPlugin.ForceCurrentApp(null);
		Assert.Equal(PETS, PlaysetPlugin.CurrentApp.Identifier);
		PlaysetPlugin.ForceCurrentApp(vacation);
		Assert.Same(vacation, PlaysetPlugin.CurrentApp);

		Assert.Same(PlaysetScene.SidewalkScene, PlaysetPlugin.GetPlaysetScene(PlaysetPlugin.SIDE_WALK));
		Assert.Equal(PETS, PlaysetPlugin.GetPlaysetScene("PostOffice").OwningApp.Identifier);
	}

	[Fact]
	public void NamedScenes_AreFoundInTheCurrentApp()
	{
		SceneManager.LoadScene("PostOffice");
		Assert.Equal("PostOffice", PlaysetPlugin.GetPostOfficeScene().Title);
		Assert.Equal("PetsIntro", PlaysetPlugin.GetIntroScene().Title);
		Assert.Equal("PetsStart", PlaysetPlugin.GetStartScene().Title);
		Assert.Equal("GlobalMap", PlaysetPlugin.GetMap().Title);
		Assert.Equal("MakiNews", PlaysetPlugin.GetMakiNewScene().Title);
		Assert.True(PlaysetPlugin.IsPostOfficeCurrentScene);
		Assert.False(PlaysetPlugin.IsMapCurrentScene);
		SceneManager.LoadScene("GlobalMap");
		Assert.True(PlaysetPlugin.IsMapCurrentScene);

		Assert.Equal(VACATION, PlaysetPlugin.FindUniqueScene("Beach").OwningApp.Identifier);
		Assert.Null(PlaysetPlugin.FindUniqueScene("Vet"));
		Assert.Null(PlaysetPlugin.FindUniqueScene("Nowhere"));
		Assert.Null(PlaysetPlugin.GetAppByIdentifier(VACATION).FindScene("Park"));
	}

	[Fact]
	public void Locations_AreTheScenesUnderLocations()
	{
		Assert.Equal(new[] { "Beach", "PostOffice", "Park" }, PlaysetPlugin.GetAllAppLocations());
	}

	[Fact]
	public void SceneKinds_AreToldByTitle()
	{
		Assert.Equal("Park", PlaysetScene.PathToTitle("Assets/Pets/Locations/Park.unity"));
		Assert.True(new PlaysetScene("Assets/SideWalk.unity").IsSideWalkScene());
		Assert.True(PlaysetScene.IsLocationLoadable("Park"));
		Assert.False(PlaysetScene.IsLocationLoadable("ElevatorSceneTelvelix Life Pets"));
		Assert.False(PlaysetScene.IsLocationLoadable("SecretScene"));
		Assert.True(PlaysetScene.IsSecretScene("SecretScene"));
		Assert.True(PlaysetPlugin.GetPlaysetScene("ElevatorSceneTelvelix Life Pets").IsElevatorScene());
		Assert.False(PlaysetScene.IsElevatorScene("Park"));
		Assert.True(PlaysetScene.CacheScene.IsCacheScene());
	}

	[Fact]
	public void WorldData_IsSavedLoadedAndDestroyed()
	{
		SceneManager.LoadScene("Park");
		var park = Scene("Park");
		PlaysetPlugin.SaveWorldData(new byte[] { 1, 2, 3 }, park);
		using (var saved = PlaysetPlugin.LoadWorldData(park))
		{
			var copy = new MemoryStream();
			saved.Stream.CopyTo(copy);
			Assert.Equal(new byte[] { 1, 2, 3 }, copy.ToArray());
		}
		PlaysetPlugin.SaveWorldData(new byte[] { 4 }, PlaysetScene.SidewalkScene);
		PlaysetPlugin.DestroyWorldData();
		Assert.Null(PlaysetPlugin.LoadWorldData(park));
		Assert.Null(PlaysetPlugin.LoadWorldData(PlaysetScene.SidewalkScene));
	}

	[Fact]
	public void OriginalState_IsReadFromTheDefaultSaveFile()
	{
		SceneManager.LoadScene("Park");
		var startPath = WriteDefault("PetsStart", SceneBytes((1, "PetsStart", false)));
		var start = Scene("PetsStart");
		Assert.Equal(new[] { 1 }, start.GetOrPopulateOriginalStateDict().Keys);
		Assert.True(start.OriginalStateDictIsPopulated());
		start.ClearOriginalStateDict();
		Assert.Equal(new[] { 1 }, start.GetOrPopulateOriginalStateDict().Keys);
		Assert.Empty(Scene("MakiNews").GetOrPopulateOriginalStateDict());

		// an unreadable default file deletes the current app's default files, which then read as missing
		var introPath = WriteDefault("PetsIntro", new byte[] { 5, 0 });
		Assert.Empty(Scene("PetsIntro").GetOrPopulateOriginalStateDict());
		Assert.False(File.Exists(introPath));
		Assert.False(File.Exists(startPath));

		Application.isPlaying = false;
		try
		{
			var path = WriteDefault("Extra", SceneBytes((2, "PetsStart", false)));
			Assert.Equal(new[] { 2 }, start.AddItemsToActiveStateDict(path).Keys);
			Assert.Throws<EndOfStreamException>(() => start.AddItemsToActiveStateDict(WriteDefault("Broken", new byte[] { 1 })));
		}
		finally
		{
			Application.isPlaying = true;
		}
	}

	[Fact]
	public void ActiveState_ReadsTheDiffOrCopiesTheOriginals()
	{
		SceneManager.LoadScene("Park");
		var park = Scene("Park");
		PlaysetPlugin.SaveWorldData(SceneBytes((7, "Park", false)), park);
		Assert.Equal(new[] { 7 }, park.GetOrPopulateActiveStateDict().Keys);
		Assert.True(park.ActiveStateDictIsPopulated());
		Assert.Empty(park.GetOrPopulateOriginalStateDict());

		// without a diff the originals are copied, leaving out objects from scenes that are not there
		StateIO.DeleteActiveState(PlaysetPlugin.SIDE_WALK);
		WriteDefault(PlaysetPlugin.SIDE_WALK, SceneBytes((3, PlaysetPlugin.SIDE_WALK, true), (4, "Atlantis", false), (5, "Park", false)));
		var sidewalk = PlaysetScene.SidewalkScene;
		sidewalk.ClearActiveStateDict();
		sidewalk.ClearOriginalStateDict();
		var active = sidewalk.GetOrPopulateActiveStateDict();
		Assert.Equal(new[] { 3, 5 }, active.Keys.OrderBy((key) => key));
		var character = Assert.IsType<Character.SerializableCharacter>(active[3]);
		Assert.NotSame(sidewalk.GetOrPopulateOriginalStateDict()[3], character);
		Assert.InRange(character.InteractedWithTimeStamp, 1f, 100f);

		// an unreadable diff destroys the world data and falls back to the originals
		WriteDefault("Park", SceneBytes((8, "Park", true)));
		PlaysetPlugin.SaveWorldData(new byte[] { 1 }, park);
		park.ClearActiveStateDict();
		var log = Logged(() => Assert.Equal(new[] { 8 }, park.GetOrPopulateActiveStateDict().Keys));
		Assert.Contains("<color=#FF00FF>SaveSystem: </color>", log);
		Assert.Null(PlaysetPlugin.LoadWorldData(park));
		Assert.Equal(0f, ((Character.SerializableCharacter)park.GetOrPopulateActiveStateDict()[8]).InteractedWithTimeStamp);

		Assert.True(park.RemoveFromActiveDict(8));
		Assert.False(park.RemoveFromActiveDict(8));
		park.ClearActiveStateDict();
		Assert.False(park.ActiveStateDictIsPopulated());
	}

	[Fact]
	public void LiveObjects_GoToTheSidewalkOrTheirScene()
	{
		var street = Live(20, null, SWCategory.SIDEWALK);
		var crate = new GameObject("Crate");
		crate.transform.parent = street.MyCC.transform;
		var bench = Live(21, crate.transform, SWCategory.NONE);
		var lamp = Live(22, null, SWCategory.NONE);
		var sidewalk = PlaysetScene.SidewalkScene;
		var park = Scene("Park");
		sidewalk.ClearActiveStateDict();

		Application.isPlaying = false;
		try
		{
			foreach (var obj in new[] { street, bench, lamp })
			{
				sidewalk.PutInTelvelixObjectDict(obj, true);
				park.PutInTelvelixObjectDict(obj, true);
			}
			Assert.Equal(new[] { 20, 21 }, sidewalk.GetOrPopulateActiveStateDict().Keys.OrderBy((key) => key));
			Assert.Equal(new[] { 22 }, park.GetOrPopulateActiveStateDict().Keys);
			park.PutInTelvelixObjectDict(bench, false);
			Assert.Same(bench, park.GetOrPopulateActiveStateDict()[21]);
		}
		finally
		{
			Application.isPlaying = true;
		}
		park.PutInTelvelixObjectDict(lamp, true);
		Assert.Same(lamp, park.GetOrPopulateOriginalStateDict()[22]);
		Assert.Equal(2, park.GetOrPopulateActiveStateDict().Count);
	}

	[Fact]
	public void FindById_LooksInTheSidewalkThenTheElevatorThenTheCurrentScene()
	{
		SceneManager.LoadScene("Park");
		var sidewalk = PlaysetScene.SidewalkScene;
		var elevator = Scene("ElevatorSceneTelvelix Life Pets");
		var park = Scene("Park");
		sidewalk.ClearActiveStateDict();
		var onSidewalk = Live(30, null, SWCategory.SIDEWALK);
		var inElevator = Live(31, null, SWCategory.NONE);
		var inPark = Live(32, null, SWCategory.NONE);
		sidewalk.PutInTelvelixObjectDict(onSidewalk, false);
		elevator.PutInTelvelixObjectDict(inElevator, false);
		park.PutInTelvelixObjectDict(inPark, false);
		park.PutInTelvelixObjectDict(Live(30, null, SWCategory.NONE), false);

		Assert.Same(onSidewalk, PlaysetPlugin.FindSerializableInRelevantStateDicts(30));
		Assert.Same(inElevator, PlaysetPlugin.FindSerializableInRelevantStateDicts(31));
		Assert.Same(inPark, PlaysetPlugin.FindSerializableInRelevantStateDicts(32));
		Assert.Null(PlaysetPlugin.FindSerializableInRelevantStateDicts(33));

		// the vacation app has no elevator scene
		SceneManager.LoadScene("Beach");
		Assert.Null(PlaysetPlugin.FindSerializableInRelevantStateDicts(31));
	}

	[Fact]
	public void WorldKey_HoldsTheAppIdentifierAndTheCommit()
	{
		Assert.Matches("^:v:com\\.draletra\\.tocapets:[0-9a-f]{40}$", PlaysetPlugin.WorldKey);
	}

	[Fact]
	public void AppLinks_ComeFromTheCurrentApp()
	{
		SceneManager.LoadScene("Park");
		var pets = PlaysetPlugin.CurrentApp;
		Assert.Equal("https://parents.example/com.draletra.tocapets", PlaysetPlugin.GetForParentsURL());
		Assert.Equal("https://lifemix.example/", pets.GetLifeMixUrl());
		Assert.Equal("https://news.example/news-feed/life-lifepets/", pets.GetLifeWeeklyUrl());
		Assert.Contains("https://store.example/com.draletra.tocapets", Logged(pets.OpenInStore));
	}
}
