/*
 * Loads the STL mesh named by the first argument and prints its face and vertex counts, three
 * curvature integrals and the curvature entropy. It then writes a subdivided copy as STL into the
 * folder given by the second argument, or the current directory if there is none. Exit code 1
 * means the load returned null, and 0 means the copy was saved.
 */
using System;
using System.IO;

namespace SurfaceAnalyzer.Example
{
    class Program
    {
        static int Main(string[] args)
        {
            var outputFolder = args.Length > 1 ? args[1] : ".";
            var model = LoadData.LoadSTL(args[0]);
            if (model == null)
            {
                Console.WriteLine("could not load " + args[0]);
                return 1;
            }

            Console.WriteLine("faces: " + model.Faces.Count + ", vertices: " + model.Vertices.Count);
            Console.WriteLine("GaussCurvatureIntegration: " + model.GaussCurvatureIntegration());
            Console.WriteLine("GaussCurvatureIntegration_noABS: " + model.GaussCurvatureIntegration_noABS());
            Console.WriteLine("AverageCurvatureIntegration: " + model.AverageCurvatureIntegration());

            int V = 6;
            double E = 1.0;
            var entropy = model.CurvatureEntropy(V, E);
            Console.WriteLine("CurvatureEntropy(V = " + V + ", E = " + E + "): Markov " + entropy.Entropy_Markov + ", noMarkov " + entropy.Entropy_noMarkov);

            var name = Path.GetFileNameWithoutExtension(args[0]) + "_subdivided";
            SaveData.SaveSTL(ShapeTransform.SubdivisionSurface(model), outputFolder, name);
            Console.WriteLine("saved " + Path.Combine(outputFolder, name + ".stl"));
            return 0;
        }
    }
}
