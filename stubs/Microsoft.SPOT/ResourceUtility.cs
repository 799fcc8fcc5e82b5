// Stand-in for Microsoft.SPOT.ResourceUtility and the Micro Framework's Font and Bitmap.
// A resource is found by its numeric id (the value of the generated enum), so the .resx names
// each entry by that number; font resources come back as Font, the rest as stored.
using System;
using System.Resources;

namespace Microsoft.SPOT
{
    public static class ResourceUtility
    {
        public static object GetObject(ResourceManager rm, Enum id)
        {
            object value = rm.GetObject(Convert.ToInt16(id).ToString());
            if (value == null)
                throw new ArgumentException("Resource not found: " + id + " (" + Convert.ToInt16(id) + ")");
            if (id.GetType().Name == "FontResources")
                return new Font((byte[])value);
            return value;
        }
    }

    /// <summary>A font resource; the screen stand-in prints text, so only the font's bytes are kept.</summary>
    public class Font
    {
        public readonly byte[] Data;

        public Font(byte[] data)
        {
            Data = data;
        }
    }

    /// <summary>An image; the screen stand-in does not draw, so only the image's bytes are kept.</summary>
    public class Bitmap
    {
        public enum BitmapImageType
        {
            Jpeg
        }

        public readonly byte[] Data;
        public readonly BitmapImageType ImageType;

        public Bitmap(byte[] imageData, BitmapImageType type)
        {
            Data = imageData;
            ImageType = type;
        }
    }
}

namespace Microsoft.SPOT.Presentation.Media
{
    /// <summary>A colour as 0xBBGGRR, as the Micro Framework keeps it.</summary>
    public enum Color : uint
    {
    }
}
