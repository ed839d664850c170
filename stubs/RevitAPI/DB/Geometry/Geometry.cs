// Stand-in for Autodesk Revit's API: geometry (UV, Outline, Options, GeometryElement, Solid, Face, PlanarFace,
// Edge, Curve/Line, CurveLoop, IntersectionResult, Reference, HostObjectUtils, Transform). Rooms and floors are
// axis-aligned boxes (Element.BoxMin/BoxMax); their geometry is one box Solid of six rectangular PlanarFaces.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Models each element that has a box as one solid of six rectangular faces that can be
    /// projected onto, walked as edge loops, and reached again from a reference holding the element
    /// id and face index.
    /// </summary>
    public class UV
    {
        public UV(double u, double v) { U = u; V = v; }
        public double U { get; }
        public double V { get; }
        public override string ToString() => $"({U}, {V})";
    }

    /// <summary>An axis-aligned box given by two corners.</summary>
    public class Outline
    {
        public Outline(XYZ minimumPoint, XYZ maximumPoint) { MinimumPoint = minimumPoint; MaximumPoint = maximumPoint; }

        public XYZ MinimumPoint { get; set; }
        public XYZ MaximumPoint { get; set; }

        /// <summary>Grows the outline so that it holds the point.</summary>
        public void AddPoint(XYZ point)
        {
            MinimumPoint = new XYZ(Math.Min(MinimumPoint.X, point.X), Math.Min(MinimumPoint.Y, point.Y), Math.Min(MinimumPoint.Z, point.Z));
            MaximumPoint = new XYZ(Math.Max(MaximumPoint.X, point.X), Math.Max(MaximumPoint.Y, point.Y), Math.Max(MaximumPoint.Z, point.Z));
        }

        public bool Contains(XYZ point, double tolerance) =>
            point.X >= MinimumPoint.X - tolerance && point.X <= MaximumPoint.X + tolerance &&
            point.Y >= MinimumPoint.Y - tolerance && point.Y <= MaximumPoint.Y + tolerance &&
            point.Z >= MinimumPoint.Z - tolerance && point.Z <= MaximumPoint.Z + tolerance;
    }

    public enum ViewDetailLevel { Undefined, Coarse, Medium, Fine }

    public class Options
    {
        public bool ComputeReferences { get; set; }
        public ViewDetailLevel DetailLevel { get; set; } = ViewDetailLevel.Medium;
        public bool IncludeNonVisibleObjects { get; set; }
        public View View { get; set; }
    }

    /// <summary>Only the identity transform is used.</summary>
    public class Transform
    {
        public static Transform Identity => new Transform();
        public XYZ OfPoint(XYZ point) => point;
    }

    public abstract class GeometryObject { }

    public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        private readonly List<GeometryObject> objects;

        internal GeometryElement(IEnumerable<GeometryObject> objects) { this.objects = objects.ToList(); }

        public BoundingBoxXYZ GetBoundingBox()
        {
            List<Solid> solids = objects.OfType<Solid>().ToList();
            if (solids.Count == 0) return null;
            return new BoundingBoxXYZ
            {
                Min = new XYZ(solids.Min(s => s.BoxMin.X), solids.Min(s => s.BoxMin.Y), solids.Min(s => s.BoxMin.Z)),
                Max = new XYZ(solids.Max(s => s.BoxMax.X), solids.Max(s => s.BoxMax.Y), solids.Max(s => s.BoxMax.Z)),
            };
        }

        public IEnumerator<GeometryObject> GetEnumerator() => objects.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A box solid. Face 0 is the bottom (normal -Z), face 1 the top (normal +Z), 2..5 the sides.</summary>
    public class Solid : GeometryObject
    {
        internal const int BottomFaceIndex = 0;
        internal const int TopFaceIndex = 1;

        internal readonly XYZ BoxMin;
        internal readonly XYZ BoxMax;

        internal Solid(XYZ min, XYZ max, ElementId elementId)
        {
            BoxMin = min;
            BoxMax = max;
            double dx = max.X - min.X, dy = max.Y - min.Y, dz = max.Z - min.Z;
            XYZ ex = new XYZ(1, 0, 0), ey = new XYZ(0, 1, 0), ez = new XYZ(0, 0, 1);
            XYZ nx = new XYZ(-1, 0, 0), ny = new XYZ(0, -1, 0), nz = new XYZ(0, 0, -1);
            // Each face: corner, in-face axes (x, y) of the given lengths; its normal is x cross y (pointing out).
            var faces = new List<Face>
            {
                new PlanarFace(new XYZ(min.X, max.Y, min.Z), ex, ny, dx, dy),   // bottom, normal -Z
                new PlanarFace(new XYZ(min.X, min.Y, max.Z), ex, ey, dx, dy),   // top, normal +Z
                new PlanarFace(new XYZ(min.X, min.Y, min.Z), ex, ez, dx, dz),   // front, normal -Y
                new PlanarFace(new XYZ(max.X, max.Y, min.Z), nx, ez, dx, dz),   // back, normal +Y
                new PlanarFace(new XYZ(min.X, max.Y, min.Z), ny, ez, dy, dz),   // left, normal -X
                new PlanarFace(new XYZ(max.X, min.Y, min.Z), ey, ez, dy, dz),   // right, normal +X
            };
            for (int i = 0; i < faces.Count; i++) faces[i].Reference = new Reference(elementId, i);
            Faces = new FaceArray(faces);
        }

        public FaceArray Faces { get; }
    }

    public abstract class Face : GeometryObject
    {
        public Reference Reference { get; internal set; }
        public abstract IntersectionResult Project(XYZ point);
        public abstract IList<CurveLoop> GetEdgesAsCurveLoops();
        public abstract EdgeArrayArray EdgeLoops { get; }
    }

    /// <summary>A rectangle: Origin is a corner; the face spans XVector*width and YVector*height from it.</summary>
    public class PlanarFace : Face
    {
        private readonly double width, height;

        internal PlanarFace(XYZ origin, XYZ xVector, XYZ yVector, double width, double height)
        {
            Origin = origin;
            XVector = xVector;
            YVector = yVector;
            this.width = width;
            this.height = height;
            FaceNormal = Cross(xVector, yVector);
        }

        public XYZ Origin { get; }
        public XYZ XVector { get; }
        public XYZ YVector { get; }
        public XYZ FaceNormal { get; }

        internal XYZ Evaluate(UV uv) => Origin + Scale(XVector, uv.U) + Scale(YVector, uv.V);

        /// <summary>The point's projection onto the face, or null when it falls outside the rectangle.</summary>
        public override IntersectionResult Project(XYZ point)
        {
            const double tol = 1e-9;
            XYZ d = point - Origin;
            double u = Dot(d, XVector), v = Dot(d, YVector);
            if (u < -tol || u > width + tol || v < -tol || v > height + tol) return null;
            UV uv = new UV(u, v);
            return new IntersectionResult(Evaluate(uv), uv, Math.Abs(Dot(d, FaceNormal)));
        }

        private IList<Curve> Boundary()
        {
            XYZ p0 = Origin, p1 = Evaluate(new UV(width, 0)), p2 = Evaluate(new UV(width, height)), p3 = Evaluate(new UV(0, height));
            return new List<Curve> { Line.CreateBound(p0, p1), Line.CreateBound(p1, p2), Line.CreateBound(p2, p3), Line.CreateBound(p3, p0) };
        }

        public override IList<CurveLoop> GetEdgesAsCurveLoops() => new List<CurveLoop> { new CurveLoop(Boundary()) };

        public override EdgeArrayArray EdgeLoops => new EdgeArrayArray(new[] { new EdgeArray(Boundary().Select(c => new Edge(c))) });

        internal static double Dot(XYZ a, XYZ b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        internal static XYZ Scale(XYZ a, double s) => new XYZ(a.X * s, a.Y * s, a.Z * s);
        internal static XYZ Cross(XYZ a, XYZ b) => new XYZ(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
    }

    public class FaceArray : IEnumerable<Face>
    {
        private readonly List<Face> faces;
        internal FaceArray(IEnumerable<Face> faces) { this.faces = faces.ToList(); }
        internal Face this[int index] => faces[index];
        public IEnumerator<Face> GetEnumerator() => faces.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>An edge of one face; its curve runs in the face's loop direction.</summary>
    public class Edge : GeometryObject
    {
        private readonly Curve curve;
        internal Edge(Curve curve) { this.curve = curve; }
        /// <summary>
        /// The face argument is ignored because each edge here belongs to one face only; in Revit
        /// an edge is shared by two faces and its curve is oriented to follow the given one.
        /// </summary>
        public Curve AsCurveFollowingFace(Face face) => curve;
    }

    public class EdgeArray : IEnumerable<Edge>
    {
        private readonly List<Edge> edges;
        internal EdgeArray(IEnumerable<Edge> edges) { this.edges = edges.ToList(); }
        public int Size => edges.Count;
        public Edge this[int index] => edges[index];
        public IEnumerator<Edge> GetEnumerator() => edges.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class EdgeArrayArray : IEnumerable<EdgeArray>
    {
        private readonly List<EdgeArray> loops;
        internal EdgeArrayArray(IEnumerable<EdgeArray> loops) { this.loops = loops.ToList(); }
        public IEnumerator<EdgeArray> GetEnumerator() => loops.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class Curve : GeometryObject
    {
        public abstract XYZ GetEndPoint(int index);
        /// <summary>Distance from the point to the nearest point of the curve.</summary>
        public abstract double Distance(XYZ point);
    }

    /// <summary>A bounded straight segment.</summary>
    public class Line : Curve
    {
        private readonly XYZ start, end;
        private Line(XYZ start, XYZ end) { this.start = start; this.end = end; }

        /// <summary>
        /// Any two points make a line here, even equal ones; Revit throws when the points are
        /// closer than its short-curve tolerance.
        /// </summary>
        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2) => new Line(endpoint1, endpoint2);

        public override XYZ GetEndPoint(int index)
        {
            if (index == 0) return start;
            if (index == 1) return end;
            throw new ArgumentOutOfRangeException(nameof(index));
        }

        public override double Distance(XYZ point)
        {
            XYZ d = end - start;
            double len2 = PlanarFace.Dot(d, d);
            double t = len2 == 0 ? 0 : Math.Max(0, Math.Min(1, PlanarFace.Dot(point - start, d) / len2));
            return (start + PlanarFace.Scale(d, t)).DistanceTo(point);
        }
    }

    public class CurveLoop : IEnumerable<Curve>
    {
        private readonly List<Curve> curves;
        internal CurveLoop(IEnumerable<Curve> curves) { this.curves = curves.ToList(); }
        public IEnumerator<Curve> GetEnumerator() => curves.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class IntersectionResult
    {
        internal IntersectionResult(XYZ xyzPoint, UV uvPoint, double distance) { XYZPoint = xyzPoint; UVPoint = uvPoint; Distance = distance; }
        public XYZ XYZPoint { get; }
        public UV UVPoint { get; }
        public double Distance { get; }
    }

    /// <summary>A reference to one face of an element's box geometry.</summary>
    public class Reference
    {
        internal readonly int FaceIndex;
        internal Reference(ElementId elementId, int faceIndex) { ElementId = elementId; FaceIndex = faceIndex; }
        public ElementId ElementId { get; }
    }

    public static class HostObjectUtils
    {
        /// <summary>The top face of a floor's box.</summary>
        public static IList<Reference> GetTopFaces(HostObject hostObject)
        {
            var refs = new List<Reference>();
            if (hostObject.BoxMin != null && hostObject.BoxMax != null) refs.Add(new Reference(hostObject.Id, Solid.TopFaceIndex));
            return refs;
        }
    }

    public partial class Element
    {
        /// <summary>The element's box as one Solid, or null for elements without geometry.</summary>
        public GeometryElement get_Geometry(Options options)
        {
            // The options are ignored, and the faces always carry references; Revit leaves face
            // references null unless ComputeReferences is set.
            Solid solid = BoxSolid();
            return solid == null ? null : new GeometryElement(new GeometryObject[] { solid });
        }

        public GeometryObject GetGeometryObjectFromReference(Reference reference)
        {
            Solid solid = BoxSolid();
            if (solid == null || reference == null || reference.ElementId != Id) return null;
            return solid.Faces[reference.FaceIndex];
        }

        internal Solid BoxSolid() => BoxMin == null || BoxMax == null ? null : new Solid(BoxMin, BoxMax, Id);
    }

    public partial class Document
    {
        public Element GetElement(Reference reference) => reference == null ? null : GetElement(reference.ElementId);
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    public partial class Room
    {
        /// <summary>The room's box as one Solid (no objects when the room is not placed).</summary>
        public GeometryElement ClosedShell
        {
            get
            {
                Solid solid = BoxSolid();
                return new GeometryElement(solid == null ? new GeometryObject[0] : new GeometryObject[] { solid });
            }
        }

        /// <summary>Whether the point lies in the room's box (faces included).</summary>
        public bool IsPointInRoom(XYZ point) =>
            BoxMin != null && BoxMax != null &&
            point.X >= BoxMin.X && point.X <= BoxMax.X &&
            point.Y >= BoxMin.Y && point.Y <= BoxMax.Y &&
            point.Z >= BoxMin.Z && point.Z <= BoxMax.Z;
    }
}
