// Stand-in for GTA IV and its .NET ScriptHook: scripts, timers, keys, console commands and drawing.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace GTA
{
    /// <summary>
    /// Script, Timer and the drawing types hold events and settings that Host drives: it raises
    /// ticks, key presses and per-frame drawing, fires due timers through RunIfDue, and reads what
    /// Graphics recorded, since nothing is drawn.
    /// </summary>
    public delegate void KeyEventHandler(object sender, KeyEventArgs e);
    public delegate void GraphicsEventHandler(object sender, GraphicsEventArgs e);
    public delegate void ConsoleCommandDelegate(ParameterCollection parameters);

    public abstract class Script
    {
        internal readonly Dictionary<string, ConsoleCommandDelegate> Commands = new Dictionary<string, ConsoleCommandDelegate>();
        internal int NextTick;

        public event EventHandler Tick;
        public event KeyEventHandler KeyDown;
        public event KeyEventHandler KeyUp;
        public event GraphicsEventHandler PerFrameDrawing;

        protected Script()
        {
            Player = Game.LocalPlayer;
            Resources = new Resources(GetType().Assembly);
            Interval = 0;
        }

        public int Interval { get; set; }
        public Player Player { get; private set; }
        public Resources Resources { get; private set; }

        public bool isKeyPressed(Keys key) { return Host.HeldKeys.Contains(key); }

        public static bool Exists(HandleObject thing) { return Game.Exists(thing); }

        public void BindConsoleCommand(string name, ConsoleCommandDelegate handler) { Commands[name.ToLowerInvariant()] = handler; }

        internal void RaiseTick() { Tick?.Invoke(this, EventArgs.Empty); }
        internal void RaiseKey(bool down, Keys key)
        {
            var handler = down ? KeyDown : KeyUp;
            handler?.Invoke(this, new KeyEventArgs(key));
        }
        internal void RaiseDrawing(Graphics g) { PerFrameDrawing?.Invoke(this, new GraphicsEventArgs(g)); }
    }

    public class Timer
    {
        private int startedAt, lastFired;

        public Timer() { Host.Timers.Add(this); }

        public event EventHandler Tick;
        public int Interval { get; set; }
        public bool isRunning { get; private set; }
        public int ElapsedTime { get { return isRunning ? Host.Now - startedAt : 0; } }

        public void Start()
        {
            isRunning = true;
            startedAt = lastFired = Host.Now;
        }

        public void Stop() { isRunning = false; }

        internal void RunIfDue()
        {
            if (isRunning && Host.Now - lastFired >= Interval)
            {
                lastFired = Host.Now;
                Tick?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public class KeyEventArgs : EventArgs
    {
        public KeyEventArgs(Keys key) { Key = key; }
        public Keys Key { get; private set; }
    }

    public class ParameterCollection : List<string>
    {
        public ParameterCollection(IEnumerable<string> parameters) : base(parameters) { }
    }

    public class GraphicsEventArgs : EventArgs
    {
        public GraphicsEventArgs(Graphics graphics) { Graphics = graphics; }
        public Graphics Graphics { get; private set; }
    }

    [Flags]
    public enum TextAlignment { VerticalCenter = 4, NoClip = 256 }

    public enum FontScaling { FontSize }

    /// <summary>What one frame draws, kept for the host side to read.</summary>
    public class Graphics
    {
        public class Drawn
        {
            public Texture Texture;
            public string Text;
            public RectangleF Rectangle;
            public Color Color;
        }

        public List<Drawn> Items { get; } = new List<Drawn>();

        public void DrawSprite(Texture texture, RectangleF rectangle, Color color)
        {
            Items.Add(new Drawn { Texture = texture, Rectangle = rectangle, Color = color });
        }

        /// <summary>
        /// The alignment argument is ignored here, and the text is only stored with its rectangle
        /// and color, where the game would draw it on screen with that alignment.
        /// </summary>
        public void DrawText(string text, RectangleF rectangle, TextAlignment alignment, Color color)
        {
            Items.Add(new Drawn { Text = text, Rectangle = rectangle, Color = color });
        }

        public RectangleF GetRadarRectangle(FontScaling scaling)
        {
            Size screen = Game.Resolution;
            return new RectangleF(screen.Width * 0.03f, screen.Height * 0.72f, screen.Width * 0.14f, screen.Height * 0.24f);
        }
    }

    public class Texture
    {
        public Texture(string name, byte[] data) { Name = name; Data = data; }
        public string Name { get; private set; }
        public byte[] Data { get; private set; }
    }

    public class Resources
    {
        private readonly Assembly assembly;

        public Resources(Assembly assembly) { this.assembly = assembly; }

        /// <summary>Loads the embedded resource of that name from the script's own assembly.</summary>
        public Texture GetTexture(string name)
        {
            using (Stream stream = assembly.GetManifestResourceStream(name))
            {
                if (stream == null)
                {
                    throw new FileNotFoundException("No embedded resource " + name + " in " + assembly.GetName().Name);
                }
                var data = new MemoryStream();
                stream.CopyTo(data);
                return new Texture(name, data.ToArray());
            }
        }
    }
}
