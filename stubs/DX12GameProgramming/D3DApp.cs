// Stands in for the Direct3D 12 renderer framework (D3DApp), which neither this machine nor a
// served package provides. It keeps the members the project calls: a plain window, the pause
// flag, its position and size, and a timer that calls the app's per-frame update. It draws nothing.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DX12GameProgramming
{
    public class D3DApp : IDisposable
    {
        public Form _window;
        public bool _appPaused;

        private Timer _timer;
        private Point? _position;

        protected D3DApp(IntPtr hInstance)
        {
        }

        public Point Position
        {
            get { return _window != null ? _window.Location : _position ?? Point.Empty; }
            set { _position = value; }
        }

        public int ClientWidth { get; set; } = 640;

        public int ClientHeight { get; set; } = 480;

        /// <summary>
        /// Creates a new window each time, so Close followed by Initialize gives a fresh one, placed
        /// at Position when it was set.
        /// </summary>
        public virtual void Initialize()
        {
            Close();
            _window = new Form();
            _window.Text = GetType().Name;
            _window.ClientSize = new Size(ClientWidth, ClientHeight);
            if (_position.HasValue)
            {
                _window.StartPosition = FormStartPosition.Manual;
                _window.Location = _position.Value;
            }
        }

        /// <summary>
        /// Shows the window and starts the frame timer, then returns, so the caller's message loop
        /// pumps the window.
        /// </summary>
        public void Run()
        {
            _window.Show();
            if (_timer == null)
            {
                _timer = new Timer { Interval = 40 };
                _timer.Tick += (s, e) => { if (!_appPaused) Update(); };
                _timer.Start();
            }
        }

        protected virtual void Update()
        {
        }

        public void Close()
        {
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
            if (_window != null)
            {
                _window.Dispose();
                _window = null;
            }
        }

        public virtual void Dispose()
        {
            Close();
        }
    }
}
