// Stands in for XNA 4.0's Microsoft.Xna.Framework.Game, GraphicsDeviceManager, GameWindow and
// GameServiceContainer: the game window is a Windows Forms Form and the loop runs at a fixed 1/60 s step.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Forms = System.Windows.Forms;

namespace Microsoft.Xna.Framework
{
    public class GameServiceContainer : IServiceProvider
    {
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        public void AddService(Type type, object provider)
        {
            // A second service of the same type replaces the first here, whereas XNA's AddService
            // throws ArgumentException when that type is already registered.
            services[type] = provider;
        }

        public object GetService(Type type)
        {
            object provider;
            services.TryGetValue(type, out provider);
            return provider;
        }
    }

    public class Game : IDisposable
    {
        /// <summary>
        /// Integer division gives 166666 ticks (10,000,000 / 60). XNA's default TargetElapsedTime
        /// is 166667 ticks, so total game time here falls one tick further behind XNA's with each
        /// update.
        /// </summary>
        private static readonly TimeSpan Step = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);

        private readonly GameServiceContainer services = new GameServiceContainer();
        private readonly GameWindow window = new GameWindow();
        private bool exitRequested;
        internal GraphicsDeviceManager graphicsDeviceManager;

        public Game()
        {
            Content = new ContentManager(services);
        }

        public GameServiceContainer Services { get { return services; } }

        public ContentManager Content { get; set; }

        public GraphicsDevice GraphicsDevice
        {
            get { return graphicsDeviceManager == null ? null : graphicsDeviceManager.GraphicsDevice; }
        }

        public void Run()
        {
            if (graphicsDeviceManager != null)
            {
                graphicsDeviceManager.CreateDevice();
                window.Open(graphicsDeviceManager.PreferredBackBufferWidth, graphicsDeviceManager.PreferredBackBufferHeight,
                    graphicsDeviceManager.IsFullScreen);
            }
            else
            {
                window.Open(800, 480, false);
            }

            Initialize();

            // Game time advances one step per Update; real time only paces the loop, and a late frame
            // is not caught up.
            Stopwatch clock = Stopwatch.StartNew();
            TimeSpan next = Step;
            TimeSpan total = TimeSpan.Zero;
            while (!exitRequested && !window.IsClosed)
            {
                Forms.Application.DoEvents();
                if (exitRequested || window.IsClosed)
                    break;

                TimeSpan wait = next - clock.Elapsed;
                if (wait > TimeSpan.Zero)
                    Thread.Sleep(wait);
                next = (clock.Elapsed > next + Step ? clock.Elapsed : next) + Step;

                total += Step;
                GameTime gameTime = new GameTime(total, Step);
                Update(gameTime);
                if (exitRequested)
                    break;
                if (BeginDraw())
                {
                    Draw(gameTime);
                    EndDraw();
                }
            }

            UnloadContent();
            window.Close();
        }

        public void Exit()
        {
            exitRequested = true;
        }

        protected virtual void Initialize()
        {
            LoadContent();
        }

        protected virtual void LoadContent()
        {
        }

        protected virtual void UnloadContent()
        {
        }

        protected virtual void Update(GameTime gameTime)
        {
        }

        protected virtual bool BeginDraw()
        {
            return true;
        }

        protected virtual void Draw(GameTime gameTime)
        {
        }

        protected virtual void EndDraw()
        {
        }

