// Stand-in for the host app shell and its policy base class, which can't be had here: it keeps
// the shell's data and dispatcher, and the last policy description applied.
using System.Collections.Generic;
using Sage.Messaging;

namespace Sage.UI.AppShell
{
	public interface IAppShell
	{
		IDictionary<string, string> Data { get; }
		MessageDispatcher LocalMessageDispatcher { get; }
		void ApplyPolicy(string description);
	}

	public class AppShell : IAppShell
	{
		public IDictionary<string, string> Data { get; } = new Dictionary<string, string>();
		public MessageDispatcher LocalMessageDispatcher { get; } = new MessageDispatcher();
		public string PolicyDescription { get; private set; }

		public void ApplyPolicy(string description)
		{
			PolicyDescription = description;
		}
	}

	public abstract class BasicPolicy
	{
		private IAppShell _appShell;

		public virtual void DoInitialize(IAppShell appshell)
		{
			_appShell = appshell;
		}

		protected MessageDispatcher LocalMessageDispatcher
		{
			get { return _appShell.LocalMessageDispatcher; }
		}

		protected bool AppShellContainsData(string key)
		{
			return _appShell.Data.ContainsKey(key);
		}

		protected string AppShellData(string key)
		{
			return _appShell.Data[key];
		}

		protected abstract bool PolicyValue();

		public virtual string GetPolicyDescription(bool turnOn)
		{
			return turnOn.ToString();
		}

		public void ApplyTaskPolicy()
		{
			_appShell.ApplyPolicy(GetPolicyDescription(PolicyValue()));
		}
	}
}
