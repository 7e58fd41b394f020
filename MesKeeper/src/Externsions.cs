/*
 * Runs an action on a control's UI thread, waiting for it unless async is true, and does nothing
 * when either argument is null.
 */
using System;
using System.Windows.Forms;

namespace MesKeeper
{
	static class Externsions
	{
		public static void Invoke(this Control control, Action action, bool async = false)
		{
			if (control == null || action == null) return;
			if (async) control.BeginInvoke(new Action(() => { action.Invoke(); }));
			else control.Invoke(new Action(() => { action.Invoke(); }));
		}
	}

}
