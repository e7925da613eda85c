using System;

using Grasshopper.Kernel.Types;

namespace OutdoorPlus
{
    /// <summary>
    /// Resolves an input into a Weather object.
    /// Currently accepts a Weather object or an EPW file-path string (wrapped in a Weather).
    /// </summary>
    internal static class WeatherInput
    {
        /// <summary>
        /// Try to resolve <paramref name="raw"/> into a Weather object.
        /// Returns false with <paramref name="error"/> set when the input is missing or invalid.
        /// </summary>
        public static bool TryResolve(object? raw, out MetaFOAM.Weather? weather, out string? error)
        {
            weather = null;
            error = null;

            // Values wrapped by generic parameters are unwrapped first, so a wrapped Weather or
            // path string is still recognised.
            if (raw is GH_ObjectWrapper wrapper)
                raw = wrapper.Value;

            if (raw is MetaFOAM.Weather w)
            {
                weather = w;
                return true;
            }

            // EPW file path → build a Weather on the fly.
            string? pathValue = (raw as GH_String)?.Value ?? raw as string;
            if (string.IsNullOrWhiteSpace(pathValue))
            {
                error = "Connect a Weather object or an EPW file path.";
                return false;
            }
            // Checking that the file exists first gives a clearer message than the exception from
            // the Weather constructor. Parse errors are still caught below.
            if (!System.IO.File.Exists(pathValue))
            {
                error = "EPW file not found: " + pathValue;
                return false;
            }

            try
            {
                weather = new MetaFOAM.Weather(pathValue);
                return true;
            }
            catch (Exception ex)
            {
                error = "Could not read EPW: " + ex.Message;
                return false;
            }
        }
    }
}
