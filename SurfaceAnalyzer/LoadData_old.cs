/*
 * Loads an STL file into a PolygonModel, picking ASCII or binary parsing by whether the second
 * line begins with "facet". ASCII text is flattened into one space-separated token stream, and
 * each facet's numeric tokens fill twelve floats. Binary data is read as fixed 50-byte records
 * after a triangle count at offset 80. Only the three vertices of each triangle are kept, and a
 * parsing failure prints a message and returns null.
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
    public static class LoadData_old
    {       
        /// <summary>
        /// Same detection as LoadData.LoadSTL, but it reads only the first two lines up front. A
        /// file without a second line goes on as binary, and so fails to load.
        /// </summary>
        public static PolygonModel LoadSTL(string filePath, bool Analyse = false)
        {
            if (!File.Exists(filePath))
            {
                Console.WriteLine("file doesn't exist");
                return null;
            }

            List<Triangle> model = new List<Triangle>();

            using StreamReader SR = new StreamReader(filePath);//ライン取り出し用
            // The first line is skipped. A missing second line gives null, which becomes an empty
            // string, so the ASCII test fails.
            SR.ReadLine();
            string TestStr = SR.ReadLine()?.TrimStart() ?? "";
            // Closing here releases the file before it is opened again below.
            SR.Close();

            if (TestStr.Length >= 5 && TestStr.Substring(0, 5) == "facet")//ascii
            {
                // The ASCII parser needs the whole file as one string, so the file is read again
                // from the start.
                StreamReader Sr = new StreamReader(filePath);//全体読み込み用
                string STL = Sr.ReadToEnd();
                Sr.Close();

                try
                {
                    model = Load_STL_ASCII(STL);//ascii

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

            // The implicit Triangle conversion copies each triangle's three vertices into a new
            // array.
            return new PolygonModel(model.Select(x => (Vector3[])x).ToList(), true);
        }

        private static List<Triangle> Load_STL_Binary(byte[] bytes)//STL Binary
        {
            List<Triangle> Triangles = new List<Triangle>();
            // A file shorter than 84 bytes makes this throw, which the caller reports as a read
            // failure.
            var num = BitConverter.ToUInt32(bytes, 80);

            for (int i = 0; i < num; i++)
            {
                byte[] b50 = new byte[50];

                Array.Copy(bytes, 84 + 50 * i, b50, 0, 50);
                float[] fv = new float[12];

                for (int j = 0; j < 12; ++j)
                {
                    // Floats 0-2 are the normal and 3-11 the three vertices; the 2-byte attribute
                    // at offset 48 is not read.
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

        private static List<Triangle> Load_STL_ASCII(string stl)//STL ASCII
        {
            List<Triangle> Triangles = new List<Triangle>();

            // "\r\n" is replaced before "\n", so no lone "\r" is left stuck to a token.
            stl = stl.Replace("\r\n", " ");
            stl = stl.Replace("\n", " ");
            stl = stl.Replace("\t", " ");
            // Runs of spaces are collapsed to one.
            while (stl.Contains("  ")) stl = stl.Replace("  ", " ");
            // "e+00" is handled first. Otherwise the "e+0" rule would turn it into "e00".
            stl = stl.Replace("e+00", "e0");
            stl = stl.Replace("e+0", "e0");

            string[] str = stl.Split(' ');

            for (int i = 0; i < str.Count(); i++)
            {
                float[] fv = new float[12];

                if (str[i] == "facet")//座標データを切り出す
                {
                    int num = 0, count = 0;
                    // There is no bounds check, so a facet without a matching "endfacet" runs past
                    // the end and throws.
                    while (str[i + num] != "endfacet")
                    {
                        double result;
                        // Only tokens that parse as numbers fill fv, so keywords like "normal",
                        // "vertex" and "outer" are passed over. A thirteenth number would overflow
                        // fv and throw.
                        if (double.TryParse(str[i + num], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result)) { fv[count] = (float)result; count++; }
                        num++;
                    }
                    // i now points at "endfacet", and the for loop's increment moves past it to
                    // the next facet.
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
