/*
 * Writes one snappyHexMeshDict entry into one system file per region, named "snappyHexMeshDict."
 * plus the region. AllRegions therefore targets three files and AirVeg two. The three overloads
 * differ only in value type; string and double entries are never appended, while dictionary
 * entries let the caller choose.
 */
namespace OutdoorPlus
{
    using MetaFOAM;

    internal static class MeshDictHelper
    {
        /// <summary>
        /// Region names double as file-name suffixes, e.g. "snappyHexMeshDict.terrain".
        /// </summary>
        internal static readonly string[] AllRegions = { "air", "veg", "terrain" };
        internal static readonly string[] AirVeg = { "air", "veg" };

        internal static void Add(Setting setting, EntryKey key, string value, string[] regions)
        {
            foreach (string region in regions)
            {
                setting.AddEntry(new Entry(
                    new Address(TopFolder.SYSTEM, "snappyHexMeshDict." + region), key, value, false));
            }
        }

        internal static void Add(Setting setting, EntryKey key, double value, string[] regions)
        {
            foreach (string region in regions)
            {
                setting.AddEntry(new Entry(
                    new Address(TopFolder.SYSTEM, "snappyHexMeshDict." + region), key, value, false));
            }
        }

        internal static void Add(Setting setting, EntryKey key, Foamonary value, bool append, string[] regions)
        {
            foreach (string region in regions)
            {
                setting.AddEntry(new Entry(
                    new Address(TopFolder.SYSTEM, "snappyHexMeshDict." + region), key, value, append));
            }
        }
    }
}
