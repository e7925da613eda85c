/*
 * Builds a MetaFOAM Setting holding one buildingMaterials dictionary entry in a region's
 * constant/transportProperties file, and turns Celsius values into Kelvin text, with every number
 * written in invariant culture.
 */
namespace OutdoorPlus
{
    using System.Globalization;
    using MetaFOAM;

    internal static class MaterialHelper
    {
        internal static Setting CreateMaterialSetting(
            string entryName,
            string modelName,
            string regionFolder,
            double rho,
            double cap,
            double lambda1,
            double lambda2)
        {
            var foamonary = new Foamonary();
            foamonary.AddValue("name", entryName);
            foamonary.AddValue("buildingMaterialModel", modelName);
            // Invariant culture keeps 1.5 as "1.5" on machines whose culture would write "1,5".
            foamonary.AddValue("rho", rho.ToString(CultureInfo.InvariantCulture));
            foamonary.AddValue("cap", cap.ToString(CultureInfo.InvariantCulture));
            foamonary.AddValue("lambda1", lambda1.ToString(CultureInfo.InvariantCulture));
            foamonary.AddValue("lambda2", lambda2.ToString(CultureInfo.InvariantCulture));

            Setting setting = new Setting();
            setting.AddEntry(
                new Entry(
                    new Address(TopFolder.CONSTANT, regionFolder, "transportProperties"),
                    new EntryKey("buildingMaterials"),
                    foamonary,
                    true));

            return setting;
        }

        internal static string CelsiusToKelvinString(double celsius)
        {
            // Example: 0 °C gives "273.15".
            return (celsius + 273.15).ToString(CultureInfo.InvariantCulture);
        }
    }
}
