/*
 * Holds the display text, composite-format messages and a few typed defaults for the Eddy3D
 * Outdoor+ Grasshopper components. The constants are nested first by topic and then by component.
 * Most component classes carry Name, NickName and Description, plus Input and Output classes of
 * label triples: the bare label, a Nick short form and a Desc tooltip. There is no shared state
 * and no call order; a reader simply names a constant by its path. Because const values are copied
 * into the code that reads them, an edit reaches that code only after it is recompiled.
 */
namespace OutdoorPlus
{
    /// <summary>
    /// Root container. A static class cannot be instantiated, so every group below is reached by a
    /// path such as GH_Strings.Air.ABLCondition.Input.WindSpeed. A new group is added as another
    /// nested static class here, not as instance data.
    /// </summary>
    public static class GH_Strings
    {
        /// <summary>
        /// Texts for the air-region components. ABLCondition produces atmospheric boundary layer
        /// settings, and AirRegion takes them as an optional input, so both classes use the "ABL
        /// Settings" label on their side of that connection.
        /// </summary>
        public static class Air
        {
            /// <summary>
            /// Every top-level group that declares a Category uses this same tab text. Each group
            /// holds its own copy, so renaming the tab means editing each copy, and code compiled
            /// against the old value keeps it until rebuilt.
            /// </summary>
            public const string Category = "Eddy3D";
            /// <summary>
            /// Building, Terrain and Vegetation declare the identical SubCategory text, including
            /// the leading digits and the middle dot. A change to one copy that is not repeated in
            /// the others leaves them with different labels.
            /// </summary>
            public const string SubCategory = "12 | Outdoor+ · Regions";

            /// <summary>
            /// Strings for the ABL Condition component. Its four inputs describe a wind profile by
            /// a speed at a reference height, a direction and a surface roughness, and its single
            /// output is the resulting settings bundle.
            /// </summary>
            public static class ABLCondition
            {
                public const string Name = "ABL Condition";
                public const string NickName = "ABL";
                /// <summary>
                /// The \n splits the tooltip into two lines. The second line is the OutdoorPlus tag
                /// that most Outdoor+ component descriptions in this file end with.
                /// </summary>
                public const string Description = "Define atmospheric boundary layer settings for the air region.\nOutdoorPlus";

                /// <summary>
                /// Each input is three constants sharing one stem: the bare name is the full label,
                /// the Nick suffix the short label and the Desc suffix the tooltip. Renaming an
                /// input means keeping all three in step.
                /// </summary>
                public static class Input
                {
                    public const string WindSpeed = "Wind Speed";
                    public const string WindSpeedNick = "WS";
                    /// <summary>
                    /// The default of 1 is written into the tooltip as plain text, and no numeric
                    /// constant in this class holds it. A changed default therefore has to be typed
                    /// into this sentence by hand.
                    /// </summary>
                    public const string WindSpeedDesc = "Wind speed at the reference height (m/s). Optional; default is 1.";

                    public const string ReferenceHeight = "Reference Height";
                    public const string ReferenceHeightNick = "Zref";
                    /// <summary>
                    /// Read together with Wind Speed, whose tooltip defines the speed as the value
                    /// at this height. With both stated defaults, the profile is anchored at 1 m/s
                    /// at 10 m.
                    /// </summary>
                    public const string ReferenceHeightDesc = "Reference height for wind speed (m). Optional; default is 10.";

                    public const string WindDirection = "Wind Direction";
                    public const string WindDirectionNick = "WD";
                    /// <summary>
                    /// The stated default (0, 1, 0) has length 1 and points along the positive Y
                    /// axis. The text asks for a unit vector; (3, 4, 0), for example, has length 5
                    /// and so does not fit that description, while (0.6, 0.8, 0) does.
                    /// </summary>
                    public const string WindDirectionDesc = "Wind direction as a unit vector. Optional; default is (0, 1, 0).";

                    public const string RoughnessLength = "Roughness Length (z0)";
                    public const string RoughnessLengthNick = "z0";
                    public const string RoughnessLengthDesc = "Surface roughness length (m). Optional; default is 0.";
                }

                public static class Output
                {
                    public const string ABLSettings = "ABL Settings";
                    public const string ABLSettingsNick = "ABL";
                    public const string ABLSettingsDesc = "Atmospheric boundary layer settings for the air region.";
                }
            }

            /// <summary>
            /// Strings for the Air Region component, which creates the air region object of a UMF
            /// case. Its only input is described as optional, so by this text an air region can be
            /// created with nothing wired.
            /// </summary>
            public static class AirRegion
            {
                public const string Name = "Air Region";
                public const string NickName = "Air";
                public const string Description = "Create an air region for the UMF case.\nOutdoorPlus";

                public static class Input
                {
                    /// <summary>
                    /// Same label and nickname as ABLCondition.Output.ABLSettings. Renaming one
                    /// pair without the other would leave the producing output and the consuming
                    /// input with different names.
                    /// </summary>
                    public const string ABLSettings = "ABL Settings";
                    public const string ABLSettingsNick = "ABL";
                    public const string ABLSettingsDesc = "Optional atmospheric boundary layer settings for the air region.";
                }

                public static class Output
                {
                    public const string AirRegion = "Air Region";
                    public const string AirRegionNick = "Air";
                    public const string AirRegionDesc = "Air region object for the case.";
                }
            }
        }

        /// <summary>
        /// Texts for the building components: the gmsh mesher, the material picker and the
        /// per-material library, building mesh refinement, and the building solid region. Among the
        /// top-level groups, only this one nests a Materials collection.
        /// </summary>
        public static class Building
        {
            public const string Category = "Eddy3D";
            public const string SubCategory = "12 | Outdoor+ · Regions";

            /// <summary>
            /// Strings for the component that turns Brep geometry into an STL mesh with the
            /// external gmsh program. Unlike the other components here, it also carries a Status
            /// group and an address template for downloading the program, in addition to its
            /// Messages.
            /// </summary>
            public static class Gmsh
            {
                public const string Name = "Gmsh Mesh";
                public const string NickName = "GMSH";
                public const string Description = "Creates a STL mesh from geometry using the gmsh application. Useful to create healthy mesh topologies for building elements.";

                // Constants
                public const string Version = "4.15.0";
                /// <summary>
                /// The single {0} slot takes a version string. Formatted with Version, it inserts
                /// 4.15.0 into the archive name, so raising Version alone changes the resulting
                /// address while everything else in the template stays as written.
                /// </summary>
                public const string DownloadUrl = "https://gmsh.info/bin/Windows/gmsh-{0}-Windows64.zip";

                public static class Input
                {
                    public const string Brep = "Brep";
                    public const string BrepNick = "B";
                    public const string BrepDesc = "Brep geometry to mesh";

                    public const string MaxSize = "Max Size";
                    public const string MaxSizeNick = "Max";
                    /// <summary>
                    /// Max and Min bound the element size. The stated defaults of 1.0 and 0.5 put
                    /// the minimum at half the maximum, and both tooltips give their defaults as
                    /// text only.
                    /// </summary>
                    public const string MaxSizeDesc = "Maximum element size. Default value: 1.0.";

                    public const string MinSize = "Min Size";
                    public const string MinSizeNick = "Min";
                    public const string MinSizeDesc = "Minimum element size. Default value: 0.5.";

                    public const string Run = "Run";
                    public const string RunNick = "Run";
                    /// <summary>
                    /// The Run toggle pairs with Messages.SetRunTrue, whose wording tells the user
                    /// to set 'Run' to true. The input label and that message need to keep using
                    /// the same word.
                    /// </summary>
                    public const string RunDesc = "Run the gmsh process";

                    public const string RemoveBottomFaces = "Remove bottom faces";
                    public const string RemoveBottomFacesNick = "RBF";
                    /// <summary>
                    /// The text defines bottom faces as those lying on the XY plane at Z = 0. By
                    /// this definition, the lowest faces of a model placed at Z = 2 are not bottom
                    /// faces.
                    /// </summary>
                    public const string RemoveBottomFacesDesc = "If true, delete bottom faces located on the XY plane (Z=0).";
                }

                /// <summary>
                /// The last three messages hold the same words as General.Messages.GmshNotFound,
                /// RhinoStepExportFailed and GmshStlExportFailed. They are separate constants, so a
                /// wording change has to be made in both places to keep them alike.
                /// </summary>
                public static class Messages
                {
                    public const string SetRunTrue = "Set 'Run' to true to start meshing.";
                    /// <summary>
                    /// A composite format string with one slot: string.Format(GmshNotFound, p) puts
                    /// the searched path p after "at ". A literal brace added to this text would
                    /// need doubling as {{ or }}, or formatting throws FormatException.
                    /// </summary>
                    public const string GmshNotFound = "gmsh.exe not found at {0}";
                    public const string RhinoExportFailed = "Rhino failed to export STEP file.";
                    public const string GmshFailedProduceStl = "GMSH failed to produce an STL file.";
                }

                public static class Output
                {
                    public const string Mesh = "Mesh";
                    public const string MeshNick = "M";
                    public const string MeshDesc = "The resulting STL mesh";

                    /// <summary>
                    /// The constant is named Log while its visible label is the plural "Logs"; code
                    /// refers to Output.Log.
                    /// </summary>
                    public const string Log = "Logs";
                    public const string LogNick = "L";
                    public const string LogDesc = "Execution logs from gmsh";
                }

                /// <summary>
                /// Short status words for the meshing run, from Idle through downloading and
                /// extracting the program to Done. Error and ExportFailed are separate failure
                /// labels, and the latter matches the export failure in Messages.
                /// </summary>
                public static class Status
                {
                    public const string Idle = "Idle";
                    public const string Downloading = "Downloading GMSH...";
                    public const string Extracting = "Extracting GMSH...";
                    public const string Error = "Error";
                    public const string ExportFailed = "Export Failed";
                    public const string Done = "Done";
                }
            }

            /// <summary>
            /// Strings for the building material picker, which selects a material from a list and
            /// overrides four thermal properties. The tooltips state the override defaults of 1600,
            /// 1000, 0.682 and 0.0 as text only.
            /// </summary>
            public static class Material
            {
                public const string Name = "Building Material";
                public const string NickName = "Material";
                public const string Description = "Select a building material from the list and override its properties.";

                public static class Input
                {
                    public const string Material = "Material";
                    public const string MaterialNick = "Mat";
                    public const string MaterialDesc = "Select a material from the list.";

                    public const string Rho = "Density (rho)";
                    public const string RhoNick = "Rho";
                    public const string RhoDesc = "Material density (rho). Optional; default is 1600.";

                    public const string Cap = "Heat Capacity (cap)";
                    public const string CapNick = "Cap";
                    public const string CapDesc = "Heat capacity (cap). Optional; default is 1000.";

                    public const string Lam1 = "Thermal Conductivity 1 (lambda1)";
                    public const string Lam1Nick = "Lam1";
                    public const string Lam1Desc = "Primary thermal conductivity (lambda1). Optional; default is 0.682.";

                    public const string Lam2 = "Thermal Conductivity 2 (lambda2)";
                    public const string Lam2Nick = "Lam2";
                    public const string Lam2Desc = "Secondary thermal conductivity (lambda2). Optional; default is 0.0.";
                }

                /// <summary>
                /// The output nickname Mat is the same as the Material input's nickname. On this
                /// component the short labels alone therefore do not tell the input from the
                /// output.
                /// </summary>
                public static class Output
                {
                    public const string Mat = "Material Settings";
                    public const string MatNick = "Mat";
                    public const string MatDesc = "Building material settings.";
                }
            }

            /// <summary>
            /// One nested class per built-in material. Each class holds only Name, NickName and
            /// Description and has no Input or Output class, and every NickName is a short ASCII
            /// form of the material name.
            /// </summary>
            public static class Materials
            {
                public static class AsphaltConcrete
                {
                    public const string Name = "Asphalt Concrete Material";
                    public const string NickName = "AsphaltConc";
                    /// <summary>
                    /// Every material description follows one layout: an opening sentence, then
                    /// \n\n before the technical summary, \n\n before the use case, \n\n before the
                    /// reference line, and a closing \n. Keeping that pattern when adding a
                    /// material keeps the tooltips laid out alike.
                    /// </summary>
                    public const string Description = "Create Asphalt Concrete building material settings. \n\nConcise technical summary:\nImplements a standard asphalt concrete model for urban heat island simulations. \n\nUser-friendly use case:\nTypically used for modeling roads and pavements with standard thermal properties.\n\nReference: urbanMicroclimateFoam Building Material Library.\n";
                }

                public static class CalciumSilicate
                {
                    public const string Name = "Calcium Silicate Material";
                    public const string NickName = "CalcSilicate";
                    public const string Description = "Create Calcium Silicate building material settings. \n\nConcise technical summary:\nImplements a highly porous insulation material model as defined in the HAMSTAD benchmarks. \n\nUser-friendly use case:\nIdeal for modeling internal insulation or lightweight masonry with significant moisture buffering.\n\nReference: HAMSTAD (2004) Benchmark Case 1.\n";
                }

                public static class Hamstad5Brick
                {
                    public const string Name = "Hamstad 5 Brick Material";
                    public const string NickName = "Ham5Brick";
                    public const string Description = "Create Hamstad 5 Brick building material settings. \n\nConcise technical summary:\nA specific ceramic brick model used in the HAMSTAD Benchmark #5, focusing on capillary suction and moisture transport. \n\nUser-friendly use case:\nUse this for modeling traditional European brick masonry in humid environments.\n\nReference: HAMSTAD (2004) Benchmark Case 5.\n";
                }

                public static class Hamstad5Insulation
                {
                    public const string Name = "Hamstad 5 Insulation Material";
                    public const string NickName = "Ham5Insul";
                    public const string Description = "Create Hamstad 5 Insulation building material settings. \n\nConcise technical summary:\nA lightweight mineral wool or board insulation model used in HAMSTAD Benchmark #5. \n\nUser-friendly use case:\nSpecifically designed for multi-layered wall configurations in HAM benchmarks.\n\nReference: HAMSTAD (2004) Benchmark Case 5.\n";
                }

                public static class Hamstad5Mortar
                {
                    public const string Name = "Hamstad 5 Mortar Material";
                    public const string NickName = "Ham5Mortar";
                    public const string Description = "Create Hamstad 5 Mortar building material settings. \n\nConcise technical summary:\nImplements mortar properties specified in the HAMSTAD Benchmark #5, linking brick and insulation layers. \n\nUser-friendly use case:\nUsed to represent the jointing material in masonry simulations according to HAMSTAD standards.\n\nReference: HAMSTAD (2004) Benchmark Case 5.\n";
                }

