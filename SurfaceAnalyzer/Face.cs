/*
 * Represents one triangle of a PolygonModel as three indices into the model's vertex list;
 * Vertices builds a fresh position array on each access. CalcParam must run before GetAngle,
 * GetVecAtVertex or Area, because it fills the edge vectors and corner angles those methods read.
 * Normal and FacePoint work straight from the vertex positions. Area and Normal are cached after
 * their first call.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Numerics;

namespace SurfaceAnalyzer
{
    public class Face
    {
        PolygonModel PolygonModel { get; set; }

        public Vertex[] Vertices => VerticesIndex.Select(i => PolygonModel.Vertices[i]).ToArray();
        public List<Face> Faces { get; private set; }
        internal int Index = -1;

        private Vector3 _Normal;
        private Vector3 _FacePoint;

        /// <summary>
        /// The order of A, B and C sets the direction of the normal and decides which corner each
        /// angle belongs to.
        /// </summary>
        internal int[] VerticesIndex = new int[3];

        private Vector3 VecAB { get; set; }//三角形の辺
        private Vector3 VecAC { get; set; }//三角形の辺

        private Vector3 VecBA { get; set; }//三角形の辺
        private Vector3 VecBC { get; set; }//三角形の辺

        private Vector3 VecCA { get; set; }//三角形の辺
        private Vector3 VecCB { get; set; }//三角形の辺


        private double[] Angle { get; set; }//辺と辺の角度

        private int Gon { get; set; } = 0;

        private double _Area = -1;

        internal Face(PolygonModel polygon, int index)
        {
            PolygonModel = polygon;
            Index = index;
        }

        internal void CalcParam()
        {
            SetGon();
            SetVec();
            SetAngle();
        }

        private void SetGon()
        {
            Gon = Vertices.Count();
        }

        private void SetVec()
        {
            // Each corner gets its two outgoing edges: A has AB and AC, B has BC and BA, and C has
            // CA and CB.
            VecAB = Vertices[1].P - Vertices[0].P;
            VecAC = Vertices[2].P - Vertices[0].P;

            VecBA = Vertices[0].P - Vertices[1].P;
            VecBC = Vertices[2].P - Vertices[1].P;

            VecCA = Vertices[0].P - Vertices[2].P;
            VecCB = Vertices[1].P - Vertices[2].P;
        
        }

        private void SetAngle()
        {
            Angle = new double[Gon];

            double angle(Vector3 vec1, Vector3 vec2)
            {
                double cosTheta = Vector3.Dot(vec1, vec2) / (vec1.Length() * vec2.Length());

                // Rounding can push the ratio just past ±1, where Math.Acos returns NaN, so it is
                // clamped first.
                if (cosTheta > 1) cosTheta = 1;
                if (cosTheta < -1) cosTheta = -1;

                return Math.Acos(cosTheta);
            };
            // Angle[k] is the interior angle at corner k, in radians; the three angles sum to π.
            Angle[0] = angle(VecAB, VecAC);
            Angle[1] = angle(VecBC, VecBA);
            Angle[2] = angle(VecCA, VecCB);
        }

        public bool Contains(Vector3 vec)
        {
            foreach (var v in Vertices)
            {
                if (v.P == vec) return true;
            }
            return false;
        }

        public double GetAngle(int vertexIndex)
        {
            // The vertex must belong to this face; otherwise IndexOf gives -1 and reading
            // Angle[-1] throws.
            var I = Array.IndexOf(VerticesIndex, vertexIndex);
            return Angle[I];
        }
        public (Vector3, Vector3) GetVecAtVertex(int vertexIndex)
        {
            var I = Array.IndexOf(VerticesIndex, vertexIndex);
            if (I < 0)
            {
                Console.WriteLine("頂点検索エラーvec");
                // An unknown vertex is reported on the console and answered with two zero vectors.
                return (default, default);
            }
            if (I == 0)
            {
                return (VecAB, VecAC);
            }
            else if (I == 1)
            {
                return (VecBC, VecBA);
            }
            else if (I == 2)
            {
                return (VecCA, VecCB);
            }
            Console.WriteLine("頂点エラー");
            return (default, default);
        }
        public double Area()//面積
        {
            // -1 marks an area not yet computed. Calling this before CalcParam caches 0, because
            // the edge vectors are still zero.
            if (_Area != -1) return _Area;

            // Half the cross-product length: edges (2,0,0) and (0,3,0) give |(0,0,6)|/2 = 3.
            return _Area = Vector3.Cross(VecAB, VecAC).Length()/2;
        }

        public Vector3 Normal()//法線の計算
        {
            if (_Normal != default) return _Normal;

            Vector3 v = Vertices[1].P - Vertices[0].P;
            Vector3 w = Vertices[2].P - Vertices[0].P;

            // Uses A→B × A→C, so the normal points to the side from which A, B, C run
            // counter-clockwise.
            _Normal = Vector3.Cross(v, w);
            
            _Normal = Vector3.Normalize(_Normal);
            return _Normal;
        }
        public Vector3 FacePoint()//中心
        {
            // Recomputed on every call as the mean of the three corner positions.
            _FacePoint = default;

            foreach (var vertex in Vertices)
            {
                _FacePoint += vertex.P;
            }
            _FacePoint /= 3;
            return _FacePoint;
        }
    }
}
