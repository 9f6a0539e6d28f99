/*
 * Writes a PolygonModel as an ASCII STL file named name + ".stl" in the folder filePath, replacing
 * any file already there. Each face becomes one facet whose normal comes from Face.Normal.
 */
using System.Globalization;
using System.Linq;
using System.IO;
using System.Numerics;
using System.Text;

namespace SurfaceAnalyzer
{
    public static class SaveData
    {
        public static void SaveSTL(PolygonModel surface, string filePath, string name)
        {
            var stlString = MakeTrianglesToSTL(surface);

            using (StreamWriter sw = new StreamWriter(Path.Combine(filePath, name + ".stl")))
            {
                sw.Write(stlString);
            }
        }

        private static string MakeTrianglesToSTL(PolygonModel polygon)
        {
            StringBuilder stl = new StringBuilder();
            // ASCII STL with CRLF line endings; numbers use the invariant culture's default
            // formatting.
            stl.Append("solid SurfaceAnalyzer\r\n");

            for (int i = 0; i < polygon.Faces.Count; i++)
            {          
                // Normal() caches its result on the face, so later calls return the same vector.
                var normal = polygon.Faces[i].Normal();

                // Normals and vertices are written as (X, -Z, Y), so model point (1, 2, 3) becomes
                // (1, -3, 2). This mapping is a proper rotation about X, so each facet's winding
                // still agrees with its normal.
                stl.Append(CultureInfo.InvariantCulture, $"facet normal {normal.X} {-normal.Z} {normal.Y}\r\n");
                stl.Append("outer loop\r\n");
                stl.Append(CultureInfo.InvariantCulture, $"vertex {polygon.Faces[i].Vertices[0].P.X} {-polygon.Faces[i].Vertices[0].P.Z} {polygon.Faces[i].Vertices[0].P.Y}\r\n");
                stl.Append(CultureInfo.InvariantCulture, $"vertex {polygon.Faces[i].Vertices[1].P.X} {-polygon.Faces[i].Vertices[1].P.Z} {polygon.Faces[i].Vertices[1].P.Y}\r\n");
                stl.Append(CultureInfo.InvariantCulture, $"vertex {polygon.Faces[i].Vertices[2].P.X} {-polygon.Faces[i].Vertices[2].P.Z} {polygon.Faces[i].Vertices[2].P.Y}\r\n");
                stl.Append("endloop\r\n");
                stl.Append("endfacet\r\n");
            }

            stl.Append("endsolid\r\n");

            return stl.ToString();
        }
    }
}
