using System;
using System.Collections.Generic;

namespace CrtImplementationDetails
{
	/// <summary>
	/// Keeps the module's unload handlers and calls them once each, newest first, when the process
	/// exits. .NET has one app domain, and its DomainUnload is never raised, so process exit is the
	/// module's unload.
	/// </summary>
	internal class ModuleUninitializer
	{
		internal static readonly ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();

		private readonly List<EventHandler> _handlers = new List<EventHandler>();

		private ModuleUninitializer()
		{
			AppDomain.CurrentDomain.ProcessExit += this.Uninitialize;
		}

		internal void AddHandler(EventHandler handler)
		{
			lock (this._handlers)
			{
				this._handlers.Add(handler);
			}
		}

		private void Uninitialize(object sender, EventArgs e)
		{
			EventHandler[] handlers;
			lock (this._handlers)
			{
				handlers = this._handlers.ToArray();
				this._handlers.Clear();
			}
			for (int i = handlers.Length - 1; i >= 0; i--)
			{
				handlers[i](sender, e);
			}
		}
	}
}
