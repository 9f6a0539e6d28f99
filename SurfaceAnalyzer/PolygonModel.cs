/*
 * Builds an indexed triangle mesh from a list of corner triples. Corners whose coordinates print
 * the same are merged, and each vertex records the faces around it and one neighbour per face.
 * Curvature integrals, curvature entropy, the area-weighted centroid and the farthest-vertex
 * distance are read from Faces and Vertices. Vertex objects resolve their indices through this
 * model. Rotations and moves change vertex positions and Origin in place, then return the same
 * model so calls can be chained.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Numerics;

namespace SurfaceAnalyzer
{
    public class PolygonModel
    {
        /// <summary>
        /// Maps the invariant-culture text "X,Y,Z" of a position to its index in Vertices. Corners
        /// repeated across faces become one vertex only when their coordinates print identically.
        /// </summary>
        private Dictionary<string, int> _vertices;
        /// <summary>
        /// Reference point carried along by every rotation and move; the constructor leaves it at
        /// zero.
        /// </summary>
        public Vector3 Origin = Vector3.Zero;
        /// <summary>
        /// Every face is a triangle, and the wrap-arounds below use it as the modulus.
        /// </summary>
        private const int GON = 3;
        /// <summary>
        /// These three hold cached integral sums; a value of zero makes the matching method sum
        /// again.
        /// </summary>
        private double _GCI;
        private double _GCI_noAbs;
        private double _ACI;
        
        public List<Face> Faces { get; private set; }
        public List<Vertex> Vertices { get; private set; }

        /// <summary>
        /// Only the first three points of each array are read, and a face's index is its position
        /// in faces. With calcFlag set, CalcParam runs on every face only after all vertices and
        /// links exist.
        /// </summary>
        public PolygonModel(List<Vector3[]> faces, bool calcFlag = true)
        {
            Faces = new List<Face>();
            Vertices = new List<Vertex>();
            _vertices = new Dictionary<string, int>();

            for (var f = 0; f < faces.Count; f++)
            {
                var face = new Face(this, f);

                var v = new int[GON];
                for (var i = 0; i < GON; i++)
                {
                    // -1 means this position has not appeared in an earlier face or an earlier
                    // corner of this one.
                    v[i] = ContainVertex2(faces[f][i]);
                    if (v[i] >= 0)
                    {
                        Vertices[v[i]].FacesIndex.Add(f);
                    }
                    else
                    {
                        // The new vertex takes the next list position, so Vertices[k].Index is k.
                        v[i] = Vertices.Count;
                        var vertex = new Vertex(faces[f][i], v[i], this);
                        vertex.FacesIndex.Add(f);
                        Vertices.Add(vertex);

                        string key = faces[f][i].X.ToString(CultureInfo.InvariantCulture) + ","
                                    + faces[f][i].Y.ToString(CultureInfo.InvariantCulture) + ","
                                    + faces[f][i].Z.ToString(CultureInfo.InvariantCulture);

                        // The key is built exactly as in ContainVertex2. Add meets no duplicate
                        // here, because this branch runs only after that lookup failed.
                        _vertices.Add(key, v[i]);
                    }
                    face.VerticesIndex[i] = v[i];
                }

                //make vertex to vertex connection. and order vertexies counter-clockwise.    
                for (var i = 0; i < GON; i++)
                {
                    // Each corner records the corner before it: for face (a, b, c), b gets a, c
                    // gets b and a gets c. A vertex thus gains one neighbour per adjacent face.
                    Vertices[v[(i + 1) % GON]].VertexIndex.Add(v[i]);
                }
                Faces.Add(face);
            }
            if (calcFlag)
            {
                foreach (var face in Faces)
                {
                    face.CalcParam();
                }
            }
        }
        
        /// <summary>
        /// Returns the index for an exact textual match of the coordinates, or -1; positions
        /// differing in any printed digit stay separate.
        /// </summary>
        private int ContainVertex2(Vector3 vec)
        {
            string key = vec.X.ToString(CultureInfo.InvariantCulture) + ","
                        + vec.Y.ToString(CultureInfo.InvariantCulture) + ","
                        + vec.Z.ToString(CultureInfo.InvariantCulture);
            if (_vertices.ContainsKey(key))
                return _vertices[key];

            return -1;
        }
        //return index
        private int ContainVertex(Vector3 vec)
        {
            for (int i = 0; i < Vertices.Count; i++)
            {
                if (Vertices[i].P == vec)
                {
                    return i;
                }
            }
            return -1;
        }
        

        public double GaussCurvatureIntegration()
        {
            if (_GCI != 0)
                return _GCI;
            foreach (Vertex item in Vertices)
            {
                // A is a third of the surrounding face area, splitting each triangle among its
                // three corners. It equals a third of the S used by Vertex.GaussCurvature, so A·K
                // reduces to 2π minus the angle sum from GetAngle.
                double A = item.FacesIndex.Sum(x => Faces[x].Area()) / 3;
                double K = item.GaussCurvature();

                _GCI += A * Math.Abs(K);
            }
            // The sum is divided by 4π and stored, so a later call returns it directly.
            return _GCI /= (4 * Math.PI);
        }

        public double GaussCurvatureIntegration_noABS()
        {
            if (_GCI_noAbs != 0)
                return _GCI_noAbs;
            foreach (Vertex item in Vertices)
            {
                double A = item.FacesIndex.Sum(x => Faces[x].Area()) / 3;
                double K = item.GaussCurvature();

                // Without the absolute value, positive and negative terms cancel; a vertex whose
                // angles sum to exactly 2π adds nothing.
                _GCI_noAbs += A * K;
            }
            return _GCI_noAbs /= (4 * Math.PI);
        }

        public double AverageCurvatureIntegration()
        {
            if (_ACI != 0)
                return _ACI;
            foreach (Vertex item in Vertices)
            {
                double A = item.FacesIndex.Sum(x => Faces[x].Area()) / 3;
                double H = item.AverageCurvature();

                _ACI += A * Math.Abs(H);
            }
            // Unlike the Gauss integrals, this sum is not divided by 4π.
            return _ACI;
        }


        /// <summary>
        /// carcurate curvature entropy
        /// </summary>
        /// <param name="V"></param>
        /// <param name="E"></param>
        public Entropy CurvatureEntropy(int V, double E)
        {
            // Gauss curvature scales with the inverse square of size, so multiplying by the
            // squared farthest-vertex distance gives a scaled copy of the model the same states.
            double scale = MaxDiameter();
            double[] state = Vertices.Select(x => x.GaussCurvature()* scale * scale).ToArray();

            var neighbor = new List<double>[Vertices.Count];
            for (var i = 0; i < neighbor.Length; i++)
            {
                // neighbor[i] holds the scaled curvatures of vertex i's neighbours, in VertexIndex
                // order.
                neighbor[i] = Vertices[i].Vertices.Select(x => x.GaussCurvature() * scale * scale).ToList();
            }

            // The result is cast to a tuple of per-vertex current states and lists of next states.
            // V and E are passed to both the state builder and the Entropy constructor.
            var stateSet = ((int[] stateNow, List<int>[] stateNext))Entropy.GetState_Dorlevio(state, neighbor, V, E);
            return new Entropy(V, E, stateSet.stateNow, stateSet.stateNext);
        }

        /// <summary>
        /// 形状の重心を取得
        /// </summary>
        /// <returns></returns>
        public Vector3 GravityPoint()
        {
            float allarea = 0;
            Vector3 sum = new Vector3();
            foreach (Face item in Faces)
            {
                float area = (float)item.Area();
                allarea += area;
                // Each face point is weighted by its area; if all areas are zero, the division
                // below gives NaN components.
                sum += area * item.FacePoint();
            }
            sum /= allarea;
            return sum;
        }

        public double MaxDiameter()
        {
            Vector3 point = GravityPoint();
            // Largest distance from the centroid to any vertex; Max throws when there are no
            // vertices.
            return Vertices.Select(x => x.P - point).Select(x => x.Length()).Max();
        }

        /// <summary>
        /// faces[0] is the face where v2 follows v1 in corner order, and faces[1] is the face where
        /// v2 precedes it. For face (1, 2, 3) with v1 = 2 and v2 = 3, v2 is next, so that face
        /// fills faces[0].
        /// </summary>
        public Face[] GetFaceIncludeVertices(Vertex v1, Vertex v2)
        {
            var faces = new Face[2];
            foreach (var f in v1.FacesIndex)
            {
                var position = Array.IndexOf(Faces[f].VerticesIndex, v1.Index);
                var next = (position + 1) % GON;
                // Adding 2 steps back one corner without a negative remainder.
                var previous = (position + 2) % GON;
                if (Faces[f].VerticesIndex[next] == v2.Index)
                {
                    faces[0] = Faces[f];
                }
                else if (Faces[f].VerticesIndex[previous] == v2.Index)
                {
                    faces[1] = Faces[f];
                }
            }
            // A slot with no matching face stays null, and only a console message reports it.
            if (faces.Count(x => x != null) != 2)
            {
                Console.WriteLine("error:GetFaceIncludeVertices");
            }
            return faces;
        }
        /// <summary>
        /// rotate around x-axis
        /// </summary>
        /// <param name="theta"></param>
        /// <returns></returns>
        public PolygonModel RotateX(float theta)
        {
            return RotateX(theta, Vector3.Zero);
        }
        public PolygonModel RotateX(float theta, Vector3 center)
        {
            // Rotation about X by theta radians; Y and Z mix while X stays unchanged.
            var rotateMtx = new float[,]
            {
                    {1, 0, 0},
                    {0, (float)Math.Cos(theta), -(float)Math.Sin(theta)},
                    {0, (float)Math.Sin(theta), (float)Math.Cos(theta)},
            };
            for (int i = 0; i < Vertices.Count; i++)
            {
                // Subtracting center before rotating and adding it back keeps center fixed. Origin
                // gets the same treatment so it stays attached to the shape.
                Vertices[i].P = Calc.Rotate(rotateMtx, Vertices[i].P - center) + center;
            }
            Origin = Calc.Rotate(rotateMtx, Origin - center) + center;
            return this;
        }

        /// <summary>
        /// rotate around Y-axis
        /// </summary>
        /// <param name="theta"></param>
        /// <returns></returns>
        public PolygonModel RotateY(float theta)
        {
            return RotateY(theta, Vector3.Zero);
        }
        public PolygonModel RotateY(float theta, Vector3 center)
        {
            // Rotation about Y by theta radians; X and Z mix while Y stays unchanged.
            var rotateMtx = new float[,]
            {
                    {(float)Math.Cos(theta), 0, (float)Math.Sin(theta)},
                    {0, 1, 0},
                    {-(float)Math.Sin(theta),0 ,(float)Math.Cos(theta)},
            };
            for (int i = 0; i < Vertices.Count; i++)
            {
                Vertices[i].P = Calc.Rotate(rotateMtx, Vertices[i].P - center) + center;
            }
            Origin = Calc.Rotate(rotateMtx, Origin - center) + center;
            return this;
        }

        /// <summary>
        /// rotate around Z-axis
        /// </summary>
        /// <param name="theta"></param>
        /// <returns></returns>
        public PolygonModel RotateZ(float theta)
        {
            return RotateZ(theta, Vector3.Zero);
        }
        public PolygonModel RotateZ(float theta, Vector3 center)
        {
            // Rotation about Z by theta radians; X and Y mix while Z stays unchanged.
            var rotateMtx = new float[,]
            {
                    {(float)Math.Cos(theta), -(float)Math.Sin(theta), 0},
                    {(float)Math.Sin(theta), (float)Math.Cos(theta), 0},
                    {0, 0 ,1},
            };
            for (int i = 0; i < Vertices.Count; i++)
            {
                Vertices[i].P = Calc.Rotate(rotateMtx, Vertices[i].P - center) + center;
            }
            Origin = Calc.Rotate(rotateMtx, Origin - center) + center;
            return this;
        }

        /// <summary>
        /// 形状を指定の量動かす
        /// </summary>
        /// <param name="vector">動かす量</param>
        /// <returns></returns>
        public PolygonModel Move(Vector3 vector)
        {
            for (int i = 0; i < Vertices.Count; i++)
            {
                Vertices[i].P += vector;
            }
            Origin += vector;
            return this;
        }

        /// <summary>
        /// 指定の場所に点を合せて移動する
        /// </summary>
        /// <param name="position">移動させたい地点</param>
        /// <param name="point">現在合せたい場所</param>
        /// <returns></returns>
        public PolygonModel MoveTo(Vector3 position, Vector3 point)
        {
            // Shifts by position − point: moving point (1, 0, 0) to position (0, 2, 0) moves every
            // vertex by (−1, 2, 0).
            return Move(position - point);
        }
    }
}
