using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace SurfaceAnalyzer
{
    /// <summary>
    /// Vertex class
    /// </summary>
    public class Vertex
    {
        private PolygonModel _polygon;

        public List<Face> Faces
        {
            get { return FacesIndex.Select(f => _polygon.Faces[f]).ToList(); }
        }
        public List<Vertex> Vertices
        {
            get { return VertexIndex.Select(v => _polygon.Vertices[v]).ToList(); }
        }
        public Vector3 P { get; internal set; }
        internal int Index = -1;
        internal List<int> FacesIndex = new List<int>();
        internal List<int> VertexIndex = new List<int>();

        /// <summary>
        /// double.MaxValue marks a value that has not been computed yet. The caches are never
        /// reset, so moving P afterwards leaves them stale.
        /// </summary>
        private double _GaussCurvature = double.MaxValue;
        private double _AverageCurvature = double.MaxValue;
        private Vector3 _AverageOfMiddlePoints;


        //constructor
        internal Vertex(Vector3 p, int index, PolygonModel polygonModel)
        {
            P = p;
            Index = index;
            _polygon = polygonModel;
        }

        //carcurate and return gause curvature.
        //Attention! : square of scale ratio will be the cutvature value of scaled shape.
        //e.g. scaled 1.51 times -> vertex of it will have cutvature 2.28 times bigger.
        //So this sample code mltiple the some value. It changes the curvature statistically.
        public double GaussCurvature()
        {
            if (_GaussCurvature != double.MaxValue)
                return _GaussCurvature;

            double S = 0;
            double teta = 0;

            foreach (int f in FacesIndex)
            {
                S += _polygon.Faces[f].Area();
                teta += _polygon.Faces[f].GetAngle(Index);
            }
            // Angle deficit divided by one third of the adjacent area, which is (2π - Σθ) / (S /
            // 3).
            _GaussCurvature = 3 * ((2 * Math.PI) - teta) / S;
            return _GaussCurvature;
        }
        public double AverageCurvature()
        {
            if (_AverageCurvature != double.MaxValue)
                return _AverageCurvature;

            double[] theta = new double[FacesIndex.Count];
            double[] ShapeVec = new double[FacesIndex.Count];

            //Update
            for (int i = 0; i < FacesIndex.Count; i++)
            {
                //Area Vec
                var ver = Faces[i].GetVecAtVertex(Index).Item1;
                ShapeVec[i] = ver.Length();

                //Normal Angle
                // Each face is paired with the face across its Item1 edge, the edge from this
                // vertex to the corner that follows it in the face.
                var next = _polygon.Vertices[Faces[i].VerticesIndex[(Array.IndexOf(Faces[i].VerticesIndex, Index) + 1) % 3]];
                var vcs1 = Faces[i].GetVecAtVertex(Index);
                var vcs2 = _polygon.GetFaceIncludeVertices(this, next)[1].GetVecAtVertex(Index);
                Vector3 vnorm1 = Vector3.Cross(vcs1.Item1, vcs1.Item2);
                Vector3 vnorm2 = Vector3.Cross(vcs2.Item1, vcs2.Item2);

                double cosTheta = ((vnorm1.X * vnorm2.X) + (vnorm1.Y * vnorm2.Y) + (vnorm1.Z * vnorm2.Z)) /
                            Math.Sqrt((vnorm1.X * vnorm1.X + vnorm1.Y * vnorm1.Y + vnorm1.Z * vnorm1.Z) *
                                    (vnorm2.X * vnorm2.X + vnorm2.Y * vnorm2.Y + vnorm2.Z * vnorm2.Z));
                // Rounding can push the cosine just outside [-1, 1], which would make Acos return
                // NaN.
                if (cosTheta > 1)
                    cosTheta = 1;
                if (cosTheta < -1)
                    cosTheta = -1;

                theta[i] = Math.Acos(cosTheta);


            }

            //H Calc
            double sumTheta = 0;
            double sumArea = Faces.Sum(x => x.Area());
            for (int i = 0; i < Faces.Count; i++)
            {
                sumTheta += ShapeVec[i] * theta[i];
            }
            // The result is Σ(|edge| · dihedral) / 4 divided by one third of the area.
            _AverageCurvature = 3 * sumTheta / 4 / sumArea;
            return _AverageCurvature;
        }

        internal Vector3 AverageOfMiddlePoints()
        {
            // A zero vector counts as not cached, so a true average of zero is computed again.
            if (_AverageOfMiddlePoints != new Vector3())
                return _AverageOfMiddlePoints;
            Vector3 sum = new Vector3();
            foreach (var f in Faces)
            {
                foreach (var v in f.Vertices)
                {
                    sum += v.P;
                }
            }
            // Each face holds this vertex once, so adding Faces.Count · P gives 2P plus the two
            // other corners per face. Dividing by 4 per face then averages the midpoints of the
            // two edges that meet here.
            _AverageOfMiddlePoints = (sum + Faces.Count * P) / Faces.Count / 4;
            return _AverageOfMiddlePoints;
        }

    }
}
