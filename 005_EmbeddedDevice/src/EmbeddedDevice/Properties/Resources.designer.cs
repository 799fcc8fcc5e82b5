using System;

using GHI.Glide;
using GHI.Glide.UI;
using GHI.Glide.Display;

using EmbeddedDevice;
using EmbeddedDevice.Properties;

namespace EmbeddedDevice.Properties
{
    internal class Resources
    {
        static System.Resources.ResourceManager manager;

        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (manager == null)
                {
                    manager = new System.Resources.ResourceManager("EmbeddedDevice.Properties.Resources", typeof(Resources).Assembly);
                }
                return manager;
            }
        }
        internal static Microsoft.SPOT.Font GetFont(Resources.FontResources id)
        {
            return (Microsoft.SPOT.Font)Microsoft.SPOT.ResourceUtility.GetObject(ResourceManager, id);
        }

        [System.Serializable]
        internal enum FontResources : short
        {
            small = 13070,
            NinaB = 18060
        }

    }
}
