// Stand-in for RAGE Plugin Hook's Game, drawing and natives, and for GTA V's clock, keyboard and screen.
// Each Tick advances game time by TickMilliseconds, runs the fibers that are due, then raises FrameRender.
// Draw calls and native calls are not rendered: each is recorded as a line of text in Drawn, anew each tick.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace Rage
{
    public static class Game
    {
        /// <summary>
        /// Time advances a fixed 50 ms per tick here; in the game a frame's length follows the
        /// frame rate.
        /// </summary>
        public const int TickMilliseconds = 50;
        public static readonly List<string> Drawn = new List<string>();
        private static Keys heldKey;
        private static bool keyWentDown;

        public static long Time { get; private set; }

        public static Player LocalPlayer { get; } = new Player();

        public static event EventHandler<GraphicsEventArgs> FrameRender;

        // One tick with heldKey held down; wentDown says that it went down in this tick.
        public static void Tick(Keys held = Keys.None, bool wentDown = false)
        {
            // Only one key can be down per tick here, unlike the game's keyboard.
            heldKey = held;
            keyWentDown = wentDown;
            Time += TickMilliseconds;
            Drawn.Clear();
            GameFiber.RunDue();
            FrameRender?.Invoke(null, new GraphicsEventArgs());
        }

        public static bool IsKeyDown(Keys key) => keyWentDown && key == heldKey;

        public static bool IsKeyDownRightNow(Keys key) => key != Keys.None && key == heldKey;

        public static void LogTrivial(string text) => Console.WriteLine("[LOG] " + text);

        public static void DisplayNotification(string text) => Console.WriteLine("[NOTIFICATION] " + text);

        /// <summary>
        /// The duration is ignored here; the game shows the subtitle for that many milliseconds.
        /// </summary>
        public static void DisplaySubtitle(string text, int duration) => Console.WriteLine("[SUBTITLE] " + text);

        internal static void Record(string name, params object[] args) => Drawn.Add(name + " " + string.Join(" ", args.Select(Text)));

        public static string Number(float value) => Math.Round(value, 3).ToString(CultureInfo.InvariantCulture);

        private static string Text(object arg)
        {
            switch (arg)
            {
                case string text: return "\"" + text + "\"";
                case float number: return Number(number);
                case Color color: return color.IsNamedColor ? color.Name : $"argb({color.A},{color.R},{color.G},{color.B})";
                case PointF point: return new Vector2(point.X, point.Y).ToString();
                case RectangleF rect: return $"({Number(rect.X)} {Number(rect.Y)} {Number(rect.Width)} {Number(rect.Height)})";
                default: return Convert.ToString(arg, CultureInfo.InvariantCulture);
            }
        }
    }

    public class Player
    {
        public Ped Character { get; } = new Ped();
    }

    public class GraphicsEventArgs : EventArgs
    {
        public Graphics Graphics { get; } = new Graphics();
    }

    public class Graphics
    {
        public void DrawRectangle(RectangleF rect, Color color) => Game.Record("DrawRectangle", rect, color);

        public void DrawText(string text, string font, float size, PointF position, Color color, RectangleF bounds) => Game.Record("DrawText", text, font, size, position, color, bounds);

        public void DrawLine(Vector2 start, Vector2 end, Color color) => Game.Record("DrawLine", start, end, color);
    }

    public class Texture
    {
    }
}

namespace Rage.Native
{
    public static class NativeFunction
    {
        public static T CallByName<T>(string name, params object[] args)
        {
            Game.Record(name, args);
            // No native runs here: every call gives default(T), while RAGE Plugin Hook returns the
            // native's result.
            return default(T);
        }
    }
}

namespace Rage.Attributes
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public class PluginAttribute : Attribute
    {
        public PluginAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public string Description { get; set; }

        public string Author { get; set; }

        public string EntryPoint { get; set; }
    }
}