                public static class HamstadBrick
                {
                    public const string Name = "Hamstad Brick Material";
                    public const string NickName = "HamBrick";
                    public const string Description = "Create Hamstad Brick building material settings. \n\nConcise technical summary:\nGeneral brick material model with moisture storage capabilities. \n\nUser-friendly use case:\nStandard brick used in building envelopes where moisture transport is enabled.\n\nReference: urbanMicroclimateFoam wiki (HamstadBrick).\n";
                }

                public static class HamstadCase2
                {
                    public const string Name = "Hamstad Case 2 Material";
                    public const string NickName = "HamCase2";
                    public const string Description = "Create Hamstad Case 2 building material settings. \n\nConcise technical summary:\nConstitutive model for the HAMSTAD Benchmark Case 2, testing moisture distribution under variable boundary conditions. \n\nUser-friendly use case:\nEducational or validation cases for HAM transport.\n\nReference: HAMSTAD (2004) Benchmark Case 2.\n";
                }

                public static class HamstadConcrete
                {
                    public const string Name = "Hamstad Concrete Material";
                    public const string NickName = "HamConc";
                    public const string Description = "Create Hamstad Concrete building material settings. \n\nConcise technical summary:\nA heavy concrete material model used in the HAMSTAD benchmark suite for heat and moisture exchange. \n\nUser-friendly use case:\nIdeal for modeling high-mass urban structures like foundations or concrete walls.\n\nReference: urbanMicroclimateFoam Building Material Library.\n";
                }

                public static class HamstadPlaster
                {
                    public const string Name = "Hamstad Plaster Material";
                    public const string NickName = "HamPlaster";
                    public const string Description = "Create Hamstad Plaster building material settings. \n\nConcise technical summary:\nA finishing material model with high vapor permeability and moderate liquid transport. \n\nUser-friendly use case:\nUse for exterior or interior wall finishes to simulate the thin moisture-active layer.\n\nReference: urbanMicroclimateFoam wiki (HamstadPlaster).\n";
                }

                public static class Impermeable
                {
                    public const string Name = "Impermeable Material";
                    public const string NickName = "Impermeable";
                    public const string Description = "Create Impermeable building material settings. \n\nConcise technical summary:\nA simplified heat conduction model with zero moisture transport. \n\nUser-friendly use case:\nRecommended for glass, metal, or highly sealed surfaces where moisture effects are negligible.\n\nReference: urbanMicroclimateFoam documentation.\n";
                }

                public static class PorousAsphalt
                {
                    public const string Name = "Porous Asphalt Material";
                    public const string NickName = "PorAsphalt";
                    public const string Description = "Create Porous Asphalt building material settings. \n\nConcise technical summary:\nImplements a permeability-enhanced asphalt model for drainage and evaporative cooling studies. \n\nUser-friendly use case:\nUsed for modeling Sustainable Urban Drainage Systems (SUDS) or cooling pavements.\n\nReference: urbanMicroclimateFoam Building Material Library.\n";
                }

                public static class SabaBrick
                {
                    public const string Name = "Saba Brick Material";
                    public const string NickName = "SabaBrick";
                    public const string Description = "Create Saba Brick building material settings. \n\nConcise technical summary:\nA specialized brick model implementing moisture transport properties from Saba Saneinejad's PhD thesis (2013). \n\nUser-friendly use case:\nHighly accurate model for urban heat island simulations involving traditional masonry.\n\nReference: Saneinejad (2013), Section 4.3.\n";
                }

                public static class SabaBrickMod
                {
                    public const string Name = "Saba Brick Mod Material";
                    public const string NickName = "SabaBrickMod";
                    public const string Description = "Create Saba Brick Mod building material settings. \n\nConcise technical summary:\nA modified version of the Saba Brick model with adjusted moisture retention curves. \n\nUser-friendly use case:\nUsed for comparative studies or specific masonry types defined in Saba's work.\n\nReference: Saneinejad (2013), Section 4.3.\n";
                }

                public static class Savonnieres
                {
                    /// <summary>
                    /// The Name contains an accented letter while the NickName and class name are
                    /// plain ASCII. The source file must keep an encoding that preserves that
                    /// letter, or the displayed name changes.
                    /// </summary>
                    public const string Name = "Savonniéres Material";
                    public const string NickName = "Savonnieres";
                    public const string Description = "Create Savonniéres building material settings. \n\nConcise technical summary:\nImplements the SAVO constitutive relationship for one-dimensional infiltration in limestone. \n\nUser-friendly use case:\nSpecifically for modeling historical buildings made of Savonniéres stone.\n\nReference: Savonnieres et al. (1977).\n";
                }

                public static class Soil
                {
                    public const string Name = "Soil Material";
                    public const string NickName = "Soil";
                    public const string Description = "Create Soil building material settings. \n\nConcise technical summary:\nGeneral-purpose porous soil model with moisture storage and heat absorption. \n\nUser-friendly use case:\nIdeal for modeling ground surfaces, parks, or unpaved urban areas.\n\nReference: urbanMicroclimateFoam wiki (Soil).\n";
                }

                public static class VanGenuchten
                {
                    public const string Name = "Van Genuchten Material";
                    public const string NickName = "VanG";
                    public const string Description = "Create Van Genuchten building material settings. \n\nConcise technical summary:\nImplements the standard Van Genuchten water retention and permeability relationships for single pore systems. \n\nUser-friendly use case:\nTheoretical soil model used widely in hydrology and groundwater studies.\n\nReference: Van Genuchten (1980).\n";
                }

                public static class VanGenuchtenVapDiff
                {
                    public const string Name = "Van Genuchten VapDiff Material";
                    public const string NickName = "VanGVap";
                    public const string Description = "Create Van Genuchten VapDiff building material settings. \n\nConcise technical summary:\nVan Genuchten model with an explicit term for vapor diffusion coefficient in porous media. \n\nUser-friendly use case:\nAdvanced modeling of moisture transport where vapor phase movement is dominant.\n\nReference: Ferrari (VanGenuchtenVapDiff).\n";
                }
            }

            /// <summary>
            /// Building surface refinement levels for snappyHexMesh, per the output text. The
            /// stated minimum and maximum surface levels are both 3, so by default the two bounds
            /// coincide, while the feature level default of 4 sits one above them.
            /// </summary>
            public static class MeshSettings
            {
                public const string Name = "Building Mesh Settings";
                public const string NickName = "BldgMesh";
                public const string Description = "Configure mesh refinement for building regions.";

                public static class Input
                {
                    public const string FeatureRefinement = "Feature Refinement";
                    public const string FeatureRefinementNick = "FeatLvl";
                    public const string FeatureRefinementDesc = "Feature refinement level for extracted edges. Optional; default is 4.";

                    public const string SurfaceMin = "Surface Level Min";
                    public const string SurfaceMinNick = "SurfMin";
                    public const string SurfaceMinDesc = "Minimum surface refinement level. Optional; default is 3.";

                    public const string SurfaceMax = "Surface Level Max";
                    public const string SurfaceMaxNick = "SurfMax";
                    public const string SurfaceMaxDesc = "Maximum surface refinement level. Optional; default is 3.";

                    /// <summary>
                    /// The layer count is a whole number of prism layers, stated default 2. It is
                    /// independent of the refinement levels above it.
                    /// </summary>
                    public const string Layers = "Layer Count";
                    public const string LayersNick = "Layers";
                    public const string LayersDesc = "Number of prism layers to add. Optional; default is 2.";
                }

                public static class Output
                {
                    public const string Settings = "Building Mesh Settings";
                    public const string SettingsNick = "Mesh";
                    public const string SettingsDesc = "Building mesh settings for snappyHexMesh.";
                }
            }

            /// <summary>
            /// Strings for the building solid region. The texts describe two wall layers extruded
            /// inward from open façade meshes, each with its own material and thickness, plus mesh
            /// settings and a fixed interior temperature.
            /// </summary>
            public static class Region
            {
                public const string Name = "Building Region";
                public const string NickName = "Building";
                public const string Description = "Build a solid building region for the UMF case: from the façade surface meshes, two material wall layers (outer + inner) are extruded inward to model heat and moisture transport through the building envelope.";

                public static class Input
                {
                    public const string Mesh = "Building Mesh";
                    public const string MeshNick = "Mesh";
                    /// <summary>
                    /// Because the layers grow inward from the supplied faces, the text asks for
                    /// outer building surfaces rather than closed solids. The mesh is therefore the
                    /// façade side of the wall.
                    /// </summary>
                    public const string MeshDesc = "Building façade surface meshes. The wall layers are extruded inward from these surfaces, so supply the outer building surfaces (not closed solids).";

                    public const string OuterMat = "Outer Material";
                    public const string OuterMatNick = "OM";
                    public const string OuterMatDesc = "Material of the outer wall layer — the façade-side layer extruded inward from the mesh.";

                    public const string InnerMat = "Inner Material";
                    public const string InnerMatNick = "IM";
                    public const string InnerMatDesc = "Material of the inner wall layer — the interior-side layer behind the outer layer.";

                    /// <summary>
                    /// With both stated defaults of 0.1 m, the wall behind one façade surface is
                    /// 0.1 + 0.1 = 0.2 m thick. The outer layer takes the first 0.1 m inward and
                    /// the inner layer the next 0.1 m.
                    /// </summary>
                    public const string OuterThick = "Outer Thickness";
                    public const string OuterThickNick = "OT";
                    public const string OuterThickDesc = "Thickness of the outer wall layer, in meters. Optional; default is 0.1.";

                    public const string InnerThick = "Inner Thickness";
                    public const string InnerThickNick = "IT";
                    public const string InnerThickDesc = "Thickness of the inner wall layer, in meters. Optional; default is 0.1.";

                    public const string MeshSet = "Mesh Settings";
                    public const string MeshSetNick = "MeshSet";
                    public const string MeshSetDesc = "Mesh refinement settings for the building region (from the Building Mesh Settings component).";

                    /// <summary>
                    /// This temperature is held as the inner-wall condition for the whole run, in
                    /// degrees Celsius, rather than serving only as a starting value. Compare
                    /// Terrain.Region.Input.TempDesc, which calls its 25 an initial temperature.
                    /// </summary>
                    public const string Temp = "Building Temperature";
                    public const string TempNick = "BT";
                    public const string TempDesc = "Constant interior room temperature (°C), imposed as the inner-wall boundary condition for the whole run. Optional; default is 22.";
                }

                public static class Output
                {
                    public const string Region = "Building Region";
                    public const string RegionNick = "Building";
                    /// <summary>
                    /// The output label equals Simulation.OutdoorPlusCase.Input.BuildingRegion, the
                    /// case input that the tooltip tells users to connect it to.
                    /// </summary>
                    public const string RegionDesc = "The building solid region; connect it to the UMF Case component's Building Region input.";
                }
            }
        }

        /// <summary>
        /// Messages shared across components. Texts with {0} or {1} are composite format strings
        /// whose slots the caller fills in order; the rest are complete sentences used as they
        /// stand.
        /// </summary>
        public static class General
        {
            public static class Messages
            {
                /// <summary>
                /// The text ends with a colon and a space so that appending an exception message
                /// reads naturally, for example "An error occurred: Access denied".
                /// </summary>
                public const string ErrorPrefix = "An error occurred: ";
                public const string CaseMeshRequired = "Eddy3D Case and Mesh must be provided.";
                /// <summary>
                /// LogFileNotFound, ErrorReadingLog, MeshCreationFailed, CouldNotOpenFolder and
                /// CaseDirNotExist each take a single value in {0}. Adding a literal brace to any
                /// of them would require {{ or }} to survive string.Format.
                /// </summary>
                public const string LogFileNotFound = "Log file not found: {0}";
                public const string ErrorReadingLog = "Error reading log file: {0}";
                public const string InvalidCaseRegion = "Invalid Eddy3D Case or Region.";
                public const string MeshCreationFailed = "Mesh creation failed: {0}";
                public const string CouldNotOpenFolder = "Could not open folder: {0}";
                public const string CaseDirNotExist = "Case directory does not exist: {0}";
                /// <summary>
                /// These three texts match Building.Gmsh.Messages word for word but are independent
                /// constants. Editing one copy leaves the other as it was.
                /// </summary>
                public const string GmshNotFound = "gmsh.exe not found at {0}";
                public const string RhinoStepExportFailed = "Rhino failed to export STEP file.";
                public const string GmshStlExportFailed = "GMSH failed to produce an STL file.";
                public const string InputCaseInvalid = "Input case is null or invalid.";
                public const string NoLogFilesFound = "No log files (.txt) found in case directory.";
                /// <summary>
                /// Two slots filled in order: {0} is the error count and {1} the number of log
                /// files. Formatting with 3 and 2 gives "Found 3 FOAM error(s) in 2 log file(s).
                /// Check Errors output for details."; the (s) suffixes let one text cover both
                /// singular and plural.
                /// </summary>
                public const string FoamErrorsFound = "Found {0} FOAM error(s) in {1} log file(s). Check Errors output for details.";
                public const string NoValidCaseConnected = "No valid Case connected.";
                /// <summary>
                /// The \" escapes put literal double quotes around {0}, so a folder path that
                /// contains spaces still reads as one item in the message.
                /// </summary>
                public const string ResidualsFolderNotExist = "The residuals folder \"{0}\" does not exist.";
            }
        }

        /// <summary>
        /// Texts for the setup tools that work on the lower-level case model: addresses, entry
        /// keys, entries, settings, file containers and regions. The group also holds the engine
        /// installer and a developer debugging helper.
        /// </summary>
        public static class Meta
        {
            public const string Category = "Eddy3D";
            public const string SubCategory = "00 | Setup";

            /// <summary>
            /// Strings for building an address from four parts. The inputs are listed from
            /// outermost to innermost: top folder, region, optional middle folders, and file name.
            /// </summary>
            public static class CreateAddress
            {
                public const string Name = "Create Address";
                public const string NickName = "Address";
                public const string Description = "Create a MetaFOAM Address for entries and settings.";

                public static class Input
                {
                    public const string TopFolder = "Top Folder";
                    public const string TopFolderNick = "Top";
                    /// <summary>
                    /// The top folder is chosen by integer code rather than by name: 0 is root, 1
                    /// system, 2 constant and 3 zero, so entering 2 selects the constant folder.
                    /// The text describes no meaning for values outside 0 to 3.
                    /// </summary>
                    public const string TopFolderDesc = "Top folder index: 0=root, 1=system, 2=constant, 3=zero.";

