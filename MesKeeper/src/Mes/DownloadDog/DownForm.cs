/*
 * Hosts a DownPanel in a topmost window that starts the download on load and refuses to close
 * while files remain pending. Closing when idle tells the panel to break, and when the folder
 * choice is cancelled the form closes itself.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Apewer;

namespace MesKeeper.Mes.DownloadDog
{
    internal class DownForm : Form
    {
        private DownPanel _panel = null;

        public DownForm(Item[] items)
        {
            if (items == null) throw new ArgumentNullException("items");
            _panel = new DownPanel(items);
            ClientSize = new Size(500, 400);
            MinimumSize = new Size(500, 400);
            AutoScaleMode = AutoScaleMode.Dpi;
            StartPosition = FormStartPosition.CenterScreen;
            this.TopMost = true;
            Text = "MesKeeper";
            // Load, not the constructor, adds the panel and hooks the closing events, so they are
            // set up only once the form is being shown.
            base.Load += Load;
        }

        private void FormClosing(object sender, FormClosingEventArgs e)
        {
            // Busy is true while the downloader still counts pending items, so the close is
            // cancelled and a note goes to the panel's log instead.
            if (_panel.Busy)
            {
                _panel.Log("正在下载，不可关闭。");
                e.Cancel = true;
            }
            else
            {
                _panel.Break();
            }
        }

        private void Load(object sender, EventArgs e)
        {
            _panel.Dock = DockStyle.Fill;
            Controls.Add(_panel);

            base.FormClosing += this.FormClosing;
            FormClosed += delegate (object s, FormClosedEventArgs a)
            {
                GC.Collect();
            };

            // Download returns false when the folder dialog is cancelled. The close is then posted
            // to the UI thread from a background thread so that Load can finish first.
            if (_panel.Download())
            {
                Visible = true;
                Application.DoEvents();
                Activate();
                CenterToScreen();
            }
            else
            {
                Application.DoEvents();
                RuntimeUtility.InBackground(delegate ()
                {
                    BeginInvoke(new Action(Close));
                });
            }
        }
    }
}
