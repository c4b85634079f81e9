/*
 * Checks the plug-in's surface calculations on small hand-built databases: a polygon with a hole,
 * a line calculated in reverse, and the lookup of a configuration's point classes. Each test
 * builds a fresh connection from the schemas plus Data, runs one calculation or lookup, and reads
 * back the TB_SURFACE_DEF rows or the captured console output. The expected rows show a pattern:
 * each row holds a vertex, with the azimuth and distance to the next vertex. Azimuth is 0 towards
 * +Y and 90 towards +X, and a ring's closing row has 0 for both.
 */
using System;
using System.Collections;
using System.Linq;
using Autodesk.Map.IM.Data;
using Autodesk.Map.IM.Data.DAL.Queries;
using Autodesk.Map.IM.Forms;
using Autodesk.Map.IM.Graphic;
using Autodesk.Map.IM.Reports.SurfaceDefinition;
using Autodesk.Map.IM.Reports.SurfaceDefinition.Properties;
using Xunit;

public class CalculationTests : PlugInTest
{
	// A polygon with a straight edge, a clockwise arc (10 10)-(15 5)-(10 0) and a hole with an arc;
	// a line with an arc; a point class of 2 dimensions (priority 1) and one of 3 (priority 2).
	private const string Data = @"
INSERT INTO TB_FEATURE_CLASS (ID, NAME, TYPE, DIMENSIONS, SDO_TOLERANCE) VALUES
  (1, 'AREA', 'Polygon', 2, 0.01), (2, 'AXIS', 'Line', 2, 0.01), (3, 'P2D', 'Node', 2, 0.01), (4, 'P3D', 'Node', 3, 0.01);
CREATE TABLE AREA (FID INTEGER PRIMARY KEY, GEOM TEXT);
CREATE TABLE AXIS (FID INTEGER PRIMARY KEY, GEOM TEXT);
CREATE TABLE P2D (FID INTEGER PRIMARY KEY, GEOM TEXT);
CREATE TABLE P3D (FID INTEGER PRIMARY KEY, GEOM TEXT);
INSERT INTO AREA VALUES (7, '0 0 1,0 10 2,10 10 2 1,15 5 2 2,10 0 3,0 0 1;4 4 0 1,5 5 0 2,6 4,4 4');
INSERT INTO AXIS VALUES (8, '0 20,10 20 0 1,15 25 0 2,20 20');
INSERT INTO P2D VALUES (101, '0 0'), (102, '10 10');
INSERT INTO P3D VALUES (201, '0 0'), (202, '0 10'), (203, '4 4'), (204, '20 20');
INSERT INTO TB_SURFACE_CONFIG VALUES (1, 'Mixed Case', 1), (2, 'Wrong', 1), (3, 'Empty', 1), (4, 'Missing', 1);
INSERT INTO TB_SURFACE_POINT VALUES (1, 4, 2), (1, 3, 1), (2, 3, 1), (2, 1, 2), (4, 99, 1);";

	/// <summary>
	/// These are the TB_SURFACE_DEF columns that SurfaceRows compares, in the same order as each
	/// expected double array.
	/// </summary>
	private static readonly string[] Columns = { "X", "Y", "AZIMUTH", "DISTANCE", "RADIUS", "CAMBER", "ISLAND_NR", "FID_POINT" };

	/// <summary>
	/// The FID condition has to match exactly one feature, because Single throws on none or on
	/// several.
	/// </summary>
	private static Feature FeatureOf(TBConnection connection, long classId, long fid)
	{
		return connection.FeatureClasses[classId].GetFeatures(new QField("FID") == fid, new OrderByExpression[0]).Single();
	}

	/// <summary>
	/// Rows are ordered by ID so that they come back in vertex order, and each value is rounded to
	/// 4 places so that square roots compare exactly.
	/// </summary>
	private static double[][] SurfaceRows(TBConnection connection, long fid)
	{
		return Rows(connection, "select * from TB_SURFACE_DEF where FID_SURFACE = " + fid + " order by ID", Columns)
			.Select(row => row.Select(v => Math.Round(Convert.ToDouble(v), 4)).ToArray()).ToArray();
	}