                    public const string Region = "Region";
                    public const string RegionNick = "Region";
                    public const string RegionDesc = "Region name.";

                    public const string MiddleFolders = "Middle Folders";
                    public const string MiddleFoldersNick = "Folders";
                    /// <summary>
                    /// Middle folders are optional and sit between the region and the file. An
                    /// address with none therefore names a file placed directly in the region
                    /// folder, as the description reads.
                    /// </summary>
                    public const string MiddleFoldersDesc = "Optional subfolders between region and file.";

                    public const string FileName = "File Name";
                    public const string FileNameNick = "File";
                    public const string FileNameDesc = "Target file name.";
                }

                public static class Output
                {
                    public const string Address = "Address";
                    public const string AddressNick = "Address";
                    public const string AddressDesc = "Created address.";
                }
            }

            /// <summary>
            /// Strings for building an entry key from a list of segments; the order of that list is
            /// significant.
            /// </summary>
            public static class CreateEntryKey
            {
                public const string Name = "Create Entry Key";
                public const string NickName = "EntryKey";
                public const string Description = "Create a MetaFOAM EntryKey from key segments.";

                public static class Input
                {
                    public const string Keys = "Keys";
                    public const string KeysNick = "Keys";
                    /// <summary>
                    /// The example segments run from the outer dictionary inward: boundaryField,
                    /// inlet, type names the type entry inside inlet, which sits inside
                    /// boundaryField. Reversing the list would name a different path.
                    /// </summary>
                    public const string KeysDesc = "Key segments in order (e.g., boundaryField, inlet, type).";
                }

                public static class Output
                {
                    public const string EntryKey = "Entry Key";
                    public const string EntryKeyNick = "Key";
                    public const string EntryKeyDesc = "EntryKey instance.";
                }
            }

            public static class CreateEntryKeyValue
            {
                public const string Name = "Entry from a Key and Value";
                public const string NickName = "Entry";
                public const string Description = "Create an Entry from address, key, and value (not yet implemented).";

                public static class Input
                {
                    /// <summary>
                    /// The Address input shares its label with CreateAddress.Output.Address. Key
                    /// and Value then give the path inside that file and the content for the entry.
                    /// </summary>
                    public const string Address = "Address";
                    public const string AddressNick = "Address";
                    public const string AddressDesc = "Address where the entry will modify or add content.";

                    public const string Key = "Key";
                    public const string KeyNick = "Key";
                    public const string KeyDesc = "Entry key.";

                    public const string Value = "Value";
                    public const string ValueNick = "Value";
                    public const string ValueDesc = "Entry value.";
                }

                public static class Output
                {
                    public const string Entry = "Entry";
                    public const string EntryNick = "Entry";
                    public const string EntryDesc = "Created entry (placeholder).";
                }
            }

            /// <summary>
            /// A Setting is a collection of entries. DeSettings reverses this by taking a Setting
            /// back to its entries, and both components label that list "Entries".
            /// </summary>
            public static class CreateSetting
            {
                public const string Name = "Create Setting";
                public const string NickName = "Setting";
                public const string Description = "Create a Setting from a list of entries.";

                public static class Input
                {
                    public const string Entries = "Entries";
                    public const string EntriesNick = "Entries";
                    public const string EntriesDesc = "Entries to add to the Setting.";
                }

                public static class Output
                {
                    public const string Setting = "Setting";
                    public const string SettingNick = "Setting";
                    public const string SettingDesc = "Created Setting instance.";
                }
            }

            /// <summary>
            /// Deconstruction gives back the address, labelled as in CreateAddress, and the content
            /// as key/value pairs rather than as one key and one value.
            /// </summary>
            public static class DeEntry
            {
                public const string Name = "Deconstruct Entry";
                public const string NickName = "DeEntry";
                public const string Description = "Deconstructs an Entry instance.";

                public static class Input
                {
                    public const string Entry = "Entry";
                    public const string EntryNick = "Entry";
                    public const string EntryDesc = "Entry to deconstruct.";
                }

                public static class Output
                {
                    public const string Address = "Address";
                    public const string AddressNick = "Address";
                    public const string AddressDesc = "Entry address.";

                    public const string Content = "Content";
                    public const string ContentNick = "Content";
                    public const string ContentDesc = "Content of the entry as key/value pairs.";
                }
            }

            /// <summary>
            /// Breaks a file container into its address, file type, keys, values and two raw-text
            /// forms. RawContent and TotalRawContent differ only in their descriptions, the latter
            /// being the full file.
            /// </summary>
            public static class DeFileContainer
            {
                public const string Name = "Deconstruct FileContainer";
                public const string NickName = "DeFileContainer";
                public const string Description = "Deconstructs a FileContainer instance.";

                public static class Input
                {
                    public const string FileContainer = "File Container";
                    public const string FileContainerNick = "File";
                    public const string FileContainerDesc = "FileContainer instance to deconstruct.";
                }

                public static class Output
                {
                    public const string Address = "Address";
                    public const string AddressNick = "Address";
                    public const string AddressDesc = "File container address.";

                    public const string FileType = "File Type";
                    public const string FileTypeNick = "Type";
                    public const string FileTypeDesc = "File container file type.";

                    public const string Keys = "Keys";
                    public const string KeysNick = "Keys";
                    public const string KeysDesc = "File container keys.";

                    public const string Values = "Values";
                    public const string ValuesNick = "Values";
                    public const string ValuesDesc = "File container values.";

                    public const string RawContent = "Raw Content";
                    public const string RawContentNick = "Raw";
                    public const string RawContentDesc = "Raw content of the file.";

                    public const string TotalRawContent = "Total Raw Content";
                    public const string TotalRawContentNick = "RawAll";
                    public const string TotalRawContentDesc = "Full raw content of the file.";
                }
            }

            /// <summary>
            /// Region deconstruction yields the name, the type and the file containers, which
            /// DeFileContainer can take apart further. It also yields a Setting that the text marks
            /// as possibly absent.
            /// </summary>
            public static class DeRegion
            {
                public const string Name = "Deconstruct Region";
                public const string NickName = "DeRegion";
                public const string Description = "Deconstruct a MetaFOAM Region instance.";

                public static class Input
                {
                    public const string Region = "Region";
                    public const string RegionNick = "Region";
                    public const string RegionDesc = "Region to deconstruct.";
                }

                public static class Output
                {
                    public const string Name = "Name";
                    public const string NameNick = "Name";
                    public const string NameDesc = "Region name.";

                    public const string Type = "Type";
                    public const string TypeNick = "Type";
                    public const string TypeDesc = "Region type.";

                    public const string FileContainers = "File Containers";
                    public const string FileContainersNick = "Files";
                    public const string FileContainersDesc = "File containers in the region.";

                    public const string Setting = "Setting";
                    public const string SettingNick = "Setting";
                    public const string SettingDesc = "Region setting (if available).";
                }
            }

            public static class DeSettings
            {
                public const string Name = "Deconstruct Setting";
                public const string NickName = "DeSetting";
                public const string Description = "Deconstruct a Setting instance into its entries.";

                public static class Input
                {
                    public const string Setting = "Setting";
                    public const string SettingNick = "Setting";
                    public const string SettingDesc = "Setting to deconstruct.";
                }

                public static class Output
                {
                    public const string Entries = "Entries";
                    public const string EntriesNick = "Entries";
                    public const string EntriesDesc = "Entries contained in the setting.";
                }
            }

            /// <summary>
            /// The file path should point at an OpenFOAM dictionary file. The StartFace output
            /// refers to the startFace value that OpenFOAM records for each patch in a mesh
            /// boundary file.
            /// </summary>
            public static class Debugger
            {
                public const string Name = "Debugger";
                public const string NickName = "Debugger";
                public const string Description = "Internal debugging helper (not for general use).";

                public static class Input
                {
                    public const string FilePath = "File Path";
                    public const string FilePathNick = "Path";
                    public const string FilePathDesc = "Path to an OpenFOAM dictionary file.";

                    public const string AuxPath = "Aux Path";
                    public const string AuxPathNick = "Aux";
                    public const string AuxPathDesc = "Optional secondary path (unused).";
                }

                public static class Output
                {
                    public const string StartFace = "Start Face";
                    public const string StartFaceNick = "StartFace";
                    public const string StartFaceDesc = "Parsed startFace value.";

                    public const string Debug = "Debug";
                    public const string DebugNick = "Debug";
                    public const string DebugDesc = "Reserved debug output.";
                }
            }

            /// <summary>
            /// Strings for the installer component: one input per install or check step, and a
            /// single log output. The CFD engine is offered through the three alternative routes
            /// named in the description, and the remaining inputs cover the solver build and the
            /// auxiliary tools.
            /// </summary>
            public static class InstallEngine
            {
                public const string Name = "Install Engines";
                public const string NickName = "Install";
                public const string Description = "Check and install the simulation engines: the CFD engine (BlueCFD, WSL, or Docker) with urbanMicroclimateFoam, plus Radiance, EnergyPlus v9.4.0 (MRT + UTCI pipeline) and the FluidX3D GPU solver source.";

                public static class Input
                {
                    public const string InstallBlueCFD = "Install BlueCFD";
                    public const string InstallBlueCFDNick = "BlueCFD";
                    public const string InstallBlueCFDDesc = "Install BlueCFD-Core 2024 (OpenFOAM 12, Windows).";

                    public const string InstallWSL = "Install WSL";
                    public const string InstallWSLNick = "WSL";
                    public const string InstallWSLDesc = "Install WSL with Ubuntu-24.04.";

                    /// <summary>
                    /// The identifier keeps the OpenFOAM12 version in its name, while the visible
                    /// label is only "Install OpenFOAM". The description limits this step to the
                    /// WSL route.
                    /// </summary>
                    public const string InstallOpenFOAM12 = "Install OpenFOAM";
                    public const string InstallOpenFOAM12Nick = "OF12";
                    public const string InstallOpenFOAM12Desc = "Install OpenFOAM 12 (WSL).";

                    public const string InstallUMF = "Install UMF";
                    public const string InstallUMFNick = "UMF";
                    public const string InstallUMFDesc = "Install the urbanMicroclimateFoam solver.";

                    public const string ReinstallUMF = "Reinstall UMF";
                    public const string ReinstallUMFNick = "ReUMF";
                    public const string ReinstallUMFDesc = "Rebuild the urbanMicroclimateFoam solver.";

                    public const string CheckDocker = "Check Docker";
                    public const string CheckDockerNick = "Check";
                    public const string CheckDockerDesc = "Check if Docker is running.";

                    public const string PullImage = "Pull Image";
                    public const string PullImageNick = "Pull";
                    public const string PullImageDesc = "Pull the Docker image.";

                    public const string InstallRadiance = "Install Radiance";
                    public const string InstallRadianceNick = "Rad";
                    public const string InstallRadianceDesc = "Download and install Radiance.";

                    public const string InstallEnergyPlus = "Install EnergyPlus";
                    public const string InstallEnergyPlusNick = "EP";
                    public const string InstallEnergyPlusDesc = "Download and launch the EnergyPlus v9.4.0 installer.";

                    public const string InstallFluidX3D = "Install FluidX3D";
                    public const string InstallFluidX3DNick = "Fx3D";
                    public const string InstallFluidX3DDesc = "Clone the FluidX3D GPU solver source (requires git). Free for NON-COMMERCIAL use only.";
                }

                public static class Output
                {
                    /// <summary>
                    /// As in Building.Gmsh.Output, the constant is named Log while its label is the
                    /// plural "Logs".
                    /// </summary>
                    public const string Log = "Logs";
                    public const string LogNick = "L";
                    public const string LogDesc = "Installation output and status.";
                }
            }
        }

        /// <summary>
        /// Thermal comfort texts for the heat index, PET and comfort-hours components. Each of the
        /// three also has a Default class of typed values that its Desc strings repeat as text.
        /// </summary>
        public static class Metrics
        {
            public const string Category = "Eddy3D";
            /// <summary>
            /// The sub-category "07 | MRT" is used only by this group, apart from the Outdoor+
            /// sub-categories of the other groups.
            /// </summary>
            public const string SubCategory = "07 | MRT";

            public static class CalcHeatIndex
            {
                public const string Name = "CalcHeatIndex";
                public const string NickName = "HI";
                public const string Description = "Calculate Heat Index using the NOAA/NWS equation (air temperature + relative humidity).";

                /// <summary>
                /// Typed defaults of 30 °C and 70 %. The Input descriptions repeat these numbers as
                /// literal text, not by reference, so changing a value here also requires editing
                /// AirTemperatureDesc and RelativeHumidityDesc.
                /// </summary>
                public static class Default
                {
                    public const double AirTemperature = 30d;
                    public const double RelativeHumidity = 70d;
                }

                public static class Input
                {
                    public const string AirTemperature = "Air Temperature";
                    public const string AirTemperatureNick = "Ta";
                    public const string AirTemperatureDesc = "Air temperature (deg C). Optional; default is 30.";

                    public const string RelativeHumidity = "Relative Humidity";
                    public const string RelativeHumidityNick = "RH";
                    public const string RelativeHumidityDesc = "Relative humidity (%). Optional; default is 70.";
                }

                public static class Output
                {
                    /// <summary>
                    /// The same index is given in two units, related by F = C × 9/5 + 32; a 40 °C
                    /// heat index is reported as 104 °F.
                    /// </summary>
                    public const string HeatIndex = "Heat Index";
                    public const string HeatIndexNick = "HI_C";
                    public const string HeatIndexDesc = "Heat Index (deg C).";

                    public const string HeatIndexFahrenheit = "Heat Index (F)";
                    public const string HeatIndexFahrenheitNick = "HI_F";
                    public const string HeatIndexFahrenheitDesc = "Heat Index (deg F).";

                    /// <summary>
                    /// Heat Stress adds a category and guidance text based on the index, while
                    /// Details carries the calculation's intermediate values.
                    /// </summary>
                    public const string HeatStress = "Heat Stress";
                    public const string HeatStressNick = "Stress";
                    public const string HeatStressDesc = "Heat stress category and guidance based on Heat Index.";

                    public const string Details = "Details";
                    public const string DetailsNick = "Details";
                    public const string DetailsDesc = "Detailed Heat Index calculation values.";
                }
            }

