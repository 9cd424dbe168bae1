// Stand-in for vvvv's plug-in interfaces (VVVV.PluginInterfaces.V1 and V2, VVVV.Core.Logging): only the members that the YouTube node uses.
using System;
using System.Collections.Generic;

namespace VVVV.PluginInterfaces.V1
{
	public enum PinVisibility
	{
		True,
		Hidden
	}
}

namespace VVVV.PluginInterfaces.V2
{
	public class PluginInfoAttribute : Attribute
	{
		public string Name, Category, Help, Author, Tags;
	}

	public interface IPluginEvaluate
	{
		void Evaluate(int SpreadMax);
	}

	public class PinAttribute : Attribute
	{
		public string Name;

		public PinAttribute(string name)
		{
			Name = name;
		}
	}

	public class InputAttribute : PinAttribute
	{
		public string DefaultString, EnumName;
		public bool IsSingle, IsBang;
		public V1.PinVisibility Visibility;

		public InputAttribute(string name) : base(name)
		{
		}
	}

	public class OutputAttribute : PinAttribute
	{
		public OutputAttribute(string name) : base(name)
		{
		}
	}

	/// <summary>
	/// Only the indexer is declared; vvvv's ISpread also has SliceCount and more members.
	/// </summary>
	public interface ISpread<T>
	{
		T this[int index] { get; set; }
	}

	public interface IDiffSpread<T> : ISpread<T>
	{
		bool IsChanged { get; }
	}

	public class EnumEntry
	{
		public string Name;

		public EnumEntry(string name)
		{
			Name = name;
		}
	}

	public static class EnumManager
	{
		public static Dictionary<string, string[]> Entries = new Dictionary<string, string[]>();
		public static Dictionary<string, string> Defaults = new Dictionary<string, string>();

		public static void UpdateEnum(string name, string defaultEntry, string[] entries)
		{
			Entries[name] = entries;
			Defaults[name] = defaultEntry;
		}
	}
}

namespace VVVV.Core.Logging
{
	public enum LogType
	{
		Debug,
		Message,
		Warning,
		Error
	}

	public interface ILogger
	{
		void Log(LogType logType, string message);
	}
}
