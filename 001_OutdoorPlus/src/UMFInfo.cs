using OutdoorPlus.Properties;
using Grasshopper.Kernel;
using System;
using System.Drawing;

namespace OutdoorPlus
{
    /// <summary>
    /// Metadata class. Contains name, version number, description, icon, etc.
    /// </summary>
    public class UMFInfo : GH_AssemblyInfo
    {
        #region " Properties "

        /// <inheritdoc />
        public override string Name => "Eddy3D";

        /// <inheritdoc />
        public override Bitmap Icon => IconHelper.FromResource(Resources.ablcondition);

        /// <inheritdoc />
        public override string Description => "A plugin to run microclimate simulations based on the 'urbanMircoclimateFoam' solver";

        /// <inheritdoc />
        public override Guid Id => new Guid("8638ae22-b7d6-4102-a8d9-ddb877433101");

        /// <inheritdoc />
        public override string AuthorName => "Jane Doe, John Roe, Alex Poe, Sam Moe";

        /// <inheritdoc />
        public override string AssemblyVersion => GetType().Assembly.GetName().Version.ToString();

        #endregion
    }
}