            public static class CalcPET
            {
                public const string Name = "CalcPET";
                public const string NickName = "PET";
                public const string Description = "Calculate PET (Physiological Equivalent Temperature) from environmental and personal inputs.";

                /// <summary>
                /// Typed defaults for all thirteen PET inputs, including text defaults for Sex,
                /// BodyPosition and ClimateType. Each value is restated in the matching Desc
                /// string, so the default and the text must be edited together.
                /// </summary>
                public static class Default
                {
                    public const double AirTemperature = 20d;
                    public const double MRT = 20d;
                    public const double RelativeHumidity = 50d;
                    public const double WindSpeed = 0.1;
                    /// <summary>
                    /// 1013.25 hPa is the standard sea-level atmospheric pressure, so the default
                    /// describes a site near sea level.
                    /// </summary>
                    public const double Pressure = 1013.25;
                    /// <summary>
                    /// Age is the only integer default; the others are doubles or strings.
                    /// </summary>
                    public const int Age = 35;
                    /// <summary>
                    /// The string defaults must equal one of the words listed in the matching Desc
                    /// text, for example "Average" among 'Male', 'Female' and 'Average'. The
                    /// spelling and capitalisation given to users are the ones shown there.
                    /// </summary>
                    public const string Sex = "Average";
                    public const double Height = 1.75;
                    public const double Weight = 75d;
                    public const string BodyPosition = "Standing";
                    /// <summary>
                    /// Clothing insulation is in clo, with 0.9 as the default. The metabolic rate
                    /// that follows is given in watts (80 W), not in met units, even though its
                    /// nickname is Met.
                    /// </summary>
                    public const double ClothingInsulation = 0.9;
                    public const double MetabolicRate = 80d;
                    public const string ClimateType = "Temperate";
                }

                public static class Input
                {
                    public const string AirTemperature = "Air Temperature";
                    public const string AirTemperatureNick = "Ta";
                    public const string AirTemperatureDesc = "Air temperature (deg C). Optional; default is 20.";

                    public const string MRT = "Mean Radiant Temperature";
                    public const string MRTNick = "MRT";
                    public const string MRTDesc = "Mean radiant temperature (deg C). Optional; default is 20.";

                    public const string RelativeHumidity = "Relative Humidity";
                    public const string RelativeHumidityNick = "RH";
                    public const string RelativeHumidityDesc = "Relative humidity (%). Optional; default is 50.";

                    public const string WindSpeed = "Wind Speed";
                    public const string WindSpeedNick = "WS";
                    public const string WindSpeedDesc = "Wind speed (m/s). Optional; default is 0.1.";

                    public const string Pressure = "Pressure";
                    public const string PressureNick = "P";
                    public const string PressureDesc = "Atmospheric pressure (hPa). Optional; default is 1013.25.";

                    public const string Age = "Age";
                    public const string AgeNick = "Age";
                    public const string AgeDesc = "Age in years. Optional; default is 35.";

                    public const string Sex = "Sex";
                    public const string SexNick = "Sex";
                    public const string SexDesc = "Sex ('Male', 'Female', or 'Average'). Optional; default is Average.";

                    public const string Height = "Height";
                    public const string HeightNick = "Ht";
                    public const string HeightDesc = "Height (m). Optional; default is 1.75.";

                    public const string Weight = "Weight";
                    public const string WeightNick = "Wt";
                    public const string WeightDesc = "Weight (kg). Optional; default is 75.";

                    public const string BodyPosition = "Body Position";
                    public const string BodyPositionNick = "Pos";
                    public const string BodyPositionDesc = "Body position ('Standing', 'Sitting', or 'Crouching'). Optional; default is Standing.";

                    public const string ClothingInsulation = "Clothing Insulation";
                    public const string ClothingInsulationNick = "Icl";
                    public const string ClothingInsulationDesc = "Clothing insulation (clo). Optional; default is 0.9.";

                    public const string MetabolicRate = "Metabolic Rate";
                    public const string MetabolicRateNick = "Met";
                    public const string MetabolicRateDesc = "Metabolic rate (W). Optional; default is 80.";

                    public const string ClimateType = "Climate Type";
                    public const string ClimateTypeNick = "Climate";
                    public const string ClimateTypeDesc = "Climate type ('Temperate' or 'Humid'). Optional; default is Temperate.";
                }

                public static class Output
                {
                    /// <summary>
                    /// PET is the numeric result in degrees Celsius; ThermalStress and Comfort are
                    /// category texts. Both stress outputs in this group, here and in
                    /// CalcHeatIndex, use the nickname Stress.
                    /// </summary>
                    public const string PET = "PET";
                    public const string PETNick = "PET";
                    public const string PETDesc = "Physiological Equivalent Temperature (deg C).";

                    public const string ThermalStress = "Thermal Stress";
                    public const string ThermalStressNick = "Stress";
                    public const string ThermalStressDesc = "Thermal stress category based on PET.";

                    public const string Comfort = "Comfort";
                    public const string ComfortNick = "Comfort";
                    public const string ComfortDesc = "Thermal comfort category.";

                    public const string Details = "Details";
                    public const string DetailsNick = "Details";
                    public const string DetailsDesc = "Detailed calculation results.";
                }
            }

            /// <summary>
            /// Strings for binning hourly per-point series into bands over analysis periods. Per
            /// the output texts, each row describes one point and one period, with hour counts, a
            /// percentage and a label.
            /// </summary>
            public static class ComfortHours
            {
                public const string Name = "Comfort Hours";
                public const string NickName = "Hours";
                public const string Description = "Bin an hourly per-point series (e.g. UTCI) into a comfort range or the UTCI thermal-stress categories, per analysis period, and report hours/percent in each band. Feed it a per-point DataTree (e.g. the UTCI component's output) and, optionally, one Analysis Period per branch (see the Analysis Period / Analysis Period To Hours components); an unwired period covers the whole series as one implicit Annual period.";

                /// <summary>
                /// Typed defaults: the custom band from 9 to 26, the two mode names, and the names
                /// given to periods that the user has not named.
                /// </summary>
                public static class Default
                {
                    /// <summary>
                    /// With Low 9, High 26 and the inclusive-low, exclusive-high rule in the Low
                    /// and High descriptions, a value of 9 counts as in band, 25.9 counts, and 26
                    /// does not.
                    /// </summary>
                    public const double Low = 9d;
                    public const double High = 26d;
                    /// <summary>
                    /// The two mode names are the same words that Input.ModeDesc uses, so changing
                    /// either one means changing that description as well.
                    /// </summary>
                    public const string ModeCustomRange = "Custom Range";
                    public const string ModeUtciCategories = "UTCI Categories";
                    public const string AnnualPeriodName = "Annual";
                    /// <summary>
                    /// The prefix ends with a space so a number can follow directly: the prefix
                    /// plus 3 reads "Period 3", the "Period N" form that PeriodNamesDesc describes.
                    /// AnnualPeriodName is the name that text gives when no periods are wired.
                    /// </summary>
                    public const string PeriodNamePrefix = "Period ";
                }

                public static class Input
                {
                    public const string Values = "Values";
                    public const string ValuesNick = "Values";
                    /// <summary>
                    /// One branch per point, each holding one hourly series; a full year of hourly
                    /// data is 8760 values per branch.
                    /// </summary>
                    public const string ValuesDesc = "Hourly per-point series to bin (DataTree, one branch per point, e.g. UTCI 8760h).";

                    public const string AnalysisPeriods = "Analysis Periods";
                    public const string AnalysisPeriodsNick = "Periods";
                    /// <summary>
                    /// Hours here are 1-based, so the first hour of the year is 1 and the last hour
                    /// of a 365-day year is 8760. The Point output, by contrast, is 0-based.
                    /// </summary>
                    public const string AnalysisPeriodsDesc = "Hour-of-year lists (DataTree, one branch per period, 1-based hours). Unwired = one Annual period covering the whole series.";

                    public const string PeriodNames = "Period Names";
                    public const string PeriodNamesNick = "Names";
                    /// <summary>
                    /// Names are matched to period branches by position, so the first name labels
                    /// the first branch, the second name the second branch, and so on.
                    /// </summary>
                    public const string PeriodNamesDesc = "Optional label per analysis-period branch, in branch order. Defaults to \"Period N\" (or \"Annual\" when Analysis Periods is unwired).";

                    public const string Mode = "Mode";
                    public const string ModeNick = "Mode";
                    /// <summary>
                    /// In UTCI mode, the 11 thermal-stress categories replace the single Low–High
                    /// band. Label then carries a category name instead of a band label, per
                    /// Output.LabelDesc.
                    /// </summary>
                    public const string ModeDesc = "Custom Range bins Low-High; UTCI Categories bins into the 11 UTCI thermal-stress categories instead (Low/High are ignored).";

                    public const string Low = "Low";
                    public const string LowNick = "Low";
                    public const string LowDesc = "Band lower bound, inclusive. Ignored in UTCI Categories mode.";

                    public const string High = "High";
                    public const string HighNick = "High";
                    public const string HighDesc = "Band upper bound, exclusive. Ignored in UTCI Categories mode.";
                }

                public static class Output
                {
                    /// <summary>
                    /// The index is 0-based and follows the branch order of Values, so the third
                    /// branch is point 2.
                    /// </summary>
                    public const string Point = "Point";
                    public const string PointNick = "Point";
                    public const string PointDesc = "Index of the point/probe (0-based, branch order of Values).";

                    public const string Period = "Period";
                    public const string PeriodNick = "Period";
                    public const string PeriodDesc = "Analysis-period name this row was evaluated over.";

                    public const string PercentInBand = "% In Band";
                    public const string PercentInBandNick = "Pct";
                    /// <summary>
                    /// As the texts define them, the percentage relates HoursInBand to
                    /// HoursEvaluated: 2190 in-band hours out of 8760 evaluated hours is 25 %.
                    /// </summary>
                    public const string PercentInBandDesc = "Percent of evaluated hours falling in the band/category.";

                    public const string HoursInBand = "Hours In Band";
                    public const string HoursInBandNick = "InBand";
                    public const string HoursInBandDesc = "Count of evaluated hours falling in the band/category.";

                    public const string HoursEvaluated = "Hours Evaluated";
                    public const string HoursEvaluatedNick = "Evaluated";
                    /// <summary>
                    /// Only present, non-NaN samples are counted. A series of 8760 entries of which
                    /// 24 are NaN gives 8736 evaluated hours, and that smaller count is the base of
                    /// the percentage.
                    /// </summary>
                    public const string HoursEvaluatedDesc = "Count of hours evaluated for this point/period (present, non-NaN samples).";

                    public const string Label = "Label";
                    public const string LabelNick = "Label";
                    public const string LabelDesc = "Band label (Custom Range) or UTCI category name (UTCI Categories).";
                }
            }
        }

        /// <summary>
        /// Texts for components kept in an Obsolete grouping. MetaSubCategory holds the same text
        /// as Meta.SubCategory, and SubCategory the same text as Simulation.SubCategory.
        /// </summary>
        public static class Obsolete
        {
            public const string Category = "Eddy3D";
            public const string SubCategory = "13 | Outdoor+ · Simulation";
            public const string MetaSubCategory = "00 | Setup";

            /// <summary>
            /// Case deconstruction splits a case into its name and region lists, its file
            /// containers sorted by kind (initial-condition dictionaries, dictionaries, lists,
            /// scripts, meshes, other text), and the patch names found in the initial conditions.
            /// </summary>
            public static class DeCase
            {
                public const string Name = "Deconstruct Case";
                public const string NickName = "DeCase";
                public const string Description = "Deconstruct a case instance and expose its regions and file containers.";

                public static class Input
                {
                    public const string Case = "Case";
                    public const string CaseNick = "Case";
                    public const string CaseDesc = "Case to deconstruct.";
                }

                public static class Output
                {
                    public const string Name = "Name";
                    public const string NameNick = "Name";
                    public const string NameDesc = "Case name.";

                    public const string AirRegion = "Air Region";
                    public const string AirRegionNick = "Air";
                    public const string AirRegionDesc = "Air region in the case.";

                    public const string VegetationRegions = "Vegetation Regions";
                    public const string VegetationRegionsNick = "Vegetation";
                    public const string VegetationRegionsDesc = "Vegetation regions in the case.";

                    public const string SolidRegions = "Solid Regions";
                    public const string SolidRegionsNick = "Solid";
                    public const string SolidRegionsDesc = "Solid regions in the case.";

                    public const string InitDicts = "Initial Condition Dictionaries";
                    public const string InitDictsNick = "InitDicts";
                    public const string InitDictsDesc = "Initial condition dictionaries stored as file containers.";

                    public const string Dictionaries = "Dictionaries";
                    public const string DictionariesNick = "Dicts";
                    public const string DictionariesDesc = "OpenFOAM dictionaries stored as file containers.";

                    public const string Lists = "Lists";
                    public const string ListsNick = "Lists";
                    public const string ListsDesc = "OpenFOAM lists stored as file containers.";

                    public const string Scripts = "Scripts";
                    public const string ScriptsNick = "Scripts";
                    public const string ScriptsDesc = "Scripts stored as file containers.";

                    public const string Meshes = "Meshes";
                    public const string MeshesNick = "Meshes";
                    public const string MeshesDesc = "Meshes stored as mesh containers.";

                    public const string Text = "Text";
                    public const string TextNick = "Text";
                    public const string TextDesc = "Files that do not meet other categories.";

                    public const string PatchNames = "Patch Names";
                    public const string PatchNamesNick = "Patches";
                    public const string PatchNamesDesc = "Patch names found in the initial conditions.";
                }
            }
            public static class OFDictionary
            {
                public const string Name = "OpenFOAM Dictionary";
                public const string NickName = "OFDictionary";
                public const string Description = "Create an OpenFOAM dictionary for file modification inputs.";

                public static class Input
                {
                    public const string Keys = "Keys";
                    public const string KeysNick = "Keys";
                    public const string KeysDesc = "Keys to store in the OpenFOAM dictionary.";

                    public const string Values = "Values";
                    public const string ValuesNick = "Values";
                    public const string ValuesDesc = "Values to store in the OpenFOAM dictionary.";
                }

                public static class Output
                {
                    public const string Dictionary = "Dictionary";
                    public const string DictionaryNick = "Dict";
                    public const string DictionaryDesc = "Created dictionary object.";
                }
            }

