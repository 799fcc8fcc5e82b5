// Stand-in for GHI.Glide (the GHI touch-panel UI library): the "screen" is standard output. Whenever the
// main window is set, or a control of it is invalidated, and what it shows has changed, every named control
// of the window (and the open list's options) is printed between "[screen NAME]" and "[/screen]".
using System;
using System.Collections;
using System.Text;
using GHI.Glide.Display;
using GHI.Glide.UI;
using Microsoft.SPOT.Presentation.Media;

namespace GHI.Glide
{
    public delegate void OnTap(object sender);
    public delegate void OnTapOption(object sender, TapOptionEventArgs args);
    public delegate void OnClose(object sender);
    public delegate void OnValueChanged(object sender);

    public class TapOptionEventArgs
    {
        public int Index;
        public string Label;
        public object Value;

        public TapOptionEventArgs(int index, string label, object value)
        {
            Index = index;
            Label = label;
            Value = value;
        }
    }

    public enum Direction { Up, Down, Left, Right }

    public static class Colors
    {
        // The Micro Framework keeps a colour as 0xBBGGRR.
        public static readonly Color Black = (Color)0x000000;
        public static readonly Color Red = (Color)0x0000FF;
        public static readonly Color Green = (Color)0x00FF00;
        public static readonly Color White = (Color)0xFFFFFF;

        internal static string Name(Color color)
        {
            if (color == Red) return "red";
            if (color == Green) return "green";
            if (color == White) return "white";
            return color == Black ? "black" : ((uint)color).ToString("X6");
        }
    }

    public static class Glide
    {
        static readonly object screenLock = new object();
        static Window mainWindow;
        static List openList;
        static string shown;

        public static Window MainWindow
        {
            get { return mainWindow; }
            set
            {
                lock (screenLock)
                {
                    mainWindow = value;
                    Render();
                }
            }
        }

        internal static List OpenedList
        {
            get { return openList; }
        }

        public static void OpenList(object sender, List list)
        {
            lock (screenLock)
            {
                openList = list;
                Render();
            }
        }

        public static void CloseList()
        {
            lock (screenLock)
            {
                openList = null;
                Render();
            }
        }

        /// <summary>Redraws the screen when the control belongs to the main window.</summary>
        internal static void Invalidate(DisplayObject obj)
        {
            lock (screenLock)
            {
                if (obj == mainWindow || (obj != null && obj.Parent == mainWindow)) Render();
            }
        }

        static void Render()
        {
            if (mainWindow == null) return;
            var sb = new StringBuilder();
            sb.Append("[screen ").Append(mainWindow.Name).Append("]\n");
            foreach (DisplayObject child in mainWindow.Children)
            {
                if (child.Name == null || child.Name == "") continue;
                sb.Append("  ").Append(child.Name).Append(": ").Append(child.ScreenText()).Append('\n');
            }
            if (openList != null)
            {
                foreach (object[] option in openList.Options)
                    sb.Append("  [list] ").Append(option[0]).Append(" = ").Append(option[1]).Append('\n');
            }
            sb.Append("[/screen]");
            string screen = sb.ToString();
            if (screen == shown) return;
            shown = screen;
            Console.WriteLine(screen);
        }
    }

    public class Steps
    {
        public int SlideWindow;
    }

    public static class Tween
    {
        public static Steps NumSteps = new Steps();

        /// <summary>The slide ends with the target window shown; the stand-in shows it at once.</summary>
        public static void SlideWindow(Window fromWindow, Window toWindow, Direction direction)
        {
            Glide.MainWindow = toWindow;
        }
    }
}
