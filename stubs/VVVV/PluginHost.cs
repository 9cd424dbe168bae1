// Stand-in for the vvvv host: gives a node's [Input] and [Output] fields one-slice pins and its ILogger a console logger, and runs its frames.
using System;
using System.Collections.Generic;
using System.Reflection;
using VVVV.Core.Logging;
using VVVV.PluginInterfaces.V2;

namespace VVVV.Hosting
{
	public class PluginHost : ILogger
	{
		public bool ErrorLogged;
		IPluginEvaluate FNode;
		Dictionary<string, Pin> FPins = new Dictionary<string, Pin>();

		public PluginHost(IPluginEvaluate node)
		{
			FNode = node;
			foreach (FieldInfo field in node.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
			{
				PinAttribute attribute = field.GetCustomAttribute<PinAttribute>();
				InputAttribute input = attribute as InputAttribute;
				if (field.FieldType == typeof(ILogger))
					field.SetValue(node, this);
				else if (attribute != null)
				{
					Pin pin = (Pin)Activator.CreateInstance(typeof(Pin<>).MakeGenericType(field.FieldType.GetGenericArguments()));
					field.SetValue(node, pin);
					FPins[attribute.Name] = pin;
					if (input != null && input.EnumName != null)
						pin.Set(EnumManager.Defaults[input.EnumName]);
					else if (input != null && input.DefaultString != null)
						pin.Set(input.DefaultString);
				}
			}
		}

		public void Set(string pinName, string text)
		{
			FPins[pinName].Set(text);
		}

		public object Get(string pinName)
		{
			return FPins[pinName].Get();
		}

		public void Evaluate()
		{
			// SpreadMax is always 1 here, where vvvv passes the largest slice count of the inputs.
			FNode.Evaluate(1);
			foreach (Pin pin in FPins.Values)
				pin.Changed = false;
		}

		public void Log(LogType logType, string message)
		{
			Console.WriteLine(logType + ": " + message);
			if (logType == LogType.Error)
				ErrorLogged = true;
		}
	}

	abstract class Pin
	{
		public bool Changed;
		public abstract void Set(string text);
		public abstract object Get();
	}

	class Pin<T> : Pin, IDiffSpread<T>
	{
		T FSlice;

		public T this[int index]
		{
			// Every index reads and writes the one slice, unlike a vvvv spread, which holds a
			// slice per index.
			get { return FSlice; }
			set { FSlice = value; Changed = true; }
		}

		public bool IsChanged
		{
			get { return Changed; }
		}

		public override void Set(string text)
		{
			this[0] = (T)(typeof(T) == typeof(EnumEntry) ? new EnumEntry(text) : Convert.ChangeType(text, typeof(T)));
		}

		public override object Get()
		{
			return FSlice;
		}
	}
}
