/*
 * Loads each listed font resource once into a table keyed by its resource enum, so Display's
 * shared fntTable hands the same font objects to every form instead of reloading them.
 */
using System.Collections;
using Resources = EmbeddedDevice.Resources;

namespace EmbeddedDevice
{
    internal partial class Display
    {
        private class Fonts
        {
            private Hashtable fntTable = new Hashtable();

            /// <summary>
            /// A font not added here comes back from Get as null, not as the fallback, because a
            /// Hashtable lookup of a missing key returns null.
            /// </summary>
            public Fonts()
            {
                fntTable.Add(Resources.FontResources.segoe12, Resources.GetFont(Resources.FontResources.segoe12));
                fntTable.Add(Resources.FontResources.segoe18, Resources.GetFont(Resources.FontResources.segoe18));
                fntTable.Add(Resources.FontResources.segoe24, Resources.GetFont(Resources.FontResources.segoe24));
                fntTable.Add(Resources.FontResources.segoe32, Resources.GetFont(Resources.FontResources.segoe32));
                fntTable.Add(Resources.FontResources.segoe32bold, Resources.GetFont(Resources.FontResources.segoe32bold));
                fntTable.Add(Resources.FontResources.symbol18, Resources.GetFont(Resources.FontResources.symbol18));
                fntTable.Add(Resources.FontResources.symbol24, Resources.GetFont(Resources.FontResources.symbol24));
                fntTable.Add(Resources.FontResources.symbol32, Resources.GetFont(Resources.FontResources.symbol32));
            }

            public Microsoft.SPOT.Font Get(Resources.FontResources Name)
            {
                try
                {
                    // Returns the cached font; only if the lookup throws is segoe12 returned
                    // instead.
                    return (Microsoft.SPOT.Font)fntTable[Name];
                }
                catch
                {
                    return (Microsoft.SPOT.Font)fntTable[Resources.FontResources.segoe12];
                }

            }

        }

    }
}
