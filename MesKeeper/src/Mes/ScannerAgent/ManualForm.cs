/*
 * Shows a small borderless, top-most window for typing scan codes by hand. Its width comes from
 * the constructor and its height is 100; Adjust places every control relative to the current Width
 * on load and on every resize. Focus changes on the text box swap the whole color scheme. Return
 * hands the trimmed text to Runner.Instance.Received, and SetRead and SetScan write a time-stamped
 * status line from any thread. WndProc lets the window be dragged from any point and, when
 * Resizeable is set, resized from its edges.
 */
using Apewer;
using Apewer.Surface;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MesKeeper.Mes.ScannerAgent
{
    // 手动输入栏。
    internal class ManualForm : Form
    {
        /// <summary>
        /// Used only for the first ClientSize; after that, layout follows the form's actual Width.
        /// </summary>
        int _width;

        #region 界面

        System.ComponentModel.IContainer _components;
        UserControl _wall;
        UserControl _edge;
        TextBox _input;
        Label _title, _content;
        bool _resizeable;

        /// <summary>
        /// Layout is suspended while the form's properties and controls are set, so nothing is laid
        /// out half-built. KeyPreview lets the form see key events before its controls do.
        /// </summary>
        void InitializeComponent()
        {
            SuspendLayout();
            AutoScaleMode = AutoScaleMode.None;
            Font = FormsUtility.DefaultFont;
            ClientSize = new Size(_width, 100);
            // 规则
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            KeyPreview = true;
            ShowInTaskbar = false;
            TopMost = true;
            // 控件初始化。
            InitControls();
            ResumeLayout(false);
        }

        public ManualForm(int width)
        {
            _width = width;
            InitializeComponent();
            // Must run after InitializeComponent, because it recolors controls created in
            // InitControls. It puts the window in its unfocused palette.
            InputLostFocus();
            Load += (s, e) =>
            {
                Opacity = 0.9;
                // Adjust runs again on Load because the controls' sizes depend on the final Width.
                Adjust();
            };
        }
        #endregion

        /// <summary>
        /// 初始化界面控件。
        /// </summary>
        void InitControls()
        {
            // The 1-pixel padding leaves a thin frame of the form's own BackColor around the
            // docked wall. InputGotFocus and InputLostFocus switch that frame between dark and
            // light gray.
            Padding = new Padding(1);
            BackColor = Color.LightGray;
            // A press on the form, wall, title or content label all call MoveForm, so the whole
            // window acts as a drag handle.
            MouseDown += (s, e) => FormsUtility.MoveForm(this);
            Resize += (s, e) => Adjust();
            // 墙
            {
                _wall = new UserControl();
                _wall.BackColor = Color.PaleTurquoise;
                _wall.Dock = DockStyle.Fill;
                _wall.MouseDown += (s, e) => FormsUtility.MoveForm(this);
            }
            // 标题栏。
            {
                _title = new Label();
                _title.BackColor = Color.PaleTurquoise;
                _title.ForeColor = Color.Black;
                _title.AutoSize = false;
                _title.Font = new Font(SystemFonts.CaptionFont.FontFamily, 9F);
                _title.Text = "Manual Scan";
                _title.MouseDown += (s, e) => FormsUtility.MoveForm(this);
            }
            // 【沿】我是当前输入框的边。
            {
                _edge = new UserControl();
                _edge.BackColor = Color.White;
                // The white edge is a larger box behind the borderless text box. A click on its
                // margin puts focus back in the input.
                _edge.Click += (s, e) => _input.Focus();
            }
            // 输入框
            {
                _input = new TextBox();
                _input.BackColor = Color.White;
                _input.AutoSize = false;
                _input.BorderStyle = BorderStyle.None;
                _input.Font = new Font("Consolas", 18F);
                _input.Text = "";
                _input.GotFocus += (s, e) => InputGotFocus();
                _input.LostFocus += (s, e) => InputLostFocus();
                _input.KeyDown += (s, e) => Input(e);
            }
            // 内容栏。
            {
                _content = new Label();
                _content.BackColor = Color.PaleTurquoise;
                _content.AutoSize = false;
                _content.Font = new Font(SystemFonts.CaptionFont.FontFamily, 9F);
                _content.Text = "";
                _content.MouseDown += (s, e) => FormsUtility.MoveForm(this);
            }
            // 添加控件。
            Controls.Add(_wall);
            Controls.Add(_edge);
            Controls.Add(_title);
            Controls.Add(_input);
            Controls.Add(_content);
            // 调整控件的 Z 轴顺序。
            _edge.BringToFront();
            _title.BringToFront();
            _input.BringToFront();
            _content.BringToFront();
        }

        /// <summary>
        /// 调整界面控件。
        /// </summary>
        void Adjust()
        {
            // Example with Width 400: the title is 380x20 at (10,7), the edge 380x40 at (10,30),
            // the input 370x30 at (15,35), leaving a 5-pixel white margin, and the content 380x20
            // at (10,75).
            _title.Location = new Point(10, 7);
            _title.Size = new Size(this.Width - 20, 20);
            _edge.Location = new Point(10, 30);
            _edge.Size = new Size(this.Width - 20, 40);
            _input.Location = new Point(15, 35);
            _input.Size = new Size(this.Width - 30, 30);
            _content.Location = new Point(10, 75);
            _content.Size = new Size(this.Width - 20, 20);
        }

        void InputGotFocus()
        {
            // The focused palette uses orange panels with white text and a darker frame, so it is
            // plain when typed keys will reach the input.
            this.BackColor = Color.DarkGray;
            _wall.BackColor = Color.DarkOrange;
            _title.BackColor = Color.DarkOrange;
            _content.BackColor = Color.DarkOrange;
            _title.ForeColor = Color.White;
            _content.ForeColor = Color.White;
        }

        void InputLostFocus()
        {
            this.BackColor = Color.LightGray;
            _wall.BackColor = Color.PaleTurquoise;
            _title.BackColor = Color.PaleTurquoise;
            _content.BackColor = Color.PaleTurquoise;
            _title.ForeColor = Color.Black;
            _content.ForeColor = Color.Black;
        }

        void Input(KeyEventArgs e)
        {
            // Only Return submits. The text is trimmed and passed on even when empty, then the box
            // is cleared for the next code.
            if (e.KeyData == Keys.Return)
            {
                Runner.Instance.Received(_input.Text.ToTrim());
                _input.Text = "";
            }
        }

        public void SetRead(string content)
        {
            // Empty content is ignored here, while SetScan always writes its line.
            if (content.IsEmpty()) { return; }
            var text = DateTime.Now.Lucid(false, true, true, false) + "  Read  " + content;
            // When called from a non-UI thread, the update is marshalled through Invoke, which
            // waits until the label is set. The assignment's string value is why a Func<string>
            // fits.
            if (this.InvokeRequired) { this.Invoke(new Func<string>(() => _content.Text = text)); return; }
            _content.Text = text;
        }

        public void SetScan(string content)
        {
            // Format is the time, then "Scan" and the content, so a scan and a read can be told
            // apart in the single status line.
            var text = DateTime.Now.Lucid(false, true, true, false) + "  Scan  " + content;
            if (this.InvokeRequired) { this.Invoke(new Func<string>(() => _content.Text = text)); return; }
            _content.Text = text;
        }

        /// <summary>
        /// 获取或设置一个值，该值指示是否可调整大小。
        /// </summary>
        public bool Resizeable { get { return _resizeable; } set { _resizeable = value; } }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _components != null) { _components.Dispose(); }
            base.Dispose(disposing);
        }

        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                // The base handles this message first. Only when Resizeable is true is its result
                // replaced, according to a 5-pixel zone along the client edges.
                case 0x0084:
                    base.WndProc(ref m);
                    // 判断是否可调整窗体大小。
                    if (!Resizeable) { return; }
                    // 判断窗体位置。
                    var vPoint = new Point((int)m.LParam & 0xFFFF, (int)m.LParam >> 16 & 0xFFFF);
                    // lParam carries screen X in its low 16 bits and Y in the next 16, converted
                    // here to client coordinates. Example on a 400x100 client: (3,50) is on the
                    // left band but not near the top or bottom, so the result becomes 10.
                    vPoint = PointToClient(vPoint);
                    // Corners are tested inside the left and right bands before the plain edges,
                    // so a point within 5 pixels of two edges gets the corner value.
                    if (vPoint.X <= 5)
                    {
                        if (vPoint.Y <= 5)
                            m.Result = (IntPtr)(13);
                        else if (vPoint.Y >= ClientSize.Height - 5)
                            m.Result = (IntPtr)(16);
                        else
                            m.Result = (IntPtr)(10);
                    }
                    else if (vPoint.X >= ClientSize.Width - 5)
                    {
                        if (vPoint.Y <= 5)
                            m.Result = (IntPtr)(14);
                        else if (vPoint.Y >= ClientSize.Height - 5)
                            m.Result = (IntPtr)(17);
                        else
                            m.Result = (IntPtr)(11);
                    }
                    else if (vPoint.Y <= 5)
                    {
                        m.Result = (IntPtr)(12);
                    }
                    else if (vPoint.Y >= ClientSize.Height - 5)
                    {
                        m.Result = (IntPtr)(15);
                    }
                    break;

                case 0x0201:    // 鼠标左键按下的消息
                    m.Msg = 0x00A1; // 更改消息为非客户区按下鼠标
                    m.LParam = IntPtr.Zero; // 默认值
                    m.WParam = new IntPtr(2);  // 鼠标放在标题栏内
                    // After the rewrite, a left press anywhere on the form's own surface is
                    // handled as a press on a title bar. That lets the window be dragged from any
                    // point.
                    base.WndProc(ref m);
                    break;

                default:
                    base.WndProc(ref m);
                    break;
            }
        }

        protected delegate void Invoker();

        protected void Optimize()
        {
            // UpdateStyles at the end is what applies these style flags to the window.
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            this.SetStyle(ControlStyles.DoubleBuffer, true);
            this.UpdateStyles();
        }
    }
}
