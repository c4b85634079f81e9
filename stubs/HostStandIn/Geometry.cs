// Stand-in for the host application: its geometry (points, lines with arcs, polygons with holes),
// plane geometry, and the one text form in which the stand-in stores GEOM:
// vertices "X Y [Z [I]]" separated by commas, I the value of Interpretations; rings separated by ";".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.Map.IM.PlaneGeometry;
using Nts = NetTopologySuite.Geometries;

namespace Autodesk.Map.IM.Graphic
{
	/// <summary>How the line goes on from a point.</summary>
	public enum Interpretations
	{
		/// <summary>Straight to the next point.</summary>
		Continued,
		/// <summary>The next point is the middle of an arc, the one after ends it.</summary>
		ArcMiddle,
		/// <summary>This point is an arc's middle; the next ends the arc.</summary>
		ArcEnd,
		Polar
	}

	public abstract class Geometry
	{
	}

	public class Point : Geometry
	{
		public Point(double x, double y, double z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public double X { get; private set; }
		public double Y { get; private set; }
		public double Z { get; private set; }

		public Point2D ToPoint2D()
		{
			return new Point2D(X, Y);
		}
	}

	public class LinePoint : Point
	{
		public LinePoint(double x, double y, double z, Interpretations interpretation) : base(x, y, z)
		{
			Interpretation = interpretation;
		}

		public Interpretations Interpretation { get; internal set; }

		public double Distance2D(Point other)
		{
			return ToPoint2D().DistanceTo(other.ToPoint2D());
		}

		public double Distance3D(Point other)
		{
			double flat = Distance2D(other);
			return Math.Sqrt(flat * flat + (Z - other.Z) * (Z - other.Z));
		}
	}

	public class LineString : Geometry
	{
		internal readonly List<LinePoint> Points = new List<LinePoint>();

		public int Count { get { return Points.Count; } }

		public void CopyTo(LinePoint[] array, int index)
		{
			Points.CopyTo(array, index);
		}

		/// <summary>
		/// Turns the point order round in place and keeps arcs whole: the point that was at index j
		/// takes the interpretation of index j-1, with ArcMiddle and ArcEnd exchanged; the new last
		/// point goes on as Continued. A polygon turns its own ring only.
		/// </summary>
		public void Reverse()
		{
			var before = Points.Select(p => p.Interpretation).ToList();
			Points.Reverse();
			for (int k = 0; k < Points.Count; k++)
			{
				int j = Points.Count - 1 - k;
				Interpretations interpretation = j == 0 ? Interpretations.Continued : before[j - 1];
				Points[k].Interpretation = interpretation == Interpretations.ArcMiddle ? Interpretations.ArcEnd :
					interpretation == Interpretations.ArcEnd ? Interpretations.ArcMiddle : interpretation;
			}
		}
	}

	/// <summary>A polygon is its outer ring; each hole is a polygon of its own.</summary>
	public class Polygon : LineString
	{
		internal readonly List<Polygon> Holes = new List<Polygon>();

		public int HolesCount { get { return Holes.Count; } }

		public Polygon GetHoleAt(int index)
		{
			return Holes[index];
		}
	}

	internal static class GeometryText
	{
		private static readonly Nts.GeometryFactory Factory = new Nts.GeometryFactory();

		/// <summary>One vertex is a Point, a closed outer ring a Polygon (the other rings its holes), else a LineString.</summary>
		internal static Geometry Parse(string text)
		{
			if (string.IsNullOrWhiteSpace(text))
			{
				return null;
			}
			List<List<LinePoint>> rings = text.Split(';').Select(ParseRing).ToList();
			List<LinePoint> outer = rings[0];
			if (outer.Count == 1)
			{
				return new Point(outer[0].X, outer[0].Y, outer[0].Z);
			}
			if (!outer[0].ToPoint2D().Equals(outer[outer.Count - 1].ToPoint2D(), Tolerance.CreateFromSDOTolerance(0)))
			{
				var line = new LineString();
				line.Points.AddRange(outer);
				return line;
			}
			var polygons = rings.Select(ring => { var ringPolygon = new Polygon(); ringPolygon.Points.AddRange(ring); return ringPolygon; }).ToList();
			polygons[0].Holes.AddRange(polygons.Skip(1));
			return polygons[0];
		}

		private static List<LinePoint> ParseRing(string ring)
		{
			return ring.Split(',').Select(vertex =>
			{
				double[] v = vertex.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)
					.Select(n => double.Parse(n, CultureInfo.InvariantCulture)).ToArray();
				return new LinePoint(v[0], v[1], v.Length > 2 ? v[2] : 0, v.Length > 3 ? (Interpretations)(int)v[3] : Interpretations.Continued);
			}).ToList();
		}

