using System;
using System.Drawing;
using System.Windows.Forms;
using Apewer;

namespace MesKeeper.DownloadDog
{
    class DownPanel : UserControl
    {
        Item[] _items;

        int _total;

        int _succeed;

        int _failed;

        bool _break;

        Downloader _downer;

        ProgressBar _progressbar;

        Label _progressstatus, _progressinfo;

        TextBox _log;

        public bool Busy
        {
            get { return _downer.Remains > 0; }
        }

        public DownPanel(Item[] items)
        {
            if (items == null) { throw new ArgumentNullException("items"); }
            _items = items;
            _total = items.Length;
            _downer = new Downloader();
            _downer.Logger = Program.Logger;
            _downer.Progress = result => Program.Invoke(() => Progress(result));
            base.Load += Load;
        }

        void Load(object sender, EventArgs e)
        {
            _progressstatus = new Label();
            _progressstatus.BackColor = Color.Transparent;
            _progressstatus.TextAlign = ContentAlignment.MiddleLeft;
            _progressstatus.Text = "正在下载";
            try
            {
                _progressstatus.Font = new Font("微软雅黑", 12);
            }
            catch { }

            _progressinfo = new Label();
            _progressinfo.BackColor = Color.Transparent;
            _progressinfo.TextAlign = ContentAlignment.MiddleRight;
            _progressinfo.Text = "";
            try
            {
                _progressinfo.Font = new Font("微软雅黑", 9);
            }
            catch { }

            _progressbar = new ProgressBar();

            _log = new TextBox();
            _log.Multiline = true;
            _log.ReadOnly = true;
            _log.BackColor = Color.White;
            _log.ScrollBars = ScrollBars.Vertical;
            try
            {
                _log.Font = new Font("微软雅黑", 9);
            }
            catch { }

            Controls.Add(_progressstatus);
            Controls.Add(_progressinfo);
            Controls.Add(_progressbar);
            Controls.Add(_log);

            base.Resize += Resize;
        }

        private void Resize(object sender, EventArgs e)
        {
            var width = Width;
            var height = Height;
            if (width < 1 || height < 1) { return; }

            _progressstatus.Location = new Point(30, 30);
            _progressstatus.Size = new Size(width - 60, 30);

            _progressinfo.Location = _progressstatus.Location;
            _progressinfo.Size = _progressstatus.Size;

            _progressbar.Location = new Point(30, 70);
            _progressbar.Size = new Size(width - 60, 20);

            _log.Location = new Point(30, 110);
            _log.Size = new Size(width - 60, height - 140);
        }

        public bool Download()
        {
            Focus();
            Log($"准备下载，共 {_total} 个文件。");

            var folderBrowserDialog = new FolderBrowserDialog();
            folderBrowserDialog.Description = "请选择用于下载的文件夹";
            if (folderBrowserDialog.ShowDialog() != DialogResult.OK)
            {
                return false;
            }

            var selectedPath = folderBrowserDialog.SelectedPath;
            _downer.DirPath = selectedPath;
            Logger.Write("DownPanel", "Dialog", "已指定文件夹。", selectedPath);
            Log("已选择文件夹 " + selectedPath + "。");

            foreach (var item in _items)
            {
                if (item == null) { continue; }
                if (item.Url.IsEmpty()) { continue; }
                if (item.Path.IsEmpty()) { continue; }
                _downer.Push(item);
            }

            return true;
        }

        public void Break()
        {
            _break = true;
            _downer.Break();
        }

        void Progress(Result result)
        {
            if (_break) { return; }
            if (result == null) { return; }
            if (result.Success) { _succeed++; }
            else { _failed++; }

            var bar = _progressbar;
            var statustext = _progressstatus;

            try
            {
                var current = Math.Max(_total - _downer.Remains, 0);
                bar.Maximum = _total;
                bar.Value = current;
                statustext.Text = current == _total ? "下载完毕" : string.Format("正在下载（{0} / {1}）", current, _total);
                if (!result.Success)
                {
                    var url = result.Item.Url ?? "";
                    var msg = result.Message ?? "";
                    var text = "下载 " + url + " 失败。" + msg;
                    Log(text);
                }
                if (current == _total)
                {
                    Log($"下载完毕，共 {_total} 个文件，成功 {_succeed} 个，失败 {_failed} 个。");
                    Log("现在您可以关闭窗口。");
                }
            }
            catch (Exception e)
            {
                Logger.Write("DownPanel", "Progress", e.Message);
            }
        }

        public void Log(string text)
        {
            if (_log == null) { return; }
            if (_break) { return; }
            var now = DateTime.Now;
            var log = TextUtility.Merge(now.Lucid(false, true, true, false), "  ", text, "\r\n");
            _log.Text += log;
            _log.Select(_log.Text.Length, 0);
            _log.ScrollToCaret();
        }
    }
}
