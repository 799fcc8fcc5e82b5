// Stand-in for GHI.Glide.UI (the Glide controls), see Glide.cs. Each control prints its text on the screen.
using System;
using System.Collections;
using GHI.Glide.Display;
using Microsoft.SPOT;
using Microsoft.SPOT.Presentation.Media;

namespace GHI.Glide.UI
{
    public class TextBlock : DisplayObject
    {
        public string Text = "";
        public Font Font;
        public Color FontColor = Colors.Black;

        internal override string ScreenText()
        {
            return Text + (FontColor == Colors.Black ? "" : " {" + Colors.Name(FontColor) + "}");
        }
    }

    public class Button : DisplayObject
    {
        public string Text = "";
        public Font Font;
        public Color FontColor = Colors.Black;

        internal override string ScreenText()
        {
            return "[" + Text + "]";
        }
    }

    public class Dropdown : DisplayObject
    {
        public string Text = "";
        public Font Font;
        /// <summary>Each option is object[] { label, value }.</summary>
        public ArrayList Options = new ArrayList();

        internal override string ScreenText()
        {
            return "[" + Text + " v]";
        }
    }

    /// <summary>The list a dropdown opens; a pick raises TapOptionEvent and then closes the list.</summary>
    public class List : DisplayObject
    {
        public ArrayList Options;
        public int Width;

        public event OnTapOption TapOptionEvent;
        public event OnClose CloseEvent;

        public List(ArrayList options, int width)
        {
            Options = options;
            Width = width;
        }

        /// <summary>Picks the option whose label or value is given; false when there is none.</summary>
        public bool Pick(string labelOrValue)
        {
            for (int i = 0; i < Options.Count; i++)
            {
                object[] option = (object[])Options[i];
                if (labelOrValue == option[0].ToString() || labelOrValue == option[1].ToString())
                {
                    if (TapOptionEvent != null) TapOptionEvent(this, new TapOptionEventArgs(i, option[0].ToString(), option[1]));
                    if (CloseEvent != null) CloseEvent(this);
                    return true;
                }
            }
            return false;
        }
    }

    public class Slider : DisplayObject
    {
        public double Minimum;
        public double Maximum = 100;
        public double Value;

        public event OnValueChanged ValueChangedEvent;

        /// <summary>A slide to the value, kept within Minimum and Maximum.</summary>
        public void Slide(double value)
        {
            Value = Math.Max(Minimum, Math.Min(Maximum, value));
            if (ValueChangedEvent != null) ValueChangedEvent(this);
            Invalidate();
        }

        internal override string ScreenText()
        {
            return "<" + Value.ToString("0.##") + ">";
        }
    }

    public class Image : DisplayObject
    {
        public Bitmap Bitmap;

        internal override string ScreenText()
        {
            return Bitmap == null ? "(no image)" : "(image)";
        }
    }

    public class DataGrid : DisplayObject
    {
        public Font Font;
    }
}