            public static class OFList
            {
                public const string Name = "OpenFOAM List";
                public const string NickName = "OFList";
                public const string Description = "Create an OpenFOAM list for file modification inputs.";

                public static class Input
                {
                    public const string Values = "Values";
                    public const string ValuesNick = "Values";
                    public const string ValuesDesc = "Values to store in the OpenFOAM list.";
                }

                public static class Output
                {
                    public const string List = "List";
                    public const string ListNick = "List";
                    public const string ListDesc = "Created list object.";
                }
            }

            public static class ReadCase
            {
                public const string Name = "Read OpenFOAM Case";
                public const string NickName = "ReadCase";
                public const string Description = "Read an OpenFOAM case directory and list its file containers.";

                public static class Input
                {
                    public const string Directory = "Directory";
                    public const string DirectoryNick = "Dir";
                    public const string DirectoryDesc = "Directory containing the OpenFOAM case.";
                }

                public static class Output
                {
                    public const string FileContainers = "File Containers";
                    public const string FileContainersNick = "Files";
                    public const string FileContainersDesc = "File containers found in the case.";

                    /// <summary>
                    /// Files that were not added to the case are reported here by name, so a file
                    /// missing from the containers can be traced. The nickname is the single letter
                    /// I.
                    /// </summary>
                    public const string IgnoredFiles = "Ignored Files";
                    public const string IgnoredFilesNick = "I";
                    public const string IgnoredFilesDesc = "Names of files in the directory that were not added to the case.";
                }
            }

            /// <summary>
            /// Value kinds named after OpenFOAM field value types: calculated, constant and uniform
            /// scalars, calculated and uniform vectors, and zeroGradient. Each has an Input and an
            /// Output class except ZeroGradient, which has no Input.
            /// </summary>
            public static class Values
            {
                public static class Calculated
                {
                    public const string Name = "Calculated Value";
                    public const string NickName = "Calculated";
                    public const string Description = "Create a calculated scalar Value.";

                    public static class Input
                    {
                        public const string Scalar = "Scalar";
                        /// <summary>
                        /// The scalar input's full label is "Scalar", but its nickname "Value" is
                        /// the same as the output nickname, so the short labels alone do not tell
                        /// them apart.
                        /// </summary>
                        public const string ScalarNick = "Value";
                        public const string ScalarDesc = "Scalar value to assign.";
                    }

                    public static class Output
                    {
                        public const string Value = "Value";
                        public const string ValueNick = "Value";
                        public const string ValueDesc = "Calculated Value instance.";
                    }
                }

                public static class CalculatedVec
                {
                    public const string Name = "Calculated Vector Value";
                    public const string NickName = "CalculatedVec";
                    public const string Description = "Create a calculated vector Value.";

                    public static class Input
                    {
                        public const string Vector = "Vector";
                        public const string VectorNick = "Vec";
                        public const string VectorDesc = "Vector value to assign.";
                    }

                    public static class Output
                    {
                        public const string Value = "Value";
                        public const string ValueNick = "Value";
                        public const string ValueDesc = "Calculated Vector Value instance.";
                    }
                }

                public static class Constant
                {
                    public const string Name = "Constant Value";
                    public const string NickName = "Constant";
                    public const string Description = "Create a constant scalar Value.";

                    public static class Input
                    {
                        public const string Scalar = "Scalar";
                        public const string ScalarNick = "Value";
                        public const string ScalarDesc = "Scalar value to assign.";
                    }

                    public static class Output
                    {
                        public const string Value = "Value";
                        public const string ValueNick = "Value";
                        public const string ValueDesc = "Constant Value instance.";
                    }
                }

                public static class Uniform
                {
                    public const string Name = "Uniform Value";
                    public const string NickName = "Uniform";
                    public const string Description = "Create a uniform scalar Value.";

                    public static class Input
                    {
                        public const string Scalar = "Scalar";
                        public const string ScalarNick = "Value";
                        public const string ScalarDesc = "Scalar value to assign.";
                    }

                    public static class Output
                    {
                        public const string Value = "Value";
                        public const string ValueNick = "Value";
                        public const string ValueDesc = "Uniform Value instance.";
                    }
                }

                public static class UniformVec
                {
                    public const string Name = "Uniform Vector Value";
                    public const string NickName = "UniformVec";
                    public const string Description = "Create a uniform vector Value.";

                    public static class Input
                    {
                        public const string Vector = "Vector";
                        public const string VectorNick = "Vec";
                        public const string VectorDesc = "Vector value to assign.";
                    }

                    public static class Output
                    {
                        public const string Value = "Value";
                        public const string ValueNick = "Value";
                        public const string ValueDesc = "Uniform Vector Value instance.";
                    }
                }

                /// <summary>
                /// There is no Input class because a zeroGradient value carries no number; only the
                /// output text is needed.
                /// </summary>
                public static class ZeroGradient
                {
                    public const string Name = "Zero Gradient Value";
                    public const string NickName = "ZeroGradient";
                    public const string Description = "Create a zeroGradient Value.";

                    public static class Output
                    {
                        public const string Value = "Value";
                        public const string ValueNick = "Value";
                        public const string ValueDesc = "zeroGradient Value instance.";
                    }
                }
            }
        }

        /// <summary>
        /// Texts for the case-level simulation components: domain, case assembly, mesh and solver
        /// settings, timing and weather, running and checking, log parsing, probing, templates and
        /// residual viewing.
        /// </summary>
        public static class Simulation
        {
            // Categories constant
            public const string Category = "Eddy3D";
            /// <summary>
            /// Same text as Obsolete.SubCategory, but the two classes hold independent copies.
            /// </summary>
            public const string SubCategory = "13 | Outdoor+ · Simulation";

            /// <summary>
            /// Box Domain strings: a base cell size, four paddings around the geometry bounding box
            /// and a separate padding for the refinement box, all returned together as one list.
            /// </summary>
            public static class BoxDomain
            {
                public const string Name = "Box Domain";
                public const string NickName = "BoxDomain";
                public const string Description = "Define simulation domain extents and refinement padding.\nOutdoorPlus";

                public static class Input
                {
                    public const string CellSize = "Cell Size";
                    public const string CellSizeNick = "CS";
                    /// <summary>
                    /// The text gives these values in model units, not meters, so a cell size of 1
                    /// means 1 m only in a document that uses meters.
                    /// </summary>
                    public const string CellSizeDesc = "Base cell size for the domain (model units).";

                    public const string FrontExtension = "Front Extension";
                    public const string FrontExtensionNick = "Front";
                    public const string FrontExtensionDesc = "Padding in front of the geometry bounding box (model units).";

                    public const string BackExtension = "Back Extension";
                    public const string BackExtensionNick = "Back";
                    public const string BackExtensionDesc = "Padding behind the geometry bounding box (model units).";

                    public const string SideExtension = "Side Extension";
                    public const string SideExtensionNick = "Side";
                    public const string SideExtensionDesc = "Padding on the side faces of the geometry bounding box (model units).";

                    public const string TopExtension = "Top Extension";
                    public const string TopExtensionNick = "Top";
                    public const string TopExtensionDesc = "Padding above the geometry bounding box (model units).";

                    public const string RefinementBoxExtension = "Refinement Box Extension";
                    public const string RefinementBoxExtensionNick = "Ref";
                    public const string RefinementBoxExtensionDesc = "Padding applied to the refinement box around the geometry (model units).";
                }

                public static class Output
                {
                    public const string DomainParameters = "Domain Parameters";
                    public const string DomainParametersNick = "DP";
                    public const string DomainParametersDesc = "Domain and refinement box parameters as a list.";
                }
            }
            public static class CaseLogParser
            {
                public const string Name = "Parse Case Logs";
                public const string NickName = "LogParser";
                public const string Description = "Parses log files in a case folder and reports any FOAM errors.\nOutdoorPlus";

                public static class Input
                {
                    public const string Case = "Case";
                    public const string CaseNick = "Case";
                    public const string CaseDesc = "Case to parse logs from.";

                    public const string Run = "Run";
                    public const string RunNick = "Run";
                    /// <summary>
                    /// Run defaults to false, so by this text no parsing takes place until the user
                    /// turns it on.
                    /// </summary>
                    public const string RunDesc = "Parse log files when true. Optional; default is false.";
                }

                public static class Output
                {
                    public const string LogSummary = "Log Summary";
                    public const string LogSummaryNick = "Summary";
                    public const string LogSummaryDesc = "Summary of log parsing results.";

                    public const string Errors = "Errors";
                    public const string ErrorsNick = "Errors";
                    public const string ErrorsDesc = "Errors found in log files.";

                    public const string Warnings = "Warnings";
                    public const string WarningsNick = "Warnings";
                    public const string WarningsDesc = "Warnings found in log files.";
                }
            }

            public static class CaseRun
            {
                public const string Name = "Case Run";
                public const string NickName = "CaseRun";
                public const string Description = "Prepare and run a UMF case.\nOutdoorPlus";

                public static class Input
                {
                    public const string Case = "Case";
                    public const string CaseNick = "Case";
                    public const string CaseDesc = "Case to prepare and/or run.";

                    public const string PrepareSimulation = "Prepare";
                    public const string PrepareSimulationNick = "Prep";
                    /// <summary>
                    /// Prepare and Run are separate inputs, so meshing and case setup can be done
                    /// without starting the solver. Parallel is described as applying only when
                    /// enabled.
                    /// </summary>
                    public const string PrepareSimulationDesc = "Prepare meshing and case setup.";

                    public const string RunSimulation = "Run";
                    public const string RunSimulationNick = "Run";
                    public const string RunSimulationDesc = "Run the simulation solver.";

                    public const string Parallel = "Parallel";
                    public const string ParallelNick = "Parallel";
                    public const string ParallelDesc = "Run the case in parallel if enabled.";
                }

                public static class Output
                {
                    public const string Case = "Case";
                    public const string CaseNick = "Case";
                    public const string CaseDesc = "Updated case after prepare/run.";

                    public const string Logs = "Logs";
                    public const string LogsNick = "Logs";
                    public const string LogsDesc = "Latest execution logs.";
                }
            }
            
            /// <summary>
            /// checkMesh runs for one named region of a case, gated by Run.
            /// Visualization.ReadCheckMesh reads the set files that such a check produces.
            /// </summary>
            public static class CheckMesh
            {
                public const string Name = "CheckMesh";
                public const string NickName = "CheckMesh";
                public const string Description = "Run the OpenFOAM checkMesh command for a case region.\nOutdoorPlus";

                public static class Input
                {
                    public const string Run = "Run";
                    public const string RunNick = "Run";
                    public const string RunDesc = "Run the checkMesh command.";

                    public const string Case = "Case";
                    public const string CaseNick = "Case";
                    public const string CaseDesc = "UMF case instance to check.";

                    public const string Region = "Region";
                    public const string RegionNick = "Region";
                    public const string RegionDesc = "Region name to check.";
                }

                public static class Output
                {
                    public const string Logs = "CheckMesh Logs";
                    public const string LogsNick = "Logs";
                    public const string LogsDesc = "Log output from the checkMesh command.";
                }
            }
            /// <summary>
            /// Declares only Input texts. The input accepts either a Weather object or an EPW file
            /// path, the same two forms that TimingParameters.Input.Weather accepts.
            /// </summary>
            public static class DeWeather
            {
                public const string Name = "Deconstruct Weather";
                public const string NickName = "DeWeather";
                public const string Description = "Deconstruct a Weather object into hourly time series values.\nOutdoorPlus";

                public static class Input
                {
                    public const string Weather = "Weather";
                    public const string WeatherNick = "Weather";
                    public const string WeatherDesc = "Weather object, or an EPW file path (e.g. from Download Weather), to deconstruct.";
                }
            }

            /// <summary>
            /// The main case component's texts. They cover toggles to read, write and clear the
            /// case, its name and folder, one input per region kind, the settings bundles produced
            /// by the other components, and outputs for logs, the case and preview geometry.
            /// </summary>
            public static class OutdoorPlusCase
            {
                public const string Name = "Outdoor+ Case";
                public const string NickName = "Out+Case";
                public const string Description = "Create, read, and manage an Outdoor+ (UMF microclimate) case.\nOutdoorPlus";

                public static class Input
                {
                    public const string ReadCase = "Read Case";
                    public const string ReadCaseNick = "Read";
                    public const string ReadCaseDesc = "Read an existing case from the working directory.";

                    public const string WriteCase = "Write";
                    public const string WriteCaseNick = "Write";
                    public const string WriteCaseDesc = "Write the case files to the working directory.";

                    public const string ClearCase = "Clear Case";
                    public const string ClearCaseNick = "Clear";
                    /// <summary>
                    /// Described as deleting every file of this case in the working directory,
                    /// which sets it apart from Write, which writes those files.
                    /// </summary>
                    public const string ClearCaseDesc = "Delete all files for this case in the working directory.";

                    public const string CaseName = "Case Name";
                    public const string CaseNameNick = "Name";
                    /// <summary>
                    /// The name becomes a folder name, and the text forbids spaces: "street_canyon"
                    /// fits, "street canyon" does not.
                    /// </summary>
                    public const string CaseNameDesc = "Case folder name (no spaces).";

                    public const string WorkingDirectory = "Working Directory";
                    public const string WorkingDirectoryNick = "Dir";
                    public const string WorkingDirectoryDesc = "Folder for case files and results.";

                    public const string AirRegion = "Air Region";
                    public const string AirRegionNick = "Air";
                    public const string AirRegionDesc = "Air region for this case.";

                    public const string VegetationRegion = "Vegetation Region";
                    public const string VegetationRegionNick = "Vegetation";
                    public const string VegetationRegionDesc = "Vegetation region for this case.";

                    public const string BuildingRegion = "Building Region";
                    public const string BuildingRegionNick = "BR";
                    /// <summary>
                    /// The nickname is "BR", while the other region inputs use a full word (Air,
                    /// Vegetation, Terrain) as their nickname.
                    /// </summary>
                    public const string BuildingRegionDesc = "Building region of this case";

                    public const string TerrainRegion = "Terrain Region";
                    public const string TerrainRegionNick = "Terrain";
                    /// <summary>
                    /// Terrain is the only region input whose text marks it as optional.
                    /// </summary>
                    public const string TerrainRegionDesc = "Terrain region for this simulation (optional).";

                    public const string DomainParameters = "Domain Parameters";
                    public const string DomainParametersNick = "Domain";
                    public const string DomainParametersDesc = "Domain and refinement box parameters.";

