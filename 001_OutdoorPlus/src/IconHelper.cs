namespace OutdoorPlus
{
    using System.Drawing;
    using System.IO;

    internal static class IconHelper
    {
        /// <summary>
        /// Returns null for null input instead of throwing, so callers can pass absent resources
        /// directly.
        /// </summary>
        internal static Bitmap FromResource(this byte[] iconBytes)
        {
            if (iconBytes == null)
            {
                return null;
            }

            // the bitmap keeps its memory stream open for its lifetime
            return new Bitmap(new MemoryStream(iconBytes));
        }
    }
}
