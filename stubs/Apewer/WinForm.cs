// Stand-in for Apewer's tray program and form helpers (Apewer.WinForm, Apewer.Surface), written from the
// callers in MesKeeper. Tray.Run shows a notify icon with a menu; Tray.Service runs the start action and blocks
// until the process is stopped (Ctrl+C, SIGINT or the end of the process), then runs the stop action.
#if NETFRAMEWORK
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace Apewer.WinForm
{

    /// <summary>A tray menu item; a null item in the menu is a separator.</summary>
    public class MenuItem
    {
        public MenuItem(string text, Action<MenuItem> action = null, object data = null) { Text = text; Action = action; Data = data; }
        public string Text { get; }
        public Action<MenuItem> Action { get; }
        public object Data { get; set; }
    }

    public sealed class Tray
    {

        private readonly Form _form;
        private readonly NotifyIcon _icon;

        private Tray()
        {
            _form = new Form { ShowInTaskbar = false, WindowState = FormWindowState.Minimized, FormBorderStyle = FormBorderStyle.FixedToolWindow, Opacity = 0 };
            _icon = new NotifyIcon { Visible = true };
        }

        /// <summary>Runs the tray (a notify icon on a hidden window) on this thread until Exit; ready is called once it is up.</summary>
        public static void Run(Action<Tray> ready)
        {
            var tray = new Tray();
            tray._form.Load += (s, e) =>
            {
                tray._form.Hide();
                ready?.Invoke(tray);
            };
            Application.Run(tray._form);
        }

        /// <summary>Runs start, then blocks until the process is stopped, then runs stop.</summary>
        public static void Service(Action start, Action stop)
        {
            var stopped = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stopped.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => stopped.Set();
            start?.Invoke();
            stopped.WaitOne();
            stop?.Invoke();
        }

        public static Icon GetExeIcon()
        {
            try { return Icon.ExtractAssociatedIcon(RuntimeUtility.ExecutablePath) ?? SystemIcons.Application; }
            catch { return SystemIcons.Application; }
        }

        public void SetIcon(Icon icon) => SyncInvoke(() => _icon.Icon = icon);

        public void SetTitle(string title) => SyncInvoke(() => { _icon.Text = title?.Length > 63 ? title.Substring(0, 63) : title; _form.Text = title; });

        public void SetMenu(MenuItem[] items)
        {
            SyncInvoke(() =>
            {
                var menu = new ContextMenuStrip();
                foreach (var item in items ?? new MenuItem[0])
                {
                    if (item == null) { menu.Items.Add(new ToolStripSeparator()); continue; }
                    var local = item;
                    var strip = new ToolStripMenuItem(item.Text) { Enabled = item.Action != null };
                    strip.Click += (s, e) => local.Action?.Invoke(local);
                    menu.Items.Add(strip);
                }
                _icon.ContextMenuStrip = menu;
            });
        }

        public void ShowTip(string text, string title = null, ToolTipIcon icon = ToolTipIcon.None)
        {
            SyncInvoke(() => _icon.ShowBalloonTip(5000, title ?? "", text ?? "", icon));
        }

        /// <summary>Runs the action on the tray's thread and waits for it.</summary>
        public void SyncInvoke(Action action)
        {
            if (action == null) return;
            if (_form.InvokeRequired) _form.Invoke(action); else action();
        }

        /// <summary>Starts the action on the tray's thread without waiting.</summary>
        public void FormBeginInvoke(Action action)
        {
            if (action != null) _form.BeginInvoke(action);
        }

        public void Exit() => Exit(null);

        /// <summary>Removes the icon, ends the tray's loop, then runs after.</summary>
        public void Exit(Action after)
        {
            SyncInvoke(() =>
            {
                _icon.Visible = false;
                _icon.Dispose();
                _form.Close();
                Application.ExitThread();
            });
            after?.Invoke();
        }

    }

}

namespace Apewer.Surface
{

    public static class FormsUtility
    {

        public static Font DefaultFont { get; } = new Font("微软雅黑", 9F);

        [DllImport("user32.dll")]
        private static extern bool ReleaseCapture();

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>Starts dragging the window with the mouse (on Windows; elsewhere nothing happens).</summary>
        public static void MoveForm(Form form)
        {
            if (form == null) return;
            try
            {
                ReleaseCapture();
                SendMessage(form.Handle, 0xA1, (IntPtr)2, IntPtr.Zero);
            }
            catch (DllNotFoundException) { }
            catch (EntryPointNotFoundException) { }
        }

    }

}
#endif