                    public const string TimingSettings = "Timing Settings";
                    public const string TimingSettingsNick = "Timing";
                    public const string TimingSettingsDesc = "Case timing settings.";

                    public const string SimulationSettings = "Simulation Settings";
                    public const string SimulationSettingsNick = "SimSettings";
                    public const string SimulationSettingsDesc = "Simulation control settings.";

                    public const string SimulationMeshSettings = "Simulation Mesh Settings";
                    public const string SimulationMeshSettingsNick = "MeshSettings";
                    public const string SimulationMeshSettingsDesc = "Simulation mesh settings.";

                    public const string ViewFactorSettings = "View Factor Settings";
                    public const string ViewFactorSettingsNick = "ViewFactors";
                    public const string ViewFactorSettingsDesc = "View factor settings.";

                    public const string CustomEntries = "Custom Entries";
                    public const string CustomEntriesNick = "Custom";
                    public const string CustomEntriesDesc = "Optional additional entries to merge into the case.";
                }

                public static class Output
                {
                    public const string Logs = "Logs";
                    public const string LogsNick = "Logs";
                    public const string LogsDesc = "Case modification logs.";

                    public const string Case = "Case";
                    public const string CaseNick = "Case";
                    public const string CaseDesc = "UMF case instance.";

                    /// <summary>
                    /// The resolved domain box and the refinement box are the geometry counterparts
                    /// of the paddings that Box Domain supplies through Domain Parameters.
                    /// </summary>
                    public const string DomainBox = "Domain Box";
                    public const string DomainBoxNick = "DomBox";
                    public const string DomainBoxDesc = "Resolved simulation domain box.";

                    public const string RefinementBox = "Refinement Box";
                    public const string RefinementBoxNick = "RefBox";
                    public const string RefinementBoxDesc = "Refinement box derived from the case.";

                    public const string TotalMesh = "Total Mesh";
                    public const string TotalMeshNick = "TotalMesh";
                    public const string TotalMeshDesc = "Total mesh for the case.";

                    public const string Building = "Building";
                    public const string BuildingNick = "Building";
                    public const string BuildingDesc = "Building mesh.";
                }
            }

            /// <summary>
            /// Probe texts: with Run, the component writes a probes function and samples the latest
            /// time; without Run, it only reads results already present. Points are therefore
            /// required only in the Run case.
            /// </summary>
            public static class Probe
            {
                public const string Name = "Probe";
                public const string NickName = "Probe";
                public const string Description = "Sample fields at points on a solved case, post-hoc. With Run it writes a probes function and runs postProcess on the latest time, then reads the results; without Run it reads existing results.\nOutdoorPlus";

                public static class Input
                {
                    public const string Case = "Case";
                    public const string CaseNick = "Case";
                    public const string CaseDesc = "A solved case to probe.";

                    public const string Points = "Points";
                    public const string PointsNick = "Pts";
                    public const string PointsDesc = "Probe points in model space. Required when Run is true.";

                    public const string Fields = "Fields";
                    public const string FieldsNick = "Fields";
                    public const string FieldsDesc = "Field names to sample (e.g. T, U, p, k).";

                    public const string Region = "Region";
                    public const string RegionNick = "Region";
                    public const string RegionDesc = "Region to probe (default: air).";

                    public const string Name = "Probe Name";
                    public const string NameNick = "Name";
                    public const string NameDesc = "Name of the probe set. Optional; default is 'probes'.";

                    public const string Run = "Run";
                    public const string RunNick = "Run";
                    public const string RunDesc = "True: run postProcess to sample the latest time, then read. False: read existing results.";
                }

                public static class Output
                {
                    public const string Values = "Values";
                    public const string ValuesNick = "Values";
                    /// <summary>
                    /// Values branch paths carry three indices, {sub-result, field, time}, with one
                    /// item per point. Path {1;0;2} holds sub-result 1, field 0 and time 2; its
                    /// times are in TimeSteps branch {1;0}, and its label is SubResults item 1.
                    /// </summary>
                    public const string ValuesDesc = "Probe values (numbers or vectors); branch = {sub-result, field, time}, one item per point.";

                    public const string TimeSteps = "Time Steps";
                    public const string TimeStepsNick = "Times";
                    public const string TimeStepsDesc = "Sampled time steps; branch = {sub-result, field}.";

                    public const string SubResults = "Sub-Results";
                    public const string SubResultsNick = "Subs";
                    public const string SubResultsDesc = "Sub-result labels matching the first branch index.";
                }
            }

            /// <summary>
            /// snappyHexMesh control values for the whole simulation, each with a default stated in
            /// its tooltip: layers on, box level 2, 2 cells between levels, feature angle 10°, snap
            /// tolerance 1.0, and snapping iterations of 80, 8 and 20.
            /// </summary>
            public static class SimulationMeshSettings
            {
                public const string Name = "Simulation Mesh Settings";
                public const string NickName = "SimMesh";
                public const string Description = "Configure snappyHexMesh settings for the simulation.\nOutdoorPlus";

                public static class Input
                {
                    public const string AddLayers = "Add Layers";
                    public const string AddLayersNick = "AddLayers";
                    public const string AddLayersDesc = "Enable prism layers. Optional; default is true.";

                    public const string BoxRefinementLevel = "Box Refinement Level";
                    public const string BoxRefinementLevelNick = "BoxLvl";
                    public const string BoxRefinementLevelDesc = "Refinement level inside the refinement box. Optional; default is 2.";

                    public const string MinRefinementCells = "Min Refinement Cells";
                    public const string MinRefinementCellsNick = "MinCells";
                    public const string MinRefinementCellsDesc = "Minimum refinement of cells. Optional; default is 0.";

                    public const string MaxLoadUnbalance = "Max Load Unbalance";
                    public const string MaxLoadUnbalanceNick = "MaxUnbal";
                    /// <summary>
                    /// 0.10 is a fraction, meaning the decomposed parts may differ in load by about
                    /// 10 %.
                    /// </summary>
                    public const string MaxLoadUnbalanceDesc = "Maximum load unbalance. Optional; default is 0.10.";

                    public const string CellsBetweenLevels = "Cells Between Levels";
                    public const string CellsBetweenLevelsNick = "CellsBetween";
                    public const string CellsBetweenLevelsDesc = "Number of cells between refinement levels. Optional; default is 2.";

                    public const string ResolveFeatureAngle = "Resolve Feature Angle";
                    public const string ResolveFeatureAngleNick = "FeatAngle";
                    public const string ResolveFeatureAngleDesc = "Feature angle for edge detection (deg). Optional; default is 10.";

                    public const string SnapTolerance = "Snap Tolerance";
                    public const string SnapToleranceNick = "SnapTol";
                    public const string SnapToleranceDesc = "Snap tolerance. Optional; default is 1.0.";

                    public const string SnapSolverIterations = "Snap Solver Iterations";
                    public const string SnapSolverIterationsNick = "SnapSolve";
                    public const string SnapSolverIterationsDesc = "Solver iterations for snapping. Optional; default is 80.";

                    public const string SnapRelaxIterations = "Snap Relax Iterations";
                    public const string SnapRelaxIterationsNick = "SnapRelax";
                    public const string SnapRelaxIterationsDesc = "Relaxation iterations for snapping. Optional; default is 8.";

                    public const string SnapFeatureIterations = "Snap Feature Iterations";
                    public const string SnapFeatureIterationsNick = "SnapFeat";
                    public const string SnapFeatureIterationsDesc = "Feature snap iterations. Optional; default is 20.";

                    public const string IncludedAngle = "Included Angle";
                    public const string IncludedAngleNick = "InclAngle";
                    /// <summary>
                    /// The comparison is strict: with the default includedAngle of 90, a face angle
                    /// of exactly 90° does not mark a feature, while 89° does.
                    /// </summary>
                    public const string IncludedAngleDesc = "Identify a feature when face angle < includedAngle (deg). Optional; default is 90.";
                }

                public static class Output
                {
                    public const string SimulationMeshSettings = "Simulation Mesh Settings";
                    public const string SimulationMeshSettingsNick = "Mesh";
                    public const string SimulationMeshSettingsDesc = "Simulation mesh settings for snappyHexMesh.";
                }
            }

            /// <summary>
            /// Solver control texts. Most inputs are optional and several state no default; only
            /// Write Interval says that the solver default applies when it is omitted.
            /// </summary>
            public static class SimulationSettings
            {
                public const string Name = "Simulation Settings";
                public const string NickName = "SimSettings";
                public const string Description = "Configure simulation control settings for UMF.\nOutdoorPlus";

                public static class Input
                {
                    public const string WriteInterval = "Write Interval";
                    public const string WriteIntervalNick = "WriteInt";
                    public const string WriteIntervalDesc = "Write interval in time steps. Optional; uses solver default if omitted.";

                    public const string WriteFormat = "Write Format";
                    public const string WriteFormatNick = "Format";
                    /// <summary>
                    /// Write format is an integer code: 0 is ascii, 1 binary and 2 compressed. The
                    /// text states no default.
                    /// </summary>
                    public const string WriteFormatDesc = "Write format: 0=ascii, 1=binary, 2=compressed.";

                    public const string CPUCount = "CPU Count";
                    public const string CPUCountNick = "CPU";
                    /// <summary>
                    /// The CPU count is also the number of subdomains, so 4 means the case is split
                    /// into 4 parts, while the default of 1 leaves it whole.
                    /// </summary>
                    public const string CPUCountDesc = "Number of CPUs/subdomains to use. Optional; default is 1.";

                    public const string InitialSolidTimeStepFactor = "Initial Solid Time Step Factor";
                    public const string InitialSolidTimeStepFactorNick = "SolidStep";
                    public const string InitialSolidTimeStepFactorDesc = "Initial solid time step factor for UMF controlDict. Optional.";

                    public const string MinDeltaT = "Min Delta T";
                    public const string MinDeltaTNick = "MinDT";
                    public const string MinDeltaTDesc = "Minimum time step between iterations. Optional.";

                    public const string MaxDeltaT = "Max Delta T";
                    public const string MaxDeltaTNick = "MaxDT";
                    public const string MaxDeltaTDesc = "Maximum time step between iterations. Optional.";

                    public const string MinFluidIterations = "Min Fluid Iterations";
                    public const string MinFluidIterationsNick = "MinFI";
                    public const string MinFluidIterationsDesc = "Minimum fluid iterations per time step. Optional.";

                    public const string MaxFluidIterations = "Max Fluid Iterations";
                    public const string MaxFluidIterationsNick = "MaxFI";
                    public const string MaxFluidIterationsDesc = "Maximum fluid iterations per time step. Optional.";

                    public const string PCEquationForm = "PC Equation Form";
                    public const string PCEquationFormNick = "PcForm";
                    /// <summary>
                    /// Two forms are offered, 'pc-based' and 'mixed'; the hyphen is part of the
                    /// first name.
                    /// </summary>
                    public const string PCEquationFormDesc = "'pc-based' or 'mixed' (default is pc-based).";

                    public const string DampingThickness = "Damping Thickness";
                    public const string DampingThicknessNick = "DampThk";
                    public const string DampingThicknessDesc = "Blending coefficients: damping thickness. Optional.";

                    public const string AlphaCoeffU = "Alpha Coeff U";
                    public const string AlphaCoeffUNick = "AlphaU";
                    public const string AlphaCoeffUDesc = "Blending coefficients: alphaCoeffU. Optional.";

                    public const string AlphaCoeffT = "Alpha Coeff T";
                    public const string AlphaCoeffTNick = "AlphaT";
                    public const string AlphaCoeffTDesc = "Blending coefficients: alphaCoeffT. Optional.";
                }

                public static class Output
                {
                    public const string Settings = "Simulation Settings";
                    public const string SettingsNick = "Settings";
                    public const string SettingsDesc = "Simulation control settings.";
                }
            }

            /// <summary>
            /// Template browser texts. Extra search locations may be folders or repository
            /// addresses, and the results come back as names and full paths of .gh or .ghx files.
            /// </summary>
            public static class Templates
            {
                public const string Name = "Templates";
                public const string NickName = "Templates";
                public const string Description = "Browse built-in Grasshopper templates for OutdoorPlus.\nOutdoorPlus";

                public static class Input
                {
                    public const string AdditionalFolders = "Additional Folders";
                    public const string AdditionalFoldersNick = "Dirs";
                    /// <summary>
                    /// The \n puts the example address on its own tooltip line.
                    /// </summary>
                    public const string AdditionalFoldersDesc = "Optional: Additional folder paths or GitHub URLs to search for .gh/.ghx templates.\nExample URL: https://github.com/example-org/Eddy3D-Templates/tree/main/Outdoor";
                }

                public static class Output
                {
                    public const string TemplateNames = "Template Names";
                    public const string TemplateNamesNick = "Templates";
                    public const string TemplateNamesDesc = "Names of available templates.";

                    public const string TemplatePaths = "Template Paths";
                    public const string TemplatePathsNick = "Paths";
                    public const string TemplatePathsDesc = "Full paths to discovered template files (.gh/.ghx)";
                }
            }

            /// <summary>
            /// Timing inputs: an optional weather source, a start given as a 0-based day of year
            /// plus an hour of day from 0 to 23, and a duration in hours. The default duration of
            /// 24 covers one full day from the start.
            /// </summary>
            public static class TimingParameters
            {
                public const string Name = "Timing Parameters";
                public const string NickName = "Timing";
                public const string Description = "Define simulation timing and optional weather-driven time series.\nOutdoorPlus";

                public static class Input
                {
                    public const string Weather = "Weather";
                    public const string WeatherNick = "Weather";
                    public const string WeatherDesc = "Optional Weather object or EPW file path for weather-driven time series.";

                    public const string StartDay = "Start Day";
                    public const string StartDayNick = "StartDay";
                    /// <summary>
                    /// Day index 0 is the first day of the year, so index 31 is the 32nd day.
                    /// </summary>
                    public const string StartDayDesc = "Day-of-year index to start (0-based). Optional; default is 0.";

                    public const string StartHour = "Start Hour";
                    public const string StartHourNick = "StartHour";
                    public const string StartHourDesc = "Hour of day to start (0-23). Optional; default is 0.";

                    public const string Duration = "Duration (Hours)";
                    public const string DurationNick = "Hours";
                    public const string DurationDesc = "Simulation duration in hours. Optional; default is 24.";
                }

