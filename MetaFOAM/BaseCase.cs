/*
 * Builds the case's base Setting by writing OpenFOAM dictionary text in local helpers, parsing it
 * and turning each top-level item into an Entry addressed by folder, region and file. The text
 * draws on the case's regions, the Domain box and a point inside the vegetation that PointInside
 * finds by casting a ray inward. FileContainers layers the regions' settings, the user's setting,
 * the refinement boxes and blockMeshDict on top of it, and a later entry wins on the same key.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MetaFOAM
{
    public abstract partial class OutdoorPlusCaseCore
    {
        /// <summary>
        /// The case's base, in its plainest working form: every dictionary a step of the meshing
        /// script reads, for each region the case has, and the whole fields of the regions (the air's
        /// U, k, epsilon and LAD, the vegetation's LAD, the terrain's Ts). Air's topoSet selects the
        /// cells inside vegetation.stl and setFields gives them the vegetation region's LAD.
        /// </summary>
        Setting BaseCase()
        {
            // T is null when the case has no terrain, and every terrain dictionary and field below
            // is guarded on that.
            string B = BuildingRegion.Name, V = VegetationRegion.Name, T = TerrainRegion?.Name;
            var e = new List<Entry>();
            // Each top-level item of the parsed text becomes one Entry; the empty region name is
            // used for files directly under system.
            void Add(TopFolder top, string region, string file, string text) => e.AddRange(Util.ParseOFDictionaryNew(text.Split('\n')).Items
                .Select(i => new Entry(new Address(top, region, file), new EntryKey(i.Key), i.Value)));

            // A point in the air, near the domain's upper upwind corner, and one inside the vegetation.
            var inAir = Vector(Domain.Plane.PointAt(Domain.X.Min + 0.01 * Domain.X.Length, Domain.Y.Min + 0.01 * Domain.Y.Length, Domain.Z.Max - 0.01 * Domain.Z.Length));
            // If the vegetation mesh is missing, empty or gives no ray hit, snappyHexMeshDict.veg
            // gets the air's location.
            var inVegetation = PointInside(VegetationRegion.Mesh) is Vec3 p ? Vector(p) : inAir;
            // Only regions with a surface mesh have an STL, so only their names go into
            // surfaceFeaturesDict and snappy's geometry.
            var surfaces = Regions.Where(r => r.SurfaceMesh != null).Select(r => r.Name).ToList();
            // Formatted once so that setFieldsDict and the vegetation's LAD field hold the same
            // value.
            string lad = Util.Format(VegetationRegion.LAD);

            // Subdomains reads numberOfSubdomains from this file, so a parallel run needs a later
            // setting that raises it.
            Add(TopFolder.system, "", "decomposeParDict", "numberOfSubdomains 1; method scotch;");
            // Groups region names by RegionType in first-seen order: names a, b, c with types F,
            // S, S give (F (a) S (b c)).
            e.Add(new Entry(new Address(TopFolder.constant, "regionProperties"), new EntryKey("regions"), "(" + string.Join(" ",
                Regions.GroupBy(r => r.RegionType).Select(g => $"{g.Key} ({string.Join(" ", g.Select(r => r.Name))})")) + ")"));
            Add(TopFolder.system, "", "controlDict", """
                application urbanMicroclimateFoam; startFrom startTime; startTime 0; stopAt endTime; endTime 1; deltaT 1;
                writeControl timeStep; writeInterval 1; purgeWrite 0; writeFormat ascii; writePrecision 6;
                writeCompression off; timeFormat general; timePrecision 6; runTimeModifiable true;
                """);
            // The empty name comes first, so the top system folder and each region get their own
            // fvSchemes and fvSolution.
            foreach (var region in new[] { "" }.Concat(Regions.Select(r => r.Name)))
            {
                // divSchemes default none means every div term the solver needs must come from a
                // setting added later.
                Add(TopFolder.system, region, "fvSchemes", """
                    ddtSchemes { default steadyState; } gradSchemes { default Gauss linear; } divSchemes { default none; }
                    laplacianSchemes { default Gauss linear corrected; } interpolationSchemes { default linear; }
                    snGradSchemes { default corrected; }
                    """);
                Add(TopFolder.system, region, "fvSolution", "solvers { }");
            }
            // Each name is quoted with its extension, e.g. surfaces ("veg.stl" "buildings.stl").
            Add(TopFolder.system, "", "surfaceFeaturesDict", $"surfaces ({string.Join(" ", surfaces.Select(s => $"\"{s}.stl\""))}); includedAngle 150;");
            // A $$ raw string: single braces stay literal and {{ }} interpolates; the dicts differ
            // only in locationInMesh, and FileContainers later adds a refinementBox to each.
            string Snappy(string locationInMesh) => $$"""
                castellatedMesh true; snap true; addLayers false;
                geometry { {{string.Join(" ", surfaces.Select(s => $"{s} {{ type triSurfaceMesh; file \"{s}.stl\"; }}"))}} }
                castellatedMeshControls
                {
                    maxLocalCells 1000000; maxGlobalCells 10000000; minRefinementCells 0; maxLoadUnbalance 0.1;
                    nCellsBetweenLevels 2; features (); refinementSurfaces { } resolveFeatureAngle 30; refinementRegions { }
                    locationInMesh {{locationInMesh}}; allowFreeStandingZoneFaces true;
                }
                snapControls { nSmoothPatch 3; tolerance 2; nSolveIter 30; nRelaxIter 5; nFeatureSnapIter 10; }
                addLayersControls
                {
                    relativeSizes true; layers { } expansionRatio 1; finalLayerThickness 0.3; minThickness 0.1; nGrow 0;
                    featureAngle 60; nRelaxIter 3; nSmoothSurfaceNormals 1; nSmoothNormals 3; nSmoothThickness 10;
                    maxFaceThicknessRatio 0.5; maxThicknessToMedialRatio 0.3; minMedialAxisAngle 90; nBufferCellsNoExtrude 0;
                    nLayerIter 50;
                }
                meshQualityControls
                {
                    maxNonOrtho 65; maxBoundarySkewness 20; maxInternalSkewness 4; maxConcave 80; minVol 1e-13;
                    minTetQuality 1e-15; minArea -1; minTwist 0.02; minDeterminant 0.001; minFaceWeight 0.05;
                    minVolRatio 0.01; minTriangleTwist -1; nSmoothScale 4; errorReduction 0.75;
                }
                mergeTolerance 1e-6;
                """;
            // snappyHexMesh keeps the part of the background mesh around locationInMesh, here the
            // air outside all surfaces.
            Add(TopFolder.system, "", "snappyHexMeshDict.air", Snappy(inAir));
            // The point inside the canopy makes snappyHexMesh keep the cells inside the
            // vegetation.
            Add(TopFolder.system, "", "snappyHexMeshDict.veg", Snappy(inVegetation));
            // Used only by the terrain extraction steps of GetMeshingSteps.
            if (T != null) Add(TopFolder.system, "", "snappyHexMeshDict.terrain", Snappy(inAir));

            // Air: its walls coupled to the solid regions; the cells inside the vegetation get its LAD.
            Add(TopFolder.system, "air", "changeDictionaryDict", $$"""
                dictionaryReplacement { boundary {
                    {{B}} { type mappedWall; sampleMode nearestPatchFace; sampleRegion {{B}}; samplePatch {{B}}_to_air; }
                    {{(T == null ? "" : $"ground {{ type mappedWall; sampleMode nearestPatchFace; sampleRegion {T}; samplePatch {T}_to_air; }}")}}
                } }
                """);
            // Selects cells inside or cut by the vegetation STL; inAir is given as the outside
            // point.
            Add(TopFolder.system, "air", "topoSetDict", $$"""
                actions ( { name {{V}}; type cellSet; action new; source surfaceToCell; sourceInfo {
                    file "$FOAM_CASE/constant/triSurface/{{V}}.stl"; outsidePoints ({{inAir}}); includeCut true; includeInside true;
                    includeOutside false; nearDistance -1; curvature -100; } } );
                """);
            // LAD is 0 everywhere, then the vegetation's LAD in the selected cells, so topoSet
            // must run first.
            Add(TopFolder.system, "air", "setFieldsDict", $$"""
                defaultFieldValues ( volScalarFieldValue LAD 0 );
                regions ( cellToCell { set {{V}}; fieldValues ( volScalarFieldValue LAD {{lad}} ); } );
                """);

            // Vegetation: its outer surface, with where it stands on the ground, as one patch.
            Add(TopFolder.system, V, "createPatchDict", $$"""
                pointSync false;
                patches ( { name {{V}}_to_air; patchInfo { type wall; } constructFrom patches; patches ({{V}} ground); } );
                """);
            Add(TopFolder.system, V, "changeDictionaryDict", $$"""dictionaryReplacement { boundary { {{V}}_to_air { type wall; } } }""");

            // Buildings and terrain: two layers extruded from the air's patch (the first a new mesh, the
            // second added to it), the air side made the coupled patch, a cell zone per layer.
            void Solid(string region, string dict, string sourcePatch, string exposedPatch)
            {
                // constructFrom patch builds a new mesh from the case's patch; constructFrom mesh
                // adds to it; each layer is 0.1 thick.
                string Extrude(string constructFrom, string patch, string exposed) => $$"""
                    constructFrom {{constructFrom}}; sourceCase "$FOAM_CASE"; sourcePatches ({{patch}}); {{exposed}}
                    flipNormals false; extrudeModel linearNormal; nLayers 1; expansionRatio 1;
                    linearNormalCoeffs { thickness 0.1; } mergeFaces false;
                    """;
                // The first layer names its far face exposedPatch, which the second layer extrudes
                // from.
                Add(TopFolder.system, region, dict + "_layer1", Extrude("patch", sourcePatch, $"exposedPatchName {exposedPatch};"));
                Add(TopFolder.system, region, dict + "_layer2", Extrude("mesh", exposedPatch, ""));
                // The air-side faces become region_to_air, sampling air's patch; air's
                // changeDictionary samples B_to_air and T_to_air back.
                Add(TopFolder.system, region, "createPatchDict", $$"""
                    pointSync false;
                    patches ( { name {{region}}_to_air; constructFrom patches; patches ({{sourcePatch}});
                        patchInfo { type mappedWall; sampleMode nearestPatchFace; sampleRegion air; samplePatch {{sourcePatch}}; } } );
                    """);
                // The far side, away from the air, becomes a plain wall.
                Add(TopFolder.system, region, "changeDictionaryDict", $$"""dictionaryReplacement { boundary { {{exposedPatch}} { type wall; } } }""");
                // Layer 2's added cells become one zone; layer 1's set copies that set then
                // inverts it, leaving the remaining cells, so the steps must keep this order.
                Add(TopFolder.system, region, "topoSetDict", $$"""
                    actions (
                        { name {{region}}_layer2; type cellZoneSet; action new; source setToCellZone; sourceInfo { set addedCells_layer2; } }
                        { name {{region}}_layer1; type cellSet; action new; source cellToCell; sourceInfo { set addedCells_layer2; } }
                        { name {{region}}_layer1; type cellSet; action invert; }
                        { name {{region}}_layer1; type cellZoneSet; action new; source setToCellZone; sourceInfo { set {{region}}_layer1; } }
                    );
                    """);
            }
            // Buildings extrude from air's patch named after the region; their inner face is
            // B_inside.
            Solid(B, "extrudeMeshDict_buildings", B, B + "_inside");
            // Terrain extrudes from air's ground; its far face is bottom, which Ts holds fixed.
            if (T != null) Solid(T, "extrudeMeshDict_terrain", "ground", "bottom");

            // The fields: the wind's inlet at front, an outlet at back, slip at the sides and top, walls.
            string Field(string dimensions, string internalField, IEnumerable<(string Patch, string Condition)> patches) =>
                $"dimensions {dimensions}; internalField {internalField}; boundaryField {{ {string.Join(" ", patches.Select(p => $"{p.Patch} {{ {p.Condition} }}"))} }}";
            var airPatches = new[] { "front", "back", "sides", "top", "ground", B };
            // front gets atmBoundaryLayerInlet plus the suffix, e.g. atmBoundaryLayerInletK;
            // ground and B get the wall condition.
            IEnumerable<(string, string)> Air(string inlet, string outlet, string wall) => airPatches.Select(p => (p,
                p == "front" ? $"type atmBoundaryLayerInlet{inlet}; flowDir (1 0 0); zDir (0 0 1); Uref 1; Zref 10; z0 uniform 0.1; zGround uniform 0;"
                : p == "back" ? outlet : p == "sides" || p == "top" ? "type slip;" : wall));
            // The uniform vector makes DictionaryText write class volVectorField; the other fields
            // get volScalarField.
            Add(TopFolder.zero, "air", "U", Field("[0 1 -1 0 0 0 0]", "uniform (0 0 0)",
                Air("Velocity", "type inletOutlet; inletValue uniform (0 0 0); value uniform (0 0 0);", "type noSlip;")));
            Add(TopFolder.zero, "air", "k", Field("[0 2 -2 0 0 0 0]", "uniform 0.1",
                Air("K", "type zeroGradient;", "type kqRWallFunction; value uniform 0.1;")));
            Add(TopFolder.zero, "air", "epsilon", Field("[0 2 -3 0 0 0 0]", "uniform 0.01",
                Air("Epsilon", "type zeroGradient;", "type epsilonWallFunction; value uniform 0.01;")));
            // Internal LAD stays 0 here; setFields fills the vegetation cells during meshing.
            Add(TopFolder.zero, "air", "LAD", Field("[0 -1 0 0 0 0 0]", "uniform 0", airPatches.Select(p => (p, "type zeroGradient;"))));
            Add(TopFolder.zero, V, "LAD", Field("[0 -1 0 0 0 0 0]", "uniform " + lad, new[] { (V + "_to_air", "type zeroGradient;") }));
            // Only bottom is held at 293.15 K; every other terrain patch is zeroGradient.
            if (T != null)
                Add(TopFolder.zero, T, "Ts", Field("[0 0 0 1 0 0 0]", "uniform 293.15", new[] { "front", "back", "sides", T + "_to_air", "bottom" }
                    .Select(p => (p, p == "bottom" ? "type fixedValue; value uniform 293.15;" : "type zeroGradient;"))));
            return new Setting(e);
        }

        /// <summary>
        /// A point inside a closed surface whose normals face out: halfway from the centre of its first
        /// triangle, against the normal, to the nearest triangle that way; null when there is none.
        /// </summary>
        static Vec3? PointInside(STLMesh mesh)
        {
            // null lets BaseCase fall back to the air point.
            if (mesh == null || mesh.Faces.Count == 0) return null;
            Vec3 P(int i) => new Vec3(mesh.Vertices[i][0], mesh.Vertices[i][1], mesh.Vertices[i][2]);
            var f = mesh.Faces[0];
            var origin = (P(f[0]) + P(f[1]) + P(f[2])) / 3;
            // (p2−p0)×(p1−p0) is the reverse of the winding normal, so with outward normals the
            // ray points inward.
            var dir = Vec3.Cross(P(f[2]) - P(f[0]), P(f[1]) - P(f[0])).Normalized();
            double nearest = double.MaxValue;
            // The first face is skipped because the ray starts on it.
            foreach (var t in mesh.Faces.Skip(1))
            {
                // A ray–triangle test: s runs from the triangle's vertex to the ray's origin.
                Vec3 a = P(t[0]), e1 = P(t[1]) - a, e2 = P(t[2]) - a, h = Vec3.Cross(dir, e2), s = origin - a, q = Vec3.Cross(s, e1);
                double det = Vec3.Dot(e1, h);
                // A determinant near zero means the ray runs parallel to the triangle; it is
                // skipped.
                if (Math.Abs(det) < 1e-12) continue;
                // u and v are barycentric coordinates; d is the distance along the unit direction.
                double u = Vec3.Dot(s, h) / det, v = Vec3.Dot(dir, q) / det, d = Vec3.Dot(e2, q) / det;
                // d above 1e-9 ignores hits at or behind the origin.
                if (u >= 0 && v >= 0 && u + v <= 1 && d > 1e-9) nearest = Math.Min(nearest, d);
            }
            // For a box from z=0 to z=2 with the top face first, the ray hits the bottom at d=2,
            // giving z=1.
            return nearest < double.MaxValue ? origin + dir * (nearest / 2) : null;
        }
    }
}
