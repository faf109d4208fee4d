using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Telvelix.Logic;

namespace Life.Serialization
{
	public interface ICachedFileStream : IDisposable
	{
		Stream Stream { get; }
	}

	/// <summary>
	/// A file kept open by the FilePool; disposing it gives it back to the pool without closing it
	/// </summary>
	public class CachedFileStream : ICachedFileStream
	{
		public Stream Stream { get; private set; }

		public CachedFileStream(Stream stream)
		{
			Stream = stream;
		}

		public void Dispose()
		{
		}
	}

	public class FilePool
	{
		private readonly Dictionary<string, CachedFileStream> files = new Dictionary<string, CachedFileStream>();

		/// <summary>
		/// The pooled file at path, read from its start, or null where no file is there
		/// </summary>
		public ICachedFileStream Acquire(string path)
		{
			CachedFileStream cached;
			if (!files.TryGetValue(path, out cached))
			{
				if (!File.Exists(path))
					return null;
				cached = new CachedFileStream(File.OpenRead(path));
				files[path] = cached;
			}
			cached.Stream.Position = 0;
			return cached;
		}

		public void Close(string path)
		{
			CachedFileStream cached;
			if (files.TryGetValue(path, out cached))
			{
				cached.Stream.Dispose();
				files.Remove(path);
			}
		}
	}

	public class LifeSerialization
	{
		public static readonly LifeSerialization Instance = new LifeSerialization();

		public readonly FilePool FilePool = new FilePool();

		/// <summary>
		/// Reads a scene's saved objects, written with a BinaryWriter as:
		/// Int32 count, then for each object Int32 id, String OriginalScene, Int32 SideWalkCategory,
		/// Boolean is-character, and for a character a Single InteractedWithTimeStamp.
		/// </summary>
		public void ReadScene(PlaysetScene scene, bool originalState, Stream stream)
		{
			using (var reader = new BinaryReader(stream, System.Text.Encoding.UTF8, true))
			{
				var count = reader.ReadInt32();
				for (int i = 0; i < count; i++)
				{
					var id = new IDcomponent { ID = reader.ReadInt32(), OriginalScene = reader.ReadString() };
					var category = (ComponentContainer.SerializableInternalCC.SideData.SWCategory)reader.ReadInt32();
					ComponentContainer.SerializableInternalCC obj;
					if (reader.ReadBoolean())
						obj = new Character.SerializableCharacter { InteractedWithTimeStamp = reader.ReadSingle() };
					else
						obj = new ComponentContainer.SerializableInternalCC();
					obj.serializableSaveState.IDComponent = id;
					obj.SideWalkCategory = category;
					scene.PutInTelvelixObjectDict(obj, originalState, true);
				}
			}
		}

		public bool SceneHasElevator()
		{
			return PlaysetPlugin.CurrentApp.FindScene(PlaysetPlugin.GetElevatorSceneNameForCurrentApp()) != null;
		}

		public static bool IsLocationValid(string sceneTitle)
		{
			return PlaysetPlugin.GetPlaysetScene(sceneTitle) != null;
		}
	}

	/// <summary>
	/// The saved diff of each scene, one file per scene title
	/// </summary>
	public static class StateIO
	{
		static string ActiveStatePath(string title)
		{
			return Path.Combine(Application.persistentDataPath, "SaveFiles", title + ".sav");
		}

		public static void SaveActiveState(string title, byte[] data)
		{
			var path = ActiveStatePath(title);
			LifeSerialization.Instance.FilePool.Close(path);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllBytes(path, data);
		}

		public static ICachedFileStream LoadActiveState(string title)
		{
			return LifeSerialization.Instance.FilePool.Acquire(ActiveStatePath(title));
		}

		public static void DeleteActiveState(string title)
		{
			var path = ActiveStatePath(title);
			LifeSerialization.Instance.FilePool.Close(path);
			if (File.Exists(path))
				File.Delete(path);
		}
	}
}
