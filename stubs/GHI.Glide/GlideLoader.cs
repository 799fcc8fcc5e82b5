// Stand-in for GHI.Glide.GlideLoader and GHI.Glide.GlideTouch, see Glide.cs. The touch panel is standard
// input, one touch a line: "tap NAME", "pick VALUE" (an option of the open list, by label or value),
// "slide NAME VALUE".
using System;
using System.Globalization;
using System.Threading;
using System.Xml;
using GHI.Glide.Display;
using GHI.Glide.UI;

namespace GHI.Glide
{
    public static class GlideLoader
    {
        /// <summary>
        /// Builds the window from its XML: &lt;Glide&gt;&lt;Window Name=".."&gt; with one element per control,
        /// each with Name and, where it has them, Text, Minimum, Maximum and Value.
        /// </summary>
        public static Window LoadWindow(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            XmlElement w = (XmlElement)doc.DocumentElement.SelectSingleNode("Window");
            var window = new Window(w.GetAttribute("Name"));
            foreach (XmlNode node in w.ChildNodes)
            {
                XmlElement e = node as XmlElement;
                if (e == null) continue;
                DisplayObject obj;
                switch (e.Name)
                {
                    case "TextBlock": obj = new TextBlock() { Text = e.GetAttribute("Text") }; break;
                    case "Button": obj = new Button() { Text = e.GetAttribute("Text") }; break;
                    case "Dropdown": obj = new Dropdown() { Text = e.GetAttribute("Text") }; break;
                    case "Slider":
                        obj = new Slider() { Minimum = Number(e, "Minimum", 0), Maximum = Number(e, "Maximum", 100), Value = Number(e, "Value", 0) };
                        break;
                    case "Image": obj = new Image(); break;
                    case "DataGrid": obj = new DataGrid(); break;
                    // Only these six controls load here; GHI's Glide also builds others, such as
                    // CheckBox and TextBox, from the same XML.
                    default: throw new NotSupportedException("Glide: unknown control " + e.Name);
                }
                obj.Name = e.GetAttribute("Name");
                window.AddChild(obj);
            }
            return window;
        }

        static double Number(XmlElement e, string name, double otherwise)
        {
            string value = e.GetAttribute(name);
            return value == "" ? otherwise : double.Parse(value, CultureInfo.InvariantCulture);
        }
    }

    public static class GlideTouch
    {
        static Thread reader;

        /// <summary>Starts reading touches from standard input.</summary>
        public static void Initialize()
        {
            if (reader != null) return;
            // Touches come from console lines here, not from the touch screen that GHI's
            // GlideTouch.Initialize attaches to.
            reader = new Thread(ReadTouches) { IsBackground = true };
            reader.Start();
        }

        static void ReadTouches()
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                try
                {
                    Touch(line.Trim());
                }
                catch (Exception e)
                {
                    Console.WriteLine("touch '" + line + "' failed: " + e);
                }
            }
        }

        static void Touch(string line)
        {
            if (line == "") return;
            string[] words = line.Split(new[] { ' ' }, 2);
            string arg = words.Length > 1 ? words[1].Trim() : "";
            Window window = Glide.MainWindow;
            switch (words[0])
            {
                case "tap":
                    DisplayObject obj = window == null ? null : window.GetChildByName(arg);
                    if (obj == null) { Console.WriteLine("touch: no control " + arg); return; }
                    obj.Tap();
                    break;
                case "pick":
                    if (Glide.OpenedList == null || !Glide.OpenedList.Pick(arg)) Console.WriteLine("touch: no list option " + arg);
                    break;
                case "slide":
                    int space = arg.LastIndexOf(' ');
                    Slider slider = (window == null || space < 0) ? null : window.GetChildByName(arg.Substring(0, space)) as Slider;
                    if (slider == null) { Console.WriteLine("touch: no slider " + arg); return; }
                    slider.Slide(double.Parse(arg.Substring(space + 1), CultureInfo.InvariantCulture));
                    break;
                default:
                    Console.WriteLine("touch: unknown '" + line + "' (tap NAME, pick VALUE, slide NAME VALUE)");
                    break;
            }
        }
    }
}
