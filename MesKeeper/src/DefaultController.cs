/*
 * Routes each web request through a chain of steps before it falls back to the base static-file
 * handling.
 */
using Apewer;

using MesKeeper.Eap.Emulator;

using System;
using System.Collections.Generic;

namespace MesKeeper
{
	class DefaultController : Apewer.Web.StaticController
	{

		protected override void Execute(string urlPath)
		{

			var steps = new List<Func<JumpStatement>>();
			steps.Add(() => Eap.Emulator.Controller.GetVirtualID(Request, Response));

			foreach (var step in steps)
			{
				// A step that returns Break has answered the request, so no later step or static
				// handling runs.
				if (step.Invoke() == JumpStatement.Break) return;
			}

			base.Execute(urlPath);
		}

		protected override string GetRoot()
		{
			return base.GetRoot();
		}

	}
}
