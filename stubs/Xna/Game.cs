// Stand-in for the XNA Framework 4.0 game loop (Game, GameWindow, GameTime, GraphicsDeviceManager):
// the game window is a Windows Forms form and a Windows Forms timer runs Update and Draw.
using System;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Run creates the device through the GraphicsDeviceManager, which attached itself to the game
    /// when it was constructed, and then lets a Windows Forms timer call Update, Draw and Present
    /// once per tick until the form closes. Unlike XNA's fixed-step loop, which can run several
    /// Updates to catch up before a Draw, a late tick here is never made up. Its GameTime also
    /// carries only ElapsedGameTime.
    /// </summary>
    public class Game
    {
        readonly Form form = new GameForm();
        internal GraphicsDeviceManager graphics;

        public Game()
        {
            Window = new GameWindow(form);
            InputFilter.Listen();
        }

        public ContentManager Content { get; } = new ContentManager();
        public GameWindow Window { get; }
        public bool IsMouseVisible { get; set; }
        public TimeSpan TargetElapsedTime { get; set; } = TimeSpan.FromTicks(166667);
        public GraphicsDevice GraphicsDevice => graphics.GraphicsDevice;

        public void Run()
        {
            graphics.CreateDevice();
            Initialize();
            bool busy = false;
            using (var timer = new Timer { Interval = Math.Max(1, (int)TargetElapsedTime.TotalMilliseconds) })
            {
                timer.Tick += (s, e) =>
                {
                    if (busy) return; // a dialog opened in Update runs its own loop, which ticks too
                    busy = true;
                    try
                    {
                        var time = new GameTime(TargetElapsedTime);
                        Update(time);
                        Draw(time);
                        GraphicsDevice.Present();
                    }
                    finally { busy = false; }
                };
                timer.Start();
                Application.Run(form);
            }
            UnloadContent();
        }

        public void Exit() => form.Close();

        protected virtual void Initialize() => LoadContent();
        protected virtual void LoadContent() { }
        protected virtual void UnloadContent() { }
        protected virtual void Update(GameTime gameTime) { }
        protected virtual void Draw(GameTime gameTime) { }
    }

    class GameForm : Form
    {
        // Mono raises VisibleChanged before it maps the window, so a handler that hides the window
        // would be undone by the mapping; the event is raised once the change is done.
        protected override void OnVisibleChanged(EventArgs e) => BeginInvoke((Action)(() => base.OnVisibleChanged(e)));
    }

    public class GameWindow
    {
        readonly Form form;
        internal GameWindow(Form form) { this.form = form; }
        public IntPtr Handle => form.Handle;
        public string Title { get => form.Text; set => form.Text = value; }
    }

    public class GameTime
    {
        internal GameTime(TimeSpan elapsed) { ElapsedGameTime = elapsed; }
        public TimeSpan ElapsedGameTime { get; }
    }

    public class GraphicsDeviceManager
    {
        readonly Game game;

        public GraphicsDeviceManager(Game game)
        {
            this.game = game;
            game.graphics = this;
        }

        public int PreferredBackBufferWidth { get; set; } = 800;
        public int PreferredBackBufferHeight { get; set; } = 480;
        public bool IsFullScreen { get; set; }
        public GraphicsDevice GraphicsDevice { get; private set; }
        public event EventHandler<PreparingDeviceSettingsEventArgs> PreparingDeviceSettings;

        internal void CreateDevice()
        {
            var info = new GraphicsDeviceInformation();
            info.PresentationParameters.DeviceWindowHandle = game.Window.Handle;
            PreparingDeviceSettings?.Invoke(this, new PreparingDeviceSettingsEventArgs(info));
            GraphicsDevice = new GraphicsDevice(info.PresentationParameters);
            ApplyChanges();
        }

        public void ApplyChanges() => GraphicsDevice?.Reset(PreferredBackBufferWidth, PreferredBackBufferHeight);
    }

    public class GraphicsDeviceInformation
    {
        public PresentationParameters PresentationParameters { get; } = new PresentationParameters();
    }

    public class PreparingDeviceSettingsEventArgs : EventArgs
    {
        internal PreparingDeviceSettingsEventArgs(GraphicsDeviceInformation info) { GraphicsDeviceInformation = info; }
        public GraphicsDeviceInformation GraphicsDeviceInformation { get; }
    }
}