        public void Dispose()
        {
            window.Close();
            if (Content != null)
                Content.Unload();
        }
    }

    public class GraphicsDeviceManager : IGraphicsDeviceService
    {
        public GraphicsDeviceManager(Game game)
        {
            PreferredBackBufferWidth = 800;
            PreferredBackBufferHeight = 480;
            GraphicsProfile = GraphicsProfile.Reach;
            game.graphicsDeviceManager = this;
            game.Services.AddService(typeof(IGraphicsDeviceService), this);
        }

        public int PreferredBackBufferWidth { get; set; }

        public int PreferredBackBufferHeight { get; set; }

        public bool IsFullScreen { get; set; }

        /// <summary>
        /// This is stored but never read, since the loop paces itself with a Stopwatch and sleeps
        /// whatever this holds. It also starts false, where XNA's default is true.
        /// </summary>
        public bool SynchronizeWithVerticalRetrace { get; set; }

        public GraphicsProfile GraphicsProfile { get; set; }

        public GraphicsDevice GraphicsDevice { get; private set; }

        internal void CreateDevice()
        {
            PresentationParameters pp = new PresentationParameters();
            pp.BackBufferWidth = PreferredBackBufferWidth;
            pp.BackBufferHeight = PreferredBackBufferHeight;
            GraphicsDevice = new GraphicsDevice(GraphicsAdapter.DefaultAdapter, GraphicsProfile, pp);
        }
    }

    // The game window: a Form whose key and mouse events feed Keyboard and Mouse.
    public class GameWindow
    {
        private GameForm form;
        private readonly KeyFilter keyFilter = new KeyFilter();

        internal bool IsClosed { get; private set; }

        internal void Open(int width, int height, bool fullScreen)
        {
            form = new GameForm();
            form.Text = Forms.Application.ProductName;
            form.ClientSize = new System.Drawing.Size(width, height);
            form.StartPosition = Forms.FormStartPosition.CenterScreen;
            // Full screen here is only a borderless, maximized form over the desktop, and the
            // display mode is left alone; XNA's switches the display to the back-buffer size.
            if (fullScreen)
            {
                form.FormBorderStyle = Forms.FormBorderStyle.None;
                form.WindowState = Forms.FormWindowState.Maximized;
            }
            // Keys are read for the whole thread, as XNA's Keyboard reads them, so they still reach
            // the game while one of its tool windows has the focus.
            Forms.Application.AddMessageFilter(keyFilter);
            form.Deactivate += OnDeactivate;
            form.MouseMove += OnMouse;
            form.MouseDown += OnMouse;
            form.MouseUp += OnMouse;
            form.FormClosed += OnFormClosed;
            IsClosed = false;
            form.Show();
        }

        internal void Close()
        {
            Forms.Application.RemoveMessageFilter(keyFilter);
            if (form != null && !IsClosed)
                form.Close();
            IsClosed = true;
        }

        private static Keys ToKey(Forms.Keys code)
        {
            // The window reports Control, Shift and Alt without their side; they count as the left one.
            if (code == Forms.Keys.ControlKey || code == Forms.Keys.LControlKey)
                return Keys.LeftControl;
            if (code == Forms.Keys.RControlKey)
                return Keys.RightControl;
            if (code == Forms.Keys.ShiftKey || code == Forms.Keys.LShiftKey)
                return Keys.LeftShift;
            if (code == Forms.Keys.RShiftKey)
                return Keys.RightShift;
            if (code == Forms.Keys.Menu || code == Forms.Keys.LMenu)
                return Keys.LeftAlt;
            if (code == Forms.Keys.RMenu)
                return Keys.RightAlt;
            return (Keys)(int)code;
        }

        private void OnDeactivate(object sender, EventArgs e)
        {
            Keyboard.SetPressedKeys();
        }

        private void OnFormClosed(object sender, Forms.FormClosedEventArgs e)
        {
            IsClosed = true;
        }

        private void OnMouse(object sender, Forms.MouseEventArgs e)
        {
            Forms.MouseButtons b = Forms.Control.MouseButtons;
            Mouse.Set(new MouseState(e.X, e.Y,
                (b & Forms.MouseButtons.Left) != 0 ? ButtonState.Pressed : ButtonState.Released,
                (b & Forms.MouseButtons.Middle) != 0 ? ButtonState.Pressed : ButtonState.Released,
                (b & Forms.MouseButtons.Right) != 0 ? ButtonState.Pressed : ButtonState.Released));
        }

        private class KeyFilter : Forms.IMessageFilter
        {
            public bool PreFilterMessage(ref Forms.Message m)
            {
                // WM_KEYDOWN and WM_SYSKEYDOWN (with Alt), WM_KEYUP and WM_SYSKEYUP.
                if (m.Msg == 0x100 || m.Msg == 0x104)
                    Keyboard.SetKey(ToKey((Forms.Keys)(int)m.WParam), true);
                else if (m.Msg == 0x101 || m.Msg == 0x105)
                    Keyboard.SetKey(ToKey((Forms.Keys)(int)m.WParam), false);
                return false;
            }
        }

        private class GameForm : Forms.Form
        {
            // Arrow keys, Tab and Enter reach KeyDown instead of moving the focus.
            protected override bool IsInputKey(Forms.Keys keyData)
            {
                return true;
            }
        }
    }
}
