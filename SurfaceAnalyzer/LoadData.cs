/*
 * Reads an STL mesh file into a PolygonModel. LoadSTL reads every line with leading whitespace
 * removed and treats the file as ASCII when its second line starts with "facet"; otherwise it
 * re-reads the file as raw bytes for the binary parser. Both parsers return Triangle objects,
 * which are converted to Vector3 arrays for the PolygonModel constructor. A missing file, or any
 * exception while reading or parsing, yields a console message and a null result. Facet normals
 * stored in the file are read but discarded.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Numerics;

namespace SurfaceAnalyzer
{
    class Triangle
    {
        public Vector3[] p = new Vector3[3];
        public Triangle(Vector3 v1, Vector3 v2, Vector3 v3)
        {
            p[0] = v1;
            p[1] = v2;
            p[2] = v3;
        }
        public Vector3 this[int index] { get { return p[index]; } set { p[index] = value; } }

        /// <summary>
        /// Copies the three corners into a new array, so the result does not share storage with p.
        /// </summary>
        public static implicit operator Vector3[] (Triangle triangle)
        {
            return new[] { triangle[0], triangle[1], triangle[2] };
        }
    }
    public static class LoadData
    {
        public static PolygonModel LoadSTL(string filePath, bool Analyse = false)
        {
            List<Triangle> model = new List<Triangle>();

            if (!File.Exists(filePath))
            {
                Console.WriteLine("file doesn't exist");
                return null;
            }

            StreamReader SR = null;
            List<string> lines = new List<string>();

            try
            {
                using (SR = new StreamReader(filePath))
                {
                    while (SR.Peek() > -1)
                    {
                        lines.Add(SR.ReadLine().TrimStart());
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("wrong format");
                return null;
            }


            // The length check keeps Substring from throwing on a short second line.
            if (lines.Count > 1 && lines[1].Length >= 5 && lines[1].Substring(0, 5) == "facet")//ascii
            {
                try
                {
                    model = Load_STL_ASCII(lines);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Read failure!");
                    return null;
                }
            }
            else
            {
                byte[] bytes = File.ReadAllBytes(filePath);
                try
                {
                    model = Load_STL_Binary(bytes);//Binary
                }
                catch (Exception e)
                {
                    Console.WriteLine("Read failure!");
                    return null;
                }
            }

            return new PolygonModel(model.Select(x => (Vector3[])x).ToList(), true);
        }

        private static List<Triangle> Load_STL_Binary(byte[] bytes)//STL Binary
        {
            List<Triangle> Triangles = new List<Triangle>();
            // The binary layout is an 80-byte header, a 4-byte triangle count at offset 80, then
            // 50-byte records from offset 84.
            var num = BitConverter.ToUInt32(bytes, 80);

            for (int i = 0; i < num; i++)
            {
                byte[] b50 = new byte[50];

                // Record i starts at 84 + 50·i, so record 2 starts at 184. It holds twelve 4-byte
                // floats (the normal, then three vertices) followed by a 2-byte field left unread.
                // A count larger than the data makes Array.Copy throw, which LoadSTL turns into
                // null.
                Array.Copy(bytes, 84 + 50 * i, b50, 0, 50);
                float[] fv = new float[12];

                for (int j = 0; j < 12; ++j)
                {
                    fv[j] = BitConverter.ToSingle(b50, j * 4);

                }
                var normal = new Vector3(fv[0], fv[1], fv[2]);
                var v1 = new Vector3(fv[3], fv[4], fv[5]);
                var v2 = new Vector3(fv[6], fv[7], fv[8]);
                var v3 = new Vector3(fv[9], fv[10], fv[11]);

                var t0 = new Triangle(v1, v2, v3);

                Triangles.Add(t0);
            }
            Console.WriteLine("complete to load STL Data(Binary)");

            return Triangles;
        }

        private static List<Triangle> Load_STL_ASCII(List<string> str)
        {
            List<Triangle> Triangles = new List<Triangle>();

            //空白で正規化
            var str_List = new List<string>();

            foreach (string s in str)
            {
                // Runs of spaces leave empty tokens; these fail to parse and are passed over like
                // keywords.
                str_List.AddRange(s.Split(new char[] { ' ', '\t' }));
            }

            //座標データを切り出す
            for (int i = 0; i < str_List.Count; i++)
            {
                float[] fv = new float[12];

                if (str_List[i] == "facet")
                {
                    int num = 0, count = 0;
                    // Every numeric token up to "endfacet" is stored in order: three normal
                    // values, then three values per vertex. Fewer than twelve leave zeros; more
                    // overflow fv and throw, which LoadSTL reports as a failure.
                    while (i + num < str_List.Count && str_List[i + num] != "endfacet")
                    {
                        double result;
                        // STL numbers use dot decimals, so they parse in the invariant culture.
                        if (double.TryParse(str_List[i + num], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result)) { fv[count] = (float)result; count++; }
                        num++;
                    }
                    // i now points at "endfacet", and the loop's increment steps past it.
                    i += num;

                    var normal = new Vector3(fv[0], fv[1], fv[2]);
                    var v1 = new Vector3(fv[3], fv[4], fv[5]);
                    var v2 = new Vector3(fv[6], fv[7], fv[8]);
                    var v3 = new Vector3(fv[9], fv[10], fv[11]);

                    var t0 = new Triangle(v1, v2, v3);
                    Triangles.Add(t0);
                }
            }

            Console.WriteLine("complete to load STL Data(ASCII)");

            return Triangles;
        }
    }
}
