/*
 * Builds a new mesh from an existing one in a Catmull-Clark style step, leaving the input
 * unchanged. Each vertex gets a moved point. Each edge around that vertex then yields two
 * triangles joining the moved point, the edge point and the two adjacent face points. The
 * triangles form a new PolygonModel with face parameters computed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace SurfaceAnalyzer
{
    public static class ShapeTransform
    {

        /// <summary>
        /// subdivision surface module. ***beta ver*** 
        /// </summary>
        /// <param name="surface"></param>
        /// <returns></returns>
        public static PolygonModel SubdivisionSurface(PolygonModel surface)
        {
            var newfaceslist = new List<Vector3[]>();
            foreach (var v in surface.Vertices)
            {
                var faceAroundv = v.Faces;
                Vector3 vp = new Vector3();

                Vector3 F = new Vector3();
                foreach (var item in faceAroundv)
                {
                    F += item.FacePoint();
                }
                F /= faceAroundv.Count();

                var R = v.AverageOfMiddlePoints();
                var P = v.P;
                var n = faceAroundv.Count();

                // Vertex rule (F + 2R + (n − 3)P) / n with n adjacent faces; for n = 4 it is (F +
                // 2R + P) / 4.
                vp = (F + 2 * R + P * (n - 3)) / n;

                foreach (var item in v.Vertices)
                {
                    var faceArray = surface.GetFaceIncludeVertices(v, item);
                    var f1 = faceArray[0];
                    var f2 = faceArray[1];

                    Vector3 E = new Vector3();

                    // Edge point: mean of the two adjacent face points and the edge's two ends.
                    E = (f1.FacePoint() + f2.FacePoint() + (v.P + item.P)) / 4;


                    var tri1 = new Vector3[] { vp, E, f1.FacePoint() };
                    var tri2 = new Vector3[] { vp, f2.FacePoint(), E };
                    newfaceslist.Add(tri1);
                    // Each neighbour adds two triangles, so a vertex with k neighbours contributes
                    // 2k.
                    newfaceslist.Add(tri2);

                }
            }
            return new PolygonModel(newfaceslist, true);
        }
    }

}
