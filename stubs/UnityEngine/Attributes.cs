// Stand-in for Unity's engine API: serialization attributes and interfaces, FontStyle and GraphicsDeviceType.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public sealed class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public sealed class ExecuteInEditMode : Attribute
	{
	}

	public interface ISerializationCallbackReceiver
	{
		void OnBeforeSerialize();

		void OnAfterDeserialize();
	}

	public enum FontStyle
	{
		Normal = 0
	}
}

namespace UnityEngine.Rendering
{
	public enum GraphicsDeviceType
	{
		Null = 4
	}
}
