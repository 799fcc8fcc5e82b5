/*
 * Typed access to resources embedded in the assembly. The ResourceManager is created on first use
 * and kept in a static field. GetFont, GetString and GetBytes each pass an enum id to
 * ResourceUtility.GetObject and cast the result to the expected type, so each enum member must
 * match an embedded resource of that kind.
 */
using System;

namespace EmbeddedDevice
{
    internal class Resources
    {
        private static global::System.Resources.ResourceManager manager;

        /// <summary>
        /// Created lazily on first access and reused afterwards.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(manager, null))
                {
                    manager = new global::System.Resources.ResourceManager("EmbeddedDevice.Resources", typeof(Resources).Assembly);
                }

                return manager;
            }
        }
        internal static global::Microsoft.SPOT.Font GetFont(global::EmbeddedDevice.Resources.FontResources id)
        {
            return ((global::Microsoft.SPOT.Font)(global::Microsoft.SPOT.ResourceUtility.GetObject(ResourceManager, id)));
        }

        internal static global::System.String GetString(global::EmbeddedDevice.Resources.StringResources id)
        {
            return ((global::System.String)(global::Microsoft.SPOT.ResourceUtility.GetObject(ResourceManager, id)));
        }

        internal static global::System.Byte[] GetBytes(global::EmbeddedDevice.Resources.BinaryResources id)
        {
            return ((global::System.Byte[])(global::Microsoft.SPOT.ResourceUtility.GetObject(ResourceManager, id)));
        }

        [Serializable]
        internal enum BinaryResources : short
        {
            line_blue = 23406,
        }

        [Serializable]
        internal enum FontResources : short
        {
            arial = -18483,
            segoe = -15908,
            symbol24 = 1011,
            symbol32 = 5699,
            small = 13070,
            small1 = 14787,
            NinaB1 = 16668,
            NinaB = 18060,
            segoe32bold = 18433,
            symbol18 = 20173,
            segoe32 = 21085,
            segoe24 = 24665,
            segoe18 = 29346,
            segoe12 = 29404,
        }

        /// <summary>
        /// Dashboard, Settings and PanelDisconnected hold the Glide window layouts read by Display;
        /// RemoveDiacritics holds the character pairs used to strip diacritics from program names.
        /// </summary>
        [Serializable]
        internal enum StringResources : short
        {
            Dashboard = -30612,
            RemoveDiacritics = -25093,
            PanelDisconnected = -7800,
            Settings = 10758,
        }
    }
}
