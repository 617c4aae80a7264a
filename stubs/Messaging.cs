// Stand-in for the host's message dispatcher: targets register a method by name, and the host
// sends a message to every target registered for it.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Sage.Messaging
{
	public class MessageDispatcher
	{
		private readonly List<KeyValuePair<string, Action<string, object>>> _targets = new List<KeyValuePair<string, Action<string, object>>>();

		public void RegisterMessageTargetDelegate(string message, object target, string methodName)
		{
			MethodInfo method = target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			_targets.Add(new KeyValuePair<string, Action<string, object>>(message, method.CreateDelegate<Action<string, object>>(target)));
		}

		public void SendMessage(string message, string xmlTypeDescriptor, object argument)
		{
			foreach (KeyValuePair<string, Action<string, object>> target in _targets.FindAll(t => t.Key == message))
				target.Value(xmlTypeDescriptor, argument);
		}
	}
}

namespace Sage.Messaging.EventBus
{
}