                public static class Output
                {
                    public const string TimingSettings = "Timing Settings";
                    public const string TimingSettingsNick = "Timing";
                    public const string TimingSettingsDesc = "Simulation timing settings.";
                }
            }
            public static class ViewFactorSettings
            {
                public const string Name = "ViewFactor Settings";
                public const string NickName = "ViewFactor";
                public const string Description = "Placeholder for view factor settings (use ViewFactors for now).";
            }

            /// <summary>
            /// View-factor discretization: one coarsest-level face count per surface kind (domain
            /// sides, domain top, terrain, buildings, vegetation). None of these texts states a
            /// default.
            /// </summary>
            public static class ViewFactors
            {
                public const string Name = "ViewFactors";
                public const string NickName = "ViewFactors";
                public const string Description = "Configure the view-factor discretization for radiation modeling.\nOutdoorPlus";

                public static class Input
                {
                    public const string DomainSidesCoarseFaces = "Domain Sides Coarse Faces";
                    public const string DomainSidesCoarseFacesNick = "SideFaces";
                    public const string DomainSidesCoarseFacesDesc = "Number of faces in the coarsest level for domain side walls.";

                    public const string DomainTopCoarseFaces = "Domain Top Coarse Faces";
                    public const string DomainTopCoarseFacesNick = "TopFaces";
                    public const string DomainTopCoarseFacesDesc = "Number of faces in the coarsest level for the domain top.";

                    public const string TerrainCoarseFaces = "Terrain Coarse Faces";
                    public const string TerrainCoarseFacesNick = "TerrainFaces";
                    public const string TerrainCoarseFacesDesc = "Number of faces in the coarsest level for terrain.";

                    public const string BuildingCoarseFaces = "Building Coarse Faces";
                    public const string BuildingCoarseFacesNick = "BuildingFaces";
                    public const string BuildingCoarseFacesDesc = "Number of faces in the coarsest level for buildings.";

                    public const string VegetationCoarseFaces = "Vegetation Coarse Faces";
                    public const string VegetationCoarseFacesNick = "VegFaces";
                    public const string VegetationCoarseFacesDesc = "Number of faces in the coarsest level for vegetation.";
                }

                public static class Output
                {
                    public const string ViewFactorSettings = "View Factor Settings";
                    public const string ViewFactorSettingsNick = "ViewFactors";
                    public const string ViewFactorSettingsDesc = "View-factor settings.";
                }
            }

            /// <summary>
            /// Reads one EPW file given by full path and wraps its data in a Weather object, the
            /// form that DeWeather and TimingParameters accept.
            /// </summary>
            public static class Weather
            {
                public const string Name = "Weather";
                public const string NickName = "Weather";
                public const string Description = "Read an EPW file and create a Weather object for the simulation.\nOutdoorPlus";

                public static class Input
                {
                    public const string EPWFilePath = "EPW File Path";
                    public const string EPWFilePathNick = "Path";
                    public const string EPWFilePathDesc = "Full path to the EPW weather file.";
                }

                public static class Output
                {
                    public const string Weather = "Weather";
                    public const string WeatherNick = "Weather";
                    public const string WeatherDesc = "Weather object containing EPW data.";
                }
            }

            /// <summary>
            /// The class is named WebViewer while its display name is Plot Residuals. It declares
            /// only Input texts, with a single Case.
            /// </summary>
            public static class WebViewer
            {
                public const string Name = "Plot Residuals";
                public const string NickName = "Residuals";
                public const string Description = "Open the Streamlit residual viewer and the residuals folder.\nOutdoorPlus";
                public static class Input
                {
                    public const string Case = "Case";
                    public const string CaseNick = "Case";
                    public const string CaseDesc = "Case to open residuals for.";
                }
            }
        }

        /// <summary>
        /// Terrain texts: two terrain-mesh generators, grass patches, terrain mesh settings, the
        /// terrain region and its two material kinds.
        /// </summary>
        public static class Terrain
        {
            public const string Category = "Eddy3D";
            public const string SubCategory = "12 | Outdoor+ · Regions";

            /// <summary>
            /// A multi-resolution terrain: a detailed inner area and a coarser outer area, each set
            /// by its own scale factor (0.5 and 1.2 by default), over a solid base with a default
            /// height of 10.
            /// </summary>
            public static class AdvancedTerrain
            {
                public const string Name = "Advanced Terrain Mesh";
                public const string NickName = "AdvTerrain";
                public const string Description = "Generate a multi-resolution terrain mesh from input geometry with a solid base.\nOutdoorPlus";

                public static class Input
                {
                    public const string Geometry = "Geometry";
                    public const string GeometryNick = "Geo";
                    public const string GeometryDesc = "Input geometry used to generate the terrain mesh.";

                    public const string InnerScale = "Inner Scale";
                    public const string InnerScaleNick = "Inner";
                    public const string InnerScaleDesc = "Scale factor for the high-detail inner region. Optional; default is 0.5.";

                    public const string OuterScale = "Outer Scale";
                    public const string OuterScaleNick = "Outer";
                    public const string OuterScaleDesc = "Scale factor for the low-detail outer region. Optional; default is 1.2.";

                    public const string BaseHeight = "Base Height";
                    public const string BaseHeightNick = "Base";
                    public const string BaseHeightDesc = "Height of the solid base below the terrain. Optional; default is 10.";
                }

                public static class Output
                {
                    public const string Mesh = "Terrain Mesh";
                    public const string MeshNick = "Mesh";
                    public const string MeshDesc = "Generated terrain mesh.";
                }
            }
            public static class CleanTerrain
            {
                public const string Name = "Clean Terrain Mesh";
                /// <summary>
                /// NameOriginal holds the same text as AdvancedTerrain.Name, and NickName matches
                /// AdvancedTerrain.NickName. The description differs only in its closing tag, UMF
                /// instead of OutdoorPlus.
                /// </summary>
                public const string NameOriginal = "Advanced Terrain Mesh";
                public const string NickName = "AdvTerrain";
                public const string Description = "Generate a multi-resolution terrain mesh from input geometry with a solid base.\nUMF";

                public static class Input
                {
                    public const string Terrain = "Terrain";
                    public const string TerrainNick = "Terrain";
                    /// <summary>
                    /// Unlike AdvancedTerrain's Geometry input, this input lists the kinds it
                    /// accepts: meshes, Breps or surfaces.
                    /// </summary>
                    public const string TerrainDesc = "Input terrain geometry (meshes, Breps, or surfaces).";

                    public const string InnerScale = "Inner Scale";
                    public const string InnerScaleNick = "Inner";
                    public const string InnerScaleDesc = "Scale factor for the high-detail inner region. Optional; default is 0.5.";

                    public const string OuterScale = "Outer Scale";
                    public const string OuterScaleNick = "Outer";
                    public const string OuterScaleDesc = "Scale factor for the low-detail outer region. Optional; default is 1.2.";

                    public const string BaseHeight = "Base Height";
                    public const string BaseHeightNick = "Base";
                    public const string BaseHeightDesc = "Height of the solid base below the terrain. Optional; default is 10.";
                }

                public static class Output
                {
                    public const string Mesh = "Mesh";
                    public const string MeshNick = "Mesh";
                    public const string MeshDesc = "Final generated terrain mesh.";
                }
            }

            /// <summary>
            /// Grass patch texts: closed boundary curves plus canopy, evaporation and soil
            /// parameters, each optional with a default given in its tooltip.
            /// </summary>
            public static class Grass
            {
                public const string Name = "Grass";
                public const string NickName = "Grass";
                public const string Description = "Define grass patches and parameters for the terrain.\nOutdoorPlus";

                public static class Input
                {
                    public const string Boundary = "Boundary";
                    public const string BoundaryNick = "Boundary";
                    /// <summary>
                    /// The curves are projected onto the terrain mesh, so their own height does not
                    /// decide where the grass lies, only their outline seen from above does.
                    /// </summary>
                    public const string BoundaryDesc = "Closed curves for grass areas (projected onto the terrain mesh).";

                    public const string Cd = "Drag Coefficient (Cd)";
                    public const string CdNick = "Cd";
                    public const string CdDesc = "Grass drag coefficient (Cd). Optional; default is 0.2.";

                    public const string LAI = "Leaf Area Index (LAI)";
                    public const string LAINick = "LAI";
                    /// <summary>
                    /// LAI (default 2) is leaf area per ground area, and LAD (default 1) is leaf
                    /// area per volume. By that standard relation, a canopy 2 m deep with LAD 1 has
                    /// LAI 2, which matches the two defaults.
                    /// </summary>
                    public const string LAIDesc = "Leaf area index (LAI). Optional; default is 2.";

                    public const string LAD = "Leaf Area Density (LAD)";
                    public const string LADNick = "LAD";
                    public const string LADDesc = "Leaf area density (LAD). Optional; default is 1.";

                    public const string EvapSides = "Evaporation Sides";
                    public const string EvapSidesNick = "EvapSides";
                    public const string EvapSidesDesc = "Evaporation sides parameter (nEvapSides). Optional; default is 1.";

                    public const string Beta = "Beta";
                    public const string BetaNick = "Beta";
                    public const string BetaDesc = "Beta parameter. Optional; default is 0.5.";

                    public const string BetaLW = "Beta Longwave";
                    public const string BetaLWNick = "BetaLW";
                    public const string BetaLWDesc = "Longwave beta parameter (betaLW). Optional; default is 1000.";

                    public const string Albedo = "Soil Albedo";
                    public const string AlbedoNick = "Albedo";
                    public const string AlbedoDesc = "Soil albedo (albedoSoil). Optional; default is 0.4.";

                    // Surface resistance to evapotranspiration [s/m]. Defaults to 250 to match the OpenFOAM 12
                    // urbanMicroclimateFoam tutorials.
                    public const string Rs = "Surface Resistance (rs)";
                    public const string RsNick = "rs";
                    public const string RsDesc = "Grass surface resistance to evapotranspiration (rs) [s/m]. Optional; default is 250 (matches the OpenFOAM 12 urbanMicroclimateFoam tutorials).";
                }

                public static class Output
                {
                    public const string Settings = "Grass Settings";
                    public const string SettingsNick = "Grass";
                    public const string SettingsDesc = "Grass settings for the case.";
                }
            }

            /// <summary>
            /// Layer counts and expansion ratios for the surface and soil parts of the terrain;
            /// both parts default to 4 layers and a ratio of 1.2.
            /// </summary>
            public static class MeshSettings
            {
                public const string Name = "Terrain Mesh Settings";
                public const string NickName = "TerrainMesh";
                public const string Description = "Configure mesh settings for terrain and underground regions.\nOutdoorPlus";

                public static class Input
                {
                    public const string SrfLayerCount = "Surface Layer Count";
                    public const string SrfLayerCountNick = "SrfLC";
                    public const string SrfLayerCountDesc = "Number of layers in the terrain surface. Optional; default is 4.";

                    public const string SrfExpansionRatio = "Surface Expansion Ratio";
                    public const string SrfExpansionRatioNick = "SrfER";
                    public const string SrfExpansionRatioDesc = "Expansion ratio of terrain surface. Optional; default is 1.2.";

                    public const string SoilLayerCount = "Soil Layer Count";
                    public const string SoilLayerCountNick = "SoLC";
                    public const string SoilLayerCountDesc = "Number of layers in the terrain soil. Optional; default is 4.";

                    public const string SoilExpansionRatio = "Soil Expansion Ratio";
                    public const string SoilExpansionRatioNick = "SoER";
                    public const string SoilExpansionRatioDesc = "Expansion ratio of terrain soil. Optional; default is 1.2.";
                }

                public static class Output
                {
                    public const string Settings = "Terrain Mesh Settings";
                    public const string SettingsNick = "Mesh";
                    public const string SettingsDesc = "Mesh settings for terrain and underground regions.";
                }
            }

            /// <summary>
            /// Terrain region: a surface material and a soil material, each with its own depth,
            /// plus an initial temperature and optional mesh settings.
            /// </summary>
            public static class Region
            {
                public const string Name = "Terrain Region";
                public const string NickName = "Terrain";
                public const string Description = "Create a terrain region with materials and depth settings.\nOutdoorPlus";

                public static class Input
                {
                    public const string SurfMat = "Surface Material";
                    public const string SurfMatNick = "SurfMat";
                    public const string SurfMatDesc = "Material settings for the surface layer.";

                    public const string SoilMat = "Soil Material";
                    public const string SoilMatNick = "SoilMat";
                    public const string SoilMatDesc = "Material settings for the soil layer.";

                    public const string SurfDepth = "Surface Depth";
                    public const string SurfDepthNick = "SurfDepth";
                    /// <summary>
                    /// Taken together, the default depths of 0.1 and 1.9 add up to 2.0.
                    /// </summary>
                    public const string SurfDepthDesc = "Surface layer depth. Optional; default is 0.1.";

                    public const string SoilDepth = "Soil Depth";
                    public const string SoilDepthNick = "SoilDepth";
                    public const string SoilDepthDesc = "Soil layer depth. Optional; default is 1.9.";

                    public const string Temp = "Terrain Temperature";
                    public const string TempNick = "Temp";
                    public const string TempDesc = "Initial terrain temperature (deg C). Optional; default is 25.";

                    public const string MeshSet = "Mesh Settings";
                    public const string MeshSetNick = "MeshSet";
                    public const string MeshSetDesc = "Optional meshing settings for the terrain region.";
                }

                public static class Output
                {
                    public const string Region = "Terrain Region";
                    public const string RegionNick = "Terrain";
                    public const string RegionDesc = "Terrain region object for the case.";
                }
            }

            /// <summary>
            /// Soil material texts: four thermal inputs with units in their tooltips. Unlike
            /// SurfaceMaterial and Building.Material, there are no stated defaults and no material
            /// picker.
            /// </summary>
            public static class SoilMaterial
            {
                public const string Name = "Soil Material";
                public const string NickName = "Soil";
                public const string Description = "Define soil material properties for terrain layers.\nOutdoorPlus";

                public static class Input
                {
                    public const string Rho = "Density (rho)";
                    public const string RhoNick = "Rho";
                    public const string RhoDesc = "Material density (rho) [kg/m³].";

                    public const string Cap = "Heat Capacity (cap)";
                    public const string CapNick = "Cap";
                    public const string CapDesc = "Specific heat capacity (cap) [J/kgK].";

