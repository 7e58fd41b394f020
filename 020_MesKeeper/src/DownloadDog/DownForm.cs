using System;
using System.Drawing;
using System.Windows.Forms;

namespace MesKeeper.DownloadDog
{
    class DownForm : Form
    {
        DownPanel _panel;

        public DownForm(Item[] items)
        {
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }

            _panel = new DownPanel(items);
            ClientSize = new Size(500, 400);
            MinimumSize = new Size(500, 400);
            AutoScaleMode = AutoScaleMode.Dpi;
            StartPosition = FormStartPosition.CenterScreen;
            TopMost = true;
            Text = "MesKeeper";
            base.Load += Load;
        }

        private void FormClosing(object sender, FormClosingEventArgs e)
        {
            if (_panel.Busy)
            {
                _panel.Log("正在下载，不可关闭。");
                e.Cancel = true;
                return;
            }
            _panel.Break();
        }

        private void Load(object sender, EventArgs e)
        {
            _panel.Dock = DockStyle.Fill;
            Controls.Add(_panel);
            base.FormClosing += FormClosing;

            FormClosed += (s, a) =>
            {
                GC.Collect();
            };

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
                Close();
            }
        }
    }
}