		internal static string Format(Geometry geometry)
		{
			var point = geometry as Point;
			if (point != null)
			{
				return Format(point);
			}
			var rings = new List<LineString> { (LineString)geometry };
			var polygon = geometry as Polygon;
			if (polygon != null)
			{
				rings.AddRange(polygon.Holes);
			}
			return string.Join(";", rings.Select(ring => string.Join(",", ring.Points.Select(p => Format(p) + " " + (int)p.Interpretation))));
		}

		private static string Format(Point point)
		{
			return string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", point.X, point.Y, point.Z);
		}

		/// <summary>
		/// The NTS form of a stand-in geometry, of GEOM text, or of an NTS geometry. An arc becomes
		/// straight segments through its middle point.
		/// </summary>
		internal static Nts.Geometry ToNts(object value)
		{
			if (value is Nts.Geometry)
			{
				return (Nts.Geometry)value;
			}
			Geometry geometry = value as Geometry ?? Parse(value as string);
			if (geometry == null)
			{
				return null;
			}
			var point = geometry as Point;
			if (point != null)
			{
				return Factory.CreatePoint(new Nts.Coordinate(point.X, point.Y));
			}
			var polygon = geometry as Polygon;
			if (polygon != null)
			{
				return Factory.CreatePolygon(Ring(polygon), polygon.Holes.Select(Ring).ToArray());
			}
			return Factory.CreateLineString(Coordinates((LineString)geometry));
		}

		private static Nts.LinearRing Ring(LineString ring)
		{
			return Factory.CreateLinearRing(Coordinates(ring));
		}

		private static Nts.Coordinate[] Coordinates(LineString line)
		{
			return line.Points.Select(p => new Nts.Coordinate(p.X, p.Y)).ToArray();
		}
	}
}

namespace Autodesk.Map.IM.PlaneGeometry
{
	public class Point2D
	{
		public Point2D(double x, double y)
		{
			X = x;
			Y = y;
		}

		public double X { get; private set; }
		public double Y { get; private set; }

		public double DistanceTo(Point2D other)
		{
			return Math.Sqrt((X - other.X) * (X - other.X) + (Y - other.Y) * (Y - other.Y));
		}

		/// <summary>True when the other point lies within the tolerance.</summary>
		public bool Equals(Point2D other, Tolerance tolerance)
		{
			return DistanceTo(other) <= tolerance.Value;
		}
	}

	public class Tolerance
	{
		private Tolerance(double value)
		{
			Value = value;
		}

		internal double Value { get; private set; }

		public static Tolerance CreateFromSDOTolerance(double sdoTolerance)
		{
			return new Tolerance(sdoTolerance);
		}
	}

	public class Vector2D
	{
		private readonly double dx;
		private readonly double dy;

		public Vector2D(Point2D from, Point2D to)
		{
			dx = to.X - from.X;
			dy = to.Y - from.Y;
		}

		/// <summary>Radians, counter-clockwise from east.</summary>
		public double Direction { get { return Math.Atan2(dy, dx); } }
	}

	public class Circle
	{
		internal Circle(double radius)
		{
			Radius = radius;
		}

		public double Radius { get; private set; }
	}

	/// <summary>The arc from Start through a middle point to End.</summary>
	public class ArcSegment2D
	{
		private readonly Point2D middle;

		public ArcSegment2D(Point2D start, Point2D middle, Point2D end)
		{
			Start = start;
			this.middle = middle;
			End = end;
		}

		public Point2D Start { get; private set; }
		public Point2D End { get; private set; }

		/// <summary>Twice the signed area of start, middle, end; negative when they turn clockwise.</summary>
		private double Cross
		{
			get { return (middle.X - Start.X) * (End.Y - Start.Y) - (middle.Y - Start.Y) * (End.X - Start.X); }
		}

		public bool Clockwise { get { return Cross < 0; } }

		/// <summary>The circle through the three points: radius = abc / (4 * area).</summary>
		public Circle Circle
		{
			get { return new Circle(Start.DistanceTo(middle) * middle.DistanceTo(End) * Start.DistanceTo(End) / (2 * Math.Abs(Cross))); }
		}

		/// <summary>Tan of a quarter of the swept angle, which is twice (pi minus the angle at the middle point).</summary>
		public double CalculateBulge()
		{
			double ux = Start.X - middle.X, uy = Start.Y - middle.Y, vx = End.X - middle.X, vy = End.Y - middle.Y;
			double angleAtMiddle = Math.Abs(Math.Atan2(ux * vy - uy * vx, ux * vx + uy * vy));
			return Math.Tan((Math.PI - angleAtMiddle) / 2);
		}
	}
}
