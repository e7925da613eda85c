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

            // return a memory stream from these bytes
            using (MemoryStream memory = new MemoryStream(iconBytes))
            {
                // return the bitmap to icon constructor
                return new Bitmap(memory);
            }
        }
    }
}