                    public const string Lam1 = "Thermal Conductivity 1 (lambda1)";
                    public const string Lam1Nick = "Lam1";
                    /// <summary>
                    /// Conductivity grows with moisture: with lambda1 = 1.35, lambda2 = 0.5 and ws
                    /// = 0.2, lambda = 1.35 + 0.5 × 0.2 = 1.45 W/mK. With lambda2 = 0, lambda stays
                    /// at lambda1.
                    /// </summary>
                    public const string Lam1Desc = "First coefficient of thermal conductivity (lambda1) [W/mK]. Used in the formula: lambda = lambda1 + lambda2 * ws (where ws is moisture content).";

                    public const string Lam2 = "Thermal Conductivity 2 (lambda2)";
                    public const string Lam2Nick = "Lam2";
                    public const string Lam2Desc = "Second coefficient of thermal conductivity (lambda2) [W/mK]. Used in the formula: lambda = lambda1 + lambda2 * ws (where ws is moisture content).";
                }

                public static class Output
                {
                    public const string Mat = "Soil Material Settings";
                    public const string MatNick = "Mat";
                    public const string MatDesc = "Soil material settings for terrain layers.";
                }
            }

            /// <summary>
            /// Terrain surface material picker with overrides. Its defaults of 1980, 820, 1.35 and
            /// 0.0 differ from Building.Material's 1600, 1000, 0.682 and 0.0, although the input
            /// labels and nicknames are the same.
            /// </summary>
            public static class SurfaceMaterial
            {
                public const string Name = "Terrain Surface Material";
                public const string NickName = "Surface";
                public const string Description = "Select a terrain surface material from the list and override its properties.\nOutdoorPlus";

                public static class Input
                {
                    public const string Material = "Material";
                    public const string MaterialNick = "Mat";
                    public const string MaterialDesc = "Select a material from the list.";

                    public const string Rho = "Density (rho)";
                    public const string RhoNick = "Rho";
                    public const string RhoDesc = "Material density (rho). Optional; default is 1980.";

                    public const string Cap = "Heat Capacity (cap)";
                    public const string CapNick = "Cap";
                    public const string CapDesc = "Heat capacity (cap). Optional; default is 820.";

                    public const string Lam1 = "Thermal Conductivity 1 (lambda1)";
                    public const string Lam1Nick = "Lam1";
                    public const string Lam1Desc = "Primary thermal conductivity (lambda1). Optional; default is 1.35.";

                    public const string Lam2 = "Thermal Conductivity 2 (lambda2)";
                    public const string Lam2Nick = "Lam2";
                    public const string Lam2Desc = "Secondary thermal conductivity (lambda2). Optional; default is 0.0.";
                }

                public static class Output
                {
                    public const string Mat = "Surface Material Settings";
                    public const string MatNick = "Mat";
                    public const string MatDesc = "Terrain surface material settings.";
                }
            }
        }

        public static class Vegetation
        {
            public const string Category = "Eddy3D";
            public const string SubCategory = "12 | Outdoor+ · Regions";

            /// <summary>
            /// Refinement defaults of 2 for features and 4 to 5 on surfaces. Here the minimum and
            /// maximum surface levels differ by one, whereas the building defaults are both 3.
            /// </summary>
            public static class MeshSettings
            {
                public const string Name = "Vegetation Mesh Settings";
                public const string NickName = "VegMesh";
                public const string Description = "Configure mesh refinement for vegetation regions.\nOutdoorPlus";

                public static class Input
                {
                    public const string FeatureRefinement = "Feature Refinement";
                    public const string FeatureRefinementNick = "FR";
                    public const string FeatureRefinementDesc = "Feature refinement level. Optional; default is 2.";

                    public const string MinSurfaceRefinement = "Minimum Surface Refinement";
                    public const string MinSurfaceRefinementNick = "MnSR";
                    public const string MinSurfaceRefinementDesc = "Minimum refinement on surfaces. Optional; default is 4.";

                    public const string MaxSurfaceRefinement = "Maximum Surface Refinement";
                    public const string MaxSurfaceRefinementNick = "MxSR";
                    public const string MaxSurfaceRefinementDesc = "Maximum refinement on surfaces. Optional; default is 5.";
                }

                public static class Output
                {
                    public const string MeshSettings = "Vegetation Mesh Settings";
                    public const string MeshSettingsNick = "Mesh";
                    public const string MeshSettingsDesc = "Mesh refinement settings for vegetation regions.";
                }
            }

            /// <summary>
            /// Six coefficients. By the description, the component shows three by default and the
            /// menu reveals the other three, so a new coefficient has to be placed in one set, with
            /// both the description and the menu text updated to match.
            /// </summary>
            public static class Properties
            {
                public const string Name = "Vegetation Properties";
                public const string NickName = "VegProperties";
                public const string Description = "Define vegetation property coefficients for canopy modeling. Shows the recommended coefficients (Leaf Length, rsMin, kc) by default; right-click to show all coefficients (Cd, C, nEvapSides).\nOutdoorPlus";

                // Right-click toggle menu item shown only by this component.
                public const string ShowAllCoefficientsMenu = "Show All Coefficients (Cd, C, nEvapSides)";

                public static class Input
                {
                    public const string Cd = "Drag Coefficient (Cd)";
                    public const string CdNick = "Cd";
                    public const string CdDesc = "Vegetation drag coefficient (Cd). Used in momentum sink and turbulence model.";

                    public const string C = "Aerodynamic Resistance (C)";
                    public const string CNick = "C";
                    public const string CDesc = "Proportionality factor for aerodynamic resistance calculation.";

                    public const string LeafLength = "Leaf Length (l)";
                    public const string LeafLengthNick = "l";
                    public const string LeafLengthDesc = "Characteristic leaf length (l) for aerodynamic resistance.";

                    public const string rsMin = "Stomatal Resistance Min";
                    public const string rsMinNick = "rsMin";
                    public const string rsMinDesc = "Minimum stomatal resistance (rsMin).";

                    public const string EvapSides = "Evaporation Sides";
                    public const string EvapSidesNick = "EvapSides";
                    public const string EvapSidesDesc = "Number of evaporation sides for transpiration calculation.";

                    public const string kc = "Radiation Extinction (kc)";
                    public const string kcNick = "kc";
                    public const string kcDesc = "Radiation extinction coefficient (kc).";
                }

                public static class Output
                {
                    public const string Props = "Vegetation Properties";
                    public const string PropsNick = "Props";
                    public const string PropsDesc = "Vegetation properties as a Setting instance.";
                }
            }

            /// <summary>
            /// Vegetation region: the meshes and leaf area density are the core inputs, while
            /// properties and mesh settings are marked optional. The Props input shares its label
            /// and nickname with Properties.Output.Props.
            /// </summary>
            public static class Region
            {
                public const string Name = "Vegetation Region";
                public const string NickName = "VegRegion";
                public const string Description = "Create a vegetation region with properties and mesh settings.\nOutdoorPlus";

                public static class Input
                {
                    public const string Mesh = "Vegetation Mesh";
                    public const string MeshNick = "Mesh";
                    public const string MeshDesc = "Vegetation meshes for the region.";

                    public const string LAD = "Leaf Area Density";
                    public const string LADNick = "LAD";
                    public const string LADDesc = "Leaf area density for vegetation.";

                    public const string Props = "Vegetation Properties";
                    public const string PropsNick = "Props";
                    public const string PropsDesc = "Optional vegetation property settings.";

                    public const string MeshSettings = "Mesh Settings";
                    public const string MeshSettingsNick = "MeshSet";
                    public const string MeshSettingsDesc = "Optional meshing settings for vegetation.";
                }

                public static class Output
                {
                    public const string Region = "Vegetation Region";
                    public const string RegionNick = "Vegetation";
                    public const string RegionDesc = "Vegetation region object for the case.";
                }
            }
        }

        /// <summary>
        /// Post-processing texts for turning a case's mesh data into preview meshes, OBJ files,
        /// cell lists and mesh-check or warning overlays. The sub-category "14 | Post" appears only
        /// in this group.
        /// </summary>
        public static class Visualization
        {
            public const string Category = "Eddy3D";
            public const string SubCategory = "14 | Post";

            /// <summary>
            /// When Run is true, reads one region's point and face data from the case, optionally
            /// limited to the listed faces. The face and point counts describe the whole polyMesh,
            /// per their texts, even when only a subset of faces is shown.
            /// </summary>
            public static class CreateMesh
            {
                public const string Name = "Create Mesh";
                public const string NickName = "CreateMesh";
                public const string Description = "Create a visualization mesh from polyMesh point/face data.\nOutdoorPlus";

                public static class Input
                {
                    public const string Case = "Case";
                    public const string CaseNick = "Case";
                    public const string CaseDesc = "UMF case used to locate the mesh data.";

                    public const string Region = "Region";
                    public const string RegionNick = "Region";
                    public const string RegionDesc = "Region name to visualize.";

                    public const string Faces = "Face Indices";
                    public const string FacesNick = "Faces";
                    public const string FacesDesc = "Optional face indices to visualize.";

                    public const string Run = "Run";
                    public const string RunNick = "Run";
                    public const string RunDesc = "Generate the mesh when true.";
                }

                public static class Output
                {
                    public const string Mesh = "Unified Mesh";
                    public const string MeshNick = "Mesh";
                    public const string MeshDesc = "Generated unified mesh.";

                    public const string Data = "Mesh Data";
                    public const string DataNick = "Data";
                    public const string DataDesc = "Geometric and topological mesh data.";

                    public const string FaceCount = "Number of Faces";
                    public const string FaceCountNick = "FaceCount";
                    public const string FaceCountDesc = "Total face count in the polyMesh.";

                    public const string PointCount = "Number of Points";
                    public const string PointCountNick = "PointCount";
                    public const string PointCountDesc = "Total point count in the polyMesh.";
                }
            }
            /// <summary>
            /// The Mesh Data input matches Create Mesh's Data output in label and nickname, and the
            /// same label appears on this component's output. The input text names the type
            /// UMFMesh.
            /// </summary>
            public static class CreateOBJ
            {
                public const string Name = "Create OBJ";
                public const string NickName = "OBJ";
                public const string Description = "Export an OBJ mesh from a polyMesh description.\nOutdoorPlus";

                public static class Input
                {
                    public const string Data = "Mesh Data";
                    public const string DataNick = "Data";
                    public const string DataDesc = "Geometric and topological mesh data (UMFMesh).";

                    public const string File = "File Name";
                    public const string FileNick = "File";
                    public const string FileDesc = "Output OBJ file name or path.";

                    public const string Faces = "Face Indices";
                    public const string FacesNick = "Faces";
                    public const string FacesDesc = "Optional face indices to include in the OBJ.";

                    public const string Write = "Write";
                    public const string WriteNick = "Write";
                    public const string WriteDesc = "Write the OBJ file when true.";
                }

                public static class Output
                {
                    public const string Info = "Output Info";
                    public const string InfoNick = "Info";
                    public const string InfoDesc = "OBJ export result message.";

                    public const string Data = "Mesh Data";
                    public const string DataNick = "Data";
                    public const string DataDesc = "Geometric and topological mesh data.";
                }
            }

            /// <summary>
            /// Cells are read from the owner and neighbour files in chunks. With the stated
            /// defaults of 500 and 0, an unchanged component starts at the beginning of those
            /// files.
            /// </summary>
            public static class ReadCellZones
            {
                public const string Name = "Read Cells";
                public const string NickName = "Cells";
                public const string Description = "Read cell connectivity and cell zones for a region.\nOutdoorPlus";

                public static class Input
                {
                    public const string Case = "Case";
                    public const string CaseNick = "Case";
                    public const string CaseDesc = "UMF case containing the region data.";

                    public const string Region = "Region";
                    public const string RegionNick = "Region";
                    public const string RegionDesc = "Region name to read.";

                    public const string Chunk = "Chunk Size";
                    public const string ChunkNick = "Chunk";
                    public const string ChunkDesc = "Chunk size for reading owner/neighbour files. Optional; default is 500.";

                    public const string Offset = "Chunk Offset";
                    public const string OffsetNick = "Offset";
                    public const string OffsetDesc = "Chunk offset for reading owner/neighbour files. Optional; default is 0.";
                }

                public static class Output
                {
                    public const string Cells = "Cells by Face Indices";
                    public const string CellsNick = "Cells";
                    public const string CellsDesc = "Tree of cells containing face indices.";

                    public const string Zones = "Cell Zone Names";
                    public const string ZonesNick = "Zones";
                    public const string ZonesDesc = "Cell zone names.";

                    public const string ZoneIndices = "Cell Zone Indices";
                    public const string ZoneIndicesNick = "ZoneIndices";
                    public const string ZoneIndicesDesc = "Indices for each cell zone.";
                }
            }
            /// <summary>
            /// Declares only Input texts: a case that holds checkMesh set files, and the mesh data
            /// used to pick out the faces and points those sets name.
            /// </summary>
            public static class ReadCheckMesh
            {
                public const string Name = "Read checkMesh";
                public const string NickName = "ReadCM";
                public const string Description = "Read and visualize sets produced by checkMesh.\nOutdoorPlus";

                public static class Input
                {
                    public const string Case = "Case";
                    public const string CaseNick = "Case";
                    public const string CaseDesc = "UMF case containing checkMesh set files.";

                    public const string Mesh = "Mesh Data";
                    public const string MeshNick = "Mesh";
                    public const string MeshDesc = "UMF mesh data used to extract faces and points.";
                }
            }
            /// <summary>
            /// Tet-decomposition warnings: the Case text points to the prepare log, and the flagged
            /// faces are returned both as geometry and as indices of faces with no base point found
            /// for a valid tet decomposition.
            /// </summary>
            public static class ReadTetWarnings
            {
                public const string Name = "Face Warnings";
                public const string NickName = "Face Warning";
                public const string Description = "Visualize faces that fail tet decomposition during topoSet.\nOutdoorPlus";

                public static class Input
                {
                    public const string Case = "Case";
                    public const string CaseNick = "Case";
                    public const string CaseDesc = "UMF case containing the prepare log.";

                    public const string Mesh = "Mesh";
                    public const string MeshNick = "Mesh";
                    public const string MeshDesc = "Simulation domain mesh.";
                }

                public static class Output
                {
                    public const string Faces = "Warning Faces";
                    public const string FacesNick = "Faces";
                    public const string FacesDesc = "Mesh faces flagged in warning logs.";

                    public const string Indices = "Face Indices";
                    public const string IndicesNick = "Indices";
                    public const string IndicesDesc = "Face indices with no base point found for a valid tet decomposition.";
                }
            }
        }
    }
}
