/*
 * Registers the assembly with Grasshopper by supplying its name, description, fixed identity and a
 * version read from assembly metadata.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;

namespace Radiance
{
    public class RadianceInfo : GH_AssemblyInfo
    {
        public override string Name => "Eddy3D-Radiance";
        public override Bitmap Icon => null;
        public override string Description => "Mean radiant temperature + UTCI comfort (pure-C# raycast).";
        public override Guid Id => new Guid("a3f7d2c4-9b18-4e56-8a2f-1d6c0b9e4f30");
        public override string AuthorName => "Eddy3D Authors";
        public override string AuthorContact => "";
        /// <summary>
        /// Taken at runtime from the compiled assembly's own version, not from a literal here.
        /// </summary>
        public override string AssemblyVersion => GetType().Assembly.GetName().Version.ToString();
    }
}
