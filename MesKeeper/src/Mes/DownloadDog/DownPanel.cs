/*
 * Shows download progress for a set of items: it asks for a target folder, queues each usable item
 * into a Downloader with four worker threads, and counts each result the downloader reports.
 * Results arrive on worker threads and are marshalled to the UI thread through Program.Invoke
 * before Progress updates the bar, the status label and the log. Once Break is called, the _break
 * flag stops both progress updates and log writes, so nothing more is shown after the form starts
 * closing.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using Apewer;

namespace MesKeeper.Mes.DownloadDog
{
    internal class DownPanel : UserControl
    {
        private Item[] _items = null;
        private int _total;
        private int _succeed;
        private int _failed;
        private bool _break;

        /// <summary>
        /// Remains drops only after a worker finishes an item, successful or not, so Busy stays
        /// true until the last queued item is done.
        /// </summary>
        public bool Busy { get { return _downer.Remains > 0; } }

        public DownPanel(Item[] items)
        {
            if (items == null) throw new ArgumentNullException("items");
            _items = items;
            // _total starts as the full array length for the first log line and is recounted in
            // Download from the items actually queued.
            _total = items.Length;

            _downer = new Downloader();
            _downer.Progress = new Action<Result>(delegate (Result result)
            {
                Program.Invoke(delegate ()
                {
                    Progress(result);
                });
            });

            base.Load += this.Load;
        }

        private void Load(object sender, EventArgs e)
        {
            _progressstatus = new Label();
            _progressstatus.BackColor = Color.Transparent;
            _progressstatus.TextAlign = ContentAlignment.MiddleLeft;
            _progressstatus.Text = "正在下载";
            try { _progressstatus.Font = new Font("微软雅黑", 12); }
            catch { }
            _progressinfo = new Label();
            _progressinfo.BackColor = Color.Transparent;
            _progressinfo.TextAlign = ContentAlignment.MiddleRight;
            _progressinfo.Text = "";
            try { _progressinfo.Font = new Font("微软雅黑", 9); }
            catch { }

            _progressbar = new ProgressBar();

            _log = new TextBox();
            _log.Multiline = true;
            _log.ReadOnly = true;
            _log.BackColor = Color.White;
            _log.ScrollBars = ScrollBars.Vertical;
            try { _log.Font = new Font("微软雅黑", 9); }
            catch { }

            this.Controls.Add(_progressstatus);
            this.Controls.Add(_progressinfo);
            this.Controls.Add(_progressbar);
            this.Controls.Add(_log);

            base.Resize += this.Resize;
        }

        private void Resize(object sender, EventArgs e)
        {
            var w = this.Width;
            var h = this.Height;
            // Layout keeps a 30 pixel margin on each side; for a 500 by 400 panel the controls are
            // 440 wide and the log starts at y 110 with height 260, ending 30 pixels above the
            // bottom. The two labels share one rectangle, one left aligned and one right aligned.
            if (w < 1 || h < 1) return;
            _progressstatus.Location = new Point(30, 30);
            _progressstatus.Size = new Size(w - 60, 30);
            _progressinfo.Location = _progressstatus.Location;
            _progressinfo.Size = _progressstatus.Size;
            _progressbar.Location = new Point(30, 70);
            _progressbar.Size = new Size(w - 60, 20);

            _log.Location = new Point(30, 110);
            _log.Size = new Size(w - 60, h - 140);
        }

        /// <summary>
        /// Returns false only when the folder dialog is cancelled. Items without a Url or Path are
        /// skipped and not counted in _total.
        /// </summary>
        public bool Download()
        {
            this.Focus();
            Log("准备下载，共 " + _total + " 个文件。");

            var dialog = new FolderBrowserDialog();
            dialog.Description = "请选择用于下载的文件夹";
            // A cancelled dialog returns before anything is queued, leaving the downloader idle.
            if (dialog.ShowDialog() != DialogResult.OK) return false;

            var path = dialog.SelectedPath;
            _downer.DirPath = path;
            Logger.Write("DownPanel", "Dialog", "已指定文件夹。", path);
            Log("已选择文件夹 " + path + "。");

            // Example: five items where one is null and one has no Url queue three, so _total is 3
            // and the summary appears after the third result.
            _total = 0;
            foreach (var item in _items)
            {
                if (item == null) continue;
                if (item.Url.IsEmpty()) continue;
                if (item.Path.IsEmpty()) continue;
                _downer.Push(item);
                _total += 1;
            }

            return true;
        }

        public void Break()
        {
            // Break(false) clears the queue and stops workers from taking new items, but a
            // download already reading runs on; its result is dropped both by the Downloader and
            // by the flag here.
            _break = true;
            _downer.Break(false);
        }

        private void Progress(Result result)
        {
            if (_break)
            {
                return;
            }

            if (result == null) return;
            // Each result counts once toward _succeed or _failed, and their sum drives the bar and
            // the final summary.
            if (result.Success) _succeed += 1; else _failed += 1;

            var pb = _progressbar;
            var pstatus = _progressstatus;

            try
            {
                // Done counts the results shown here, so the summary comes once, after the last
                // result.
                var done = _succeed + _failed;

                pb.Maximum = _total;
                pb.Value = done;

                // Example: with _total 3, the second result sets the status to 正在下载（2 / 3） and the
                // third switches it to 下载完毕.
                pstatus.Text = done == _total ? "下载完毕" : string.Format("正在下载（{0} / {1}）", done, _total);


                if (!result.Success)
                {
                    var url = result.Item.Url ?? "";
                    var msg = result.Message ?? "";
                    var text = "下载 " + url + " 失败。" + msg;
                    Log(text);
                }

                // 如果完成所有下载。
                if (done == _total)
                {
                    Log(string.Format("下载完毕，共 {0} 个文件，成功 {1} 个，失败 {2} 个。", _total, _succeed, _failed));
                    Log("现在您可以关闭窗口。");
                }
            }
            catch (Exception ex)
            {
                Logger.Write("DownPanel", "Progress", ex.Message());
            }
        }

        public void Log(string text)
        {
            var log = _log;
            if (log == null) return;

            // After Break no line is appended.
            if (_break) return;

            var now = DateTime.Now;
            // Each line is the local time formatted by Lucid, two spaces and the text; the caret
            // is then moved to the end so the box scrolls to the newest line.
            var line =
                now.Lucid(false, true, true, false) + "  " +
                text + "\r\n";
            log.Text += line;
            log.Select(log.Text.Length, 0);
            log.ScrollToCaret();
        }

        #region 界面。

        private Downloader _downer;
        private ProgressBar _progressbar;
        private Label _progressstatus;
        private Label _progressinfo;
        private TextBox _log;

        #endregion
    }
}