	[Fact]
	public void CalculateSurface_WritesARowPerVertexOfTheRingAndItsHole()
	{
		TBConnection connection = NewConnection(Data);
		Feature area = FeatureOf(connection, 1, 7);
		var pointClasses = new ArrayList { connection.FeatureClasses[3], connection.FeatureClasses[4] };

		// The false argument is passed unchanged and sets the same flag that the line test passes
		// as true for reversed points.
		new SurfaceDef(connection, area, pointClasses, (Polygon)area.Geometry, false).CalculateSurface();

		// These are rounded the same way as SurfaceRows. 101 = 10² + 1² fits the first edge: 10 in
		// plan and a difference of 1 between its vertices' third values (1 and 2). 104 = 10² + 2²
		// fits the closing edge from 10 0 3 back to 0 0 1.
		double r101 = Math.Round(Math.Sqrt(101), 4), r104 = Math.Round(Math.Sqrt(104), 4);
		// Both P2D 101 and P3D 201 lie at 0 0, and 101 wins because its class comes first in
		// pointClasses. The vertex at 10 0 has no point, so it gets FID_POINT 0. The hole's rows
		// carry ISLAND_NR 1 and close back at 4 4.
		Assert.Equal(new[]
		{
			new double[] { 0, 0, 0, r101, 0, 0, 0, 101 },
			new double[] { 0, 10, 90, 10, 0, 0, 0, 202 },
			new double[] { 10, 10, 180, 10, -5, 5, 0, 102 },
			new double[] { 10, 0, 270, r104, 0, 0, 0, 0 },
			new double[] { 0, 0, 0, 0, 0, 0, 0, 101 },
			new double[] { 4, 4, 90, 2, 1, 1, 1, 203 },
			new double[] { 6, 4, 270, 2, 0, 0, 1, 0 },
			new double[] { 4, 4, 0, 0, 0, 0, 1, 203 },
		}, SurfaceRows(connection, 7));
		// IDs run 1 to 8 without gaps, one per written row, starting from the empty table.
		Assert.Equal(Enumerable.Range(1, 8).Select(i => (object)(long)i), Rows(connection, "select ID from TB_SURFACE_DEF order by ID", "ID").Select(r => r[0]));
	}

	[Fact]
	public void CalculateLine_WithReversePoints_WritesTheVerticesBackwardsWithTheArcTurnedRound()
	{
		TBConnection connection = NewConnection(Data);
		var pointClasses = new ArrayList { connection.FeatureClasses[3], connection.FeatureClasses[4] };

		// The arc's middle vertex 15 25 gets no row of its own. Reversed, the arc becomes the
		// first edge: it starts at 20 20 heading 270, with radius and camber 5.
		new SurfaceDefLineString(connection, FeatureOf(connection, 2, 8), pointClasses, true).CalculateLine();

		Assert.Equal(new[]
		{
			new double[] { 20, 20, 270, 10, 5, 5, 0, 204 },
			new double[] { 10, 20, 270, 10, 0, 0, 0, 0 },
			new double[] { 0, 20, 0, 0, 0, 0, 0, 0 },
		}, SurfaceRows(connection, 8));
	}

	[Fact]
	public void GetPointFeatureClasses_MatchesTheNameInAnyCaseInPriorityOrder_AndRejectsWrongOrMissingClasses()
	{
		TBConnection connection = NewConnection(Data);
		// The Document only wraps the connection; GetPointFeatureClasses reads its configuration
		// through it.
		var document = new Document("test", new Application(), connection);

		// The name matches 'Mixed Case' in any letter case. Class 3 has priority 1 and class 4 has
		// priority 2, which gives the order 3, 4.
		Assert.True(CommonSurfaceSelection.GetPointFeatureClasses("mixed CASE", document));
		Assert.Equal(new[] { 3L, 4L }, CommonSurfaceSelection.mArrayPointFeatureClasses.Cast<FeatureClass>().Select(fc => fc.ID));
		// A successful lookup writes nothing to the console.
		Assert.Equal("", Output.ToString());

		// 'Wrong' includes class 1, a polygon class. 'Missing' points at class 99, which does not
		// exist. Each of the two writes the wrong-type message once, so there are two such lines.
		Assert.False(CommonSurfaceSelection.GetPointFeatureClasses("Wrong", document));
		Assert.False(CommonSurfaceSelection.GetPointFeatureClasses("Missing", document));
		Assert.Equal(2, Output.ToString().Split('\n').Count(line => line.Contains(Resources.WrongPointFeatureClassType)));

		// 'Empty' has no TB_SURFACE_POINT rows at all.
		Assert.False(CommonSurfaceSelection.GetPointFeatureClasses("Empty", document));
		Assert.Contains(string.Format(Resources.MsgNoPointFC, "Empty"), Output.ToString());
		// mArrayPointFeatureClasses is static and ends up empty after this failed lookup, so the
		// next caller does not see the earlier 3, 4.
		Assert.Empty(CommonSurfaceSelection.mArrayPointFeatureClasses);
	}
}
