using System;
using UnityEngine;

namespace Telvelix.Logic
{
	/// <summary>
	/// Identifies a saved object: its id, which is also its hash code, and the scene it was first placed in
	/// </summary>
	[Serializable]
	public class IDcomponent
	{
		public int ID;
		public string OriginalScene;

		public override int GetHashCode()
		{
			return ID;
		}
	}

	public class ComponentContainer : MonoBehaviour
	{
		public SerializableInternalCC MySaveState;

		[Serializable]
		public class SerializableInternalCC
		{
			public SaveState serializableSaveState = new SaveState();
			public ComponentContainer MyCC;
			public SideData.SWCategory SideWalkCategory;

			[Serializable]
			public class SaveState
			{
				public IDcomponent IDComponent;
			}

			public static class SideData
			{
				public enum SWCategory
				{
					NONE,
					SIDEWALK
				}
			}

			/// <summary>
			/// A copy of the same runtime type, owned by the given container
			/// </summary>
			public SerializableInternalCC Clone(ComponentContainer owner)
			{
				var clone = (SerializableInternalCC)MemberwiseClone();
				clone.MyCC = owner;
				return clone;
			}
		}
	}

	public class Character : ComponentContainer
	{
		[Serializable]
		public class SerializableCharacter : ComponentContainer.SerializableInternalCC
		{
			public float InteractedWithTimeStamp;
		}
	}
}
