// Stand-in for GHI.Glide.Display (the Glide window and its display objects), see Glide.cs.
using System;
using System.Collections;

namespace GHI.Glide.Display
{
    public class DisplayObject
    {
        public string Name;
        public DisplayObject Parent;

        public event OnTap TapEvent;

        /// <summary>Redraws the control: the screen is printed again when it belongs to the main window.</summary>
        public void Invalidate()
        {
            Glide.Invalidate(this);
        }

        /// <summary>A touch on the control.</summary>
        public virtual void Tap()
        {
            if (TapEvent != null) TapEvent(this);
        }

        /// <summary>What the screen shows of the control.</summary>
        internal virtual string ScreenText()
        {
            return "";
        }
    }

    public class Window : DisplayObject
    {
        internal readonly ArrayList Children = new ArrayList();

        public Window() { }

        public Window(string name)
        {
            Name = name;
        }

        public void AddChild(DisplayObject child)
        {
            child.Parent = this;
            Children.Add(child);
        }

        /// <summary>Null when no control has that name.</summary>
        public DisplayObject GetChildByName(string name)
        {
            foreach (DisplayObject child in Children)
            {
                if (child.Name == name) return child;
            }
            return null;
        }

        public void Dispose() { }
    }
}
