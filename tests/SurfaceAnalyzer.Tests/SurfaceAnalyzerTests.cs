/*
 * xUnit tests for reading and writing STL, the curvature integrals, subdivision, curvature
 * entropy, rotation and moving, and the embedded string table. Most tests build an octahedron with
 * outward winding, either as a model or written out as ASCII or binary STL. Each test instance
 * gets its own temporary folder, and Dispose deletes it and restores the current culture, which
 * some tests switch to comma decimals. The loader tests run every check through both loaders, so
 * LoadData and LoadData_old must agree.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Reflection;
using System.Text;
using Xunit;

namespace SurfaceAnalyzer.Tests
{
    public class SurfaceAnalyzerTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance per test, so every test writes into a fresh folder.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory().FullName;
        /// <summary>
        /// Captured so Dispose can undo any culture a test sets.
        /// </summary>
        private readonly CultureInfo _culture = CultureInfo.CurrentCulture;
        private static readonly CultureInfo CommaDecimals = new CultureInfo("de-DE");
        private static readonly Func<string, PolygonModel>[] Loaders = { p => LoadData.LoadSTL(p), p => LoadData_old.LoadSTL(p) };

        public void Dispose()
        {
            CultureInfo.CurrentCulture = _culture;
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// The octahedron with corners (±1,0,0), (0,±1,0), (0,0,±1), stretched by scale, every face
        /// wound counter-clockwise seen from outside.
        /// </summary>
        private static List<Vector3[]> Octahedron(Vector3 scale)
        {
            var faces = new List<Vector3[]>();
            foreach (var sx in new[] { 1, -1 })
                foreach (var sy in new[] { 1, -1 })
                    foreach (var sz in new[] { 1, -1 })
                    {
                        var a = new Vector3(sx, 0, 0) * scale;
                        var b = new Vector3(0, sy, 0) * scale;
                        var c = new Vector3(0, 0, sz) * scale;
                        // The sign product is positive in four octants, where a, b, c already wind
                        // outward; in the (+,+,+) octant (b−a)×(c−a) = (1,1,1). Elsewhere b and c
                        // are swapped to keep the outward winding.
                        faces.Add(sx * sy * sz > 0 ? new[] { a, b, c } : new[] { a, c, b });
                    }
            return faces;
        }

        private static PolygonModel Octahedron() => new PolygonModel(Octahedron(Vector3.One));

        /// <summary>
        /// The file name carries the newline length, so the LF and CRLF variants land in ascii1.stl
        /// and ascii2.stl. Each normal is written as 0 0 0, and the invariant format always gives
        /// dot decimals.
        /// </summary>
        private string WriteAsciiStl(string newLine)
        {
            var stl = new StringBuilder("solid test" + newLine);
            foreach (var f in Octahedron(new Vector3(2, 1, 0.5f)))
            {
                stl.Append(" facet normal 0 0 0" + newLine + "  outer loop" + newLine);
                foreach (var v in f)
                    stl.Append(FormattableString.Invariant($"   vertex {v.X} {v.Y} {v.Z}") + newLine);
                stl.Append("  endloop" + newLine + " endfacet" + newLine);
            }
            stl.Append("endsolid test" + newLine);
            var path = Path.Combine(_folder, "ascii" + newLine.Length + ".stl");
            File.WriteAllText(path, stl.ToString());
            return path;
        }

        /// <summary>
        /// The layout is an 80-byte header, a uint32 triangle count, then 50 bytes per triangle: a
        /// normal and three corners as floats plus a 2-byte attribute. Eight triangles are always
        /// written, so any count other than 8 disagrees with the data.
        /// </summary>
        private string WriteBinaryStl(uint count)
        {
            var path = Path.Combine(_folder, "binary" + count + ".stl");
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write(new byte[80]);
                writer.Write(count);
                foreach (var f in Octahedron(new Vector3(2, 1, 0.5f)))
                {
                    // A zero normal is written before the three corners.
                    foreach (var v in new[] { Vector3.Zero }.Concat(f))
                    {
                        writer.Write(v.X); writer.Write(v.Y); writer.Write(v.Z);
                    }
                    writer.Write((ushort)0);
                }
            }
            return path;
        }

        private static void AssertNear(Vector3 expected, Vector3 actual)
        {
            // Allows for float error from the sine and cosine of the rotation.
            Assert.True(Vector3.Distance(expected, actual) < 1e-5, "expected " + expected + ", got " + actual);
        }

        [Fact]
        public void LoadSTL_ReadsAsciiWithLfOrCrLfAndBinary_MergingSharedCorners()
        {
            var paths = new[] { WriteAsciiStl("\n"), WriteAsciiStl("\r\n"), WriteBinaryStl(8) };
            // The files hold dot decimals; a comma-decimal culture must not change what they read as.
            CultureInfo.CurrentCulture = CommaDecimals;
            foreach (var load in Loaders)
                foreach (var path in paths)
                {
                    var model = load(path);
                    // The 24 corners of 8 faces merge into the 6 distinct octahedron points.
                    Assert.Equal(8, model.Faces.Count);
                    Assert.Equal(6, model.Vertices.Count);
                    // With scale (2,1,0.5), this corner shows that "0.5" was read with a dot
                    // decimal under the comma culture.
                    Assert.Contains(model.Vertices, v => v.P == new Vector3(0, 0, 0.5f));
                }

            // Corners at distinct positions stay separate, giving three vertices.
            var apart = new PolygonModel(new List<Vector3[]> { new[] { new Vector3(1.5f, 2, 0), new Vector3(1, 5.2f, 0), Vector3.Zero } });
            Assert.Equal(3, apart.Vertices.Count);
        }

        [Fact]
        public void LoadSTL_ReturnsNullForMissingFileBinaryCountPastItsDataAndOneLineFile()
        {
            var oneLine = Path.Combine(_folder, "oneline.stl");
            File.WriteAllText(oneLine, "solid empty");
            foreach (var load in Loaders)
            {
                Assert.Null(load(Path.Combine(_folder, "missing.stl")));
                // The header claims 9 triangles but only 8 follow.
                Assert.Null(load(WriteBinaryStl(9)));
                Assert.Null(load(oneLine));
            }
        }

        [Fact]
        public void SaveSTL_WritesIntoTheFolderAsXMinusZY()
        {
            CultureInfo.CurrentCulture = CommaDecimals;
            SaveData.SaveSTL(new PolygonModel(Octahedron(new Vector3(2, 1, 0.5f))), _folder, "oct");
            // Restored before loading, so the file's text must not depend on the culture it was
            // saved under.
            CultureInfo.CurrentCulture = _culture;

            var loaded = LoadData.LoadSTL(Path.Combine(_folder, "oct.stl"));
            Assert.Equal(8, loaded.Faces.Count);
            Assert.Equal(6, loaded.Vertices.Count);
            // The corner (0,0,0.5) comes back as (0,−0.5,0), so each point is stored as (x, −z,
            // y).
            Assert.Contains(loaded.Vertices, v => v.P == new Vector3(0, -0.5f, 0));
        }

        [Fact]
        public void GaussCurvatureIntegration_IsOneForClosedConvexMesh()
        {
            var model = new PolygonModel(Octahedron(new Vector3(2, 1, 0.5f)));
            // For this closed convex mesh, both the plain and the _noABS variant give 1.
            Assert.Equal(1, model.GaussCurvatureIntegration(), 4);
            Assert.Equal(1, model.GaussCurvatureIntegration_noABS(), 4);
        }

        [Fact]
        public void AverageCurvatureIntegration_PairsEachEdgeWithTheFaceAcrossIt()
        {
            var faces = Octahedron(Vector3.One);
            Assert.Equal(10.4451, new PolygonModel(faces).AverageCurvatureIntegration(), 3);
            // Reversing the face order leaves the result unchanged, so the edge-to-face pairing
            // does not depend on which face comes first.
            faces.Reverse();
            Assert.Equal(10.4451, new PolygonModel(faces).AverageCurvatureIntegration(), 3);
        }

        [Fact]
        public void SubdivisionSurface_KeepsTheMeshClosedAndRound()
        {
            var once = ShapeTransform.SubdivisionSurface(Octahedron());
            // Each triangle becomes 6, so 8 faces give 48. The vertices are 6 corners, 12 edge
            // points and 8 face points, 26 in all.
            Assert.Equal(48, once.Faces.Count);
            Assert.Equal(26, once.Vertices.Count);
            Assert.Equal(1, once.GaussCurvatureIntegration(), 4);

            var twice = ShapeTransform.SubdivisionSurface(once);
            // The 48 faces have 72 edges, so the vertex count is 26 + 72 + 48 = 146.
            Assert.Equal(146, twice.Vertices.Count);
            Assert.Equal(1, twice.GaussCurvatureIntegration_noABS(), 4);
            Assert.Equal(1, twice.GaussCurvatureIntegration(), 4);
        }

        [Fact]
        public void CurvatureEntropy_IsZeroForOctahedronAndFollowsTheRuleOnGivenStates()
        {
            // All six octahedron vertices have the same curvature, so both entropies are 0.
            var entropy = Octahedron().CurvatureEntropy(6, 1.0);
            Assert.Equal(0, entropy.Entropy_Markov, 10);
            Assert.Equal(0, entropy.Entropy_noMarkov, 10);

            // The four states form a ring in which each has exactly one successor. The Markov
            // entropy is 0 because the next state is fixed, while the equal share of each state
            // gives 1 without it.
            var cycle = new Entropy(4, 1.0, new[] { 0, 1, 2, 3 },
                new[] { new List<int> { 1 }, new List<int> { 2 }, new List<int> { 3 }, new List<int> { 0 } });
            Assert.Equal(1, cycle.Entropy_noMarkov, 10);
            Assert.Equal(0, cycle.Entropy_Markov, 10);
        }

        [Fact]
        public void RotateZ_TurnsAroundCenterAndMoveTo_PlacesCentroid()
        {
            var model = Octahedron();
            var plusX = model.Vertices.First(v => v.P == new Vector3(1, 0, 0));
            var minusX = model.Vertices.First(v => v.P == new Vector3(-1, 0, 0));

            // A quarter turn about z around (1,0,0): the point (−1,0,0) sits at offset (−2,0),
            // which turns to (0,−2), giving (1,−2,0). The origin turns from offset (−1,0) to
            // (1,−1,0), and the centre point stays put.
            model.RotateZ((float)Math.PI / 2, new Vector3(1, 0, 0));
            AssertNear(new Vector3(1, 0, 0), plusX.P);
            AssertNear(new Vector3(1, -2, 0), minusX.P);
            AssertNear(new Vector3(1, -1, 0), model.Origin);

            model.MoveTo(new Vector3(5, 5, 5), model.GravityPoint());
            AssertNear(new Vector3(5, 5, 5), model.GravityPoint());
            // The diameter is unchanged by the rotation and the move.
            Assert.Equal(1, model.MaxDiameter(), 4);
        }

        [Fact]
        public void StringTable_ReadsEveryStringFromTheEmbeddedResource()
        {
            // The resource class is found by name through reflection, and both non-public and
            // public static string properties are read, so every entry in the resource must
            // resolve to a non-empty string.
            var table = typeof(PolygonModel).Assembly.GetType("Gyro3dMonitor.Resources.Resource");
            var strings = table.GetProperties(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
                .Where(p => p.PropertyType == typeof(string)).ToList();

            Assert.NotEmpty(strings);
            Assert.All(strings, p => Assert.False(string.IsNullOrEmpty((string)p.GetValue(null)), p.Name));
            Assert.Equal("Close", table.GetProperty("button_Close", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null));
        }
    }
}
