/*
 * Turns a feature's line or polygon geometry into per-vertex rows and inserts them into
 * TB_SURFACE_DEF. Each row holds coordinates, azimuth, distance, signed arc radius, camber and a
 * matched point feature FID. SurfaceDefLineString runs CalculateLineAttributes, GetRelatedPoints
 * and WriteAttributes, in that order, over whatever LineString is in Line, and all three share
 * mArrayLineStringAttributes. WriteAttributes empties that list, which lets SurfaceDef repeat the
 * three steps for the polygon's outer ring and then for each hole.
 */
using System;
using System.Collections;
using Autodesk.Map.IM.Data;
using Autodesk.Map.IM.Data.DAL;
using Autodesk.Map.IM.Data.DAL.Queries;
using Autodesk.Map.IM.Data.DAL.Queries.Support;
using Autodesk.Map.IM.Data.DAL.Structure;
using Autodesk.Map.IM.Data.Provider;
using Autodesk.Map.IM.Data.SpatialQueryService;
using Autodesk.Map.IM.Data.Spatial_Mask;
using Autodesk.Map.IM.Data.UnitSupport;
using Autodesk.Map.IM.Graphic;
using Autodesk.Map.IM.Map;
using Autodesk.Map.IM.PlaneGeometry;
using Autodesk.Map.IM.Services;




namespace  Autodesk.Map.IM.Reports.SurfaceDefinition
{
	
	
	public class SurfaceDefLineString : LineString
	{
		/// <summary>
		/// Holds one row per kept vertex. FIDPoint stays 0 until GetRelatedPoints matches a point
		/// feature at the vertex.
		/// </summary>
		public class LineStringAttributes
		{
			private double _camber;
			private Point2D _vertex;
			private double _radius;
			private double _distance;
			private long _fidPoint;
			private double _azimuth;

			

			public LineStringAttributes(double x, double y, double radius, double azimuth, double distance, double camber)
			{
				_vertex = new Point2D(x,y);
				_radius = radius;
				_azimuth = azimuth;
				_distance = distance;
				_camber = camber;
			}

			public double Radius
			{
				get
				{
					return _radius;
				}
				set
				{
					_radius = value;
				}
			}
			public double Azimuth
			{
				get
				{
					return _azimuth;
				}
			}
			public double Camber
			{
				get
				{
					return _camber;
				}
			}
			public double Distance
			{
				get
				{
					return _distance;
				}
			}
			public Point2D Vertex
			{
				get
				{
					return _vertex;
				}				
			}
			public long FIDPoint
			{
				get
				{
					return _fidPoint;
				}
				set
				{
					_fidPoint = value;
				}
			}



		}
		private const string TB_SURFACE_DEF_TABLE = "TB_SURFACE_DEF";		
		private ArrayList mArrayLineStringAttributes = new ArrayList();
		private Autodesk.Map.IM.Data.Feature mFeature;
		private LineString mLineString;
		private ArrayList mArrayPointFeatures = new ArrayList();
		private ArrayList mArrayPointFeatureClasses = new ArrayList();
		private TBConnection mConn;		
		/// <summary>
		/// Zero for a plain line or an outer ring, otherwise the 1-based hole index. It is written
		/// to ISLAND_NR and flips the sign of the radius.
		/// </summary>
		private int mIslandNr;
		protected bool mDoReversePoints;

		public SurfaceDefLineString(TBConnection conn,Autodesk.Map.IM.Data.Feature f, ArrayList pointFeatureClasses, bool reversePoints)
		{
			mConn = conn;
			mArrayPointFeatureClasses = pointFeatureClasses;
			mFeature = f;			
			mDoReversePoints = reversePoints;
		}

		public SurfaceDefLineString()
		{			
		}

		public LineString Line
		{
			get
			{
				return mLineString;
			}
			set
			{
				mLineString = value;
			}
		}
		public int Island
		{
			get
			{
				return mIslandNr;
			}
			set
			{
				mIslandNr = value;
			}			
		}

		
		public void CalculateLine()
		{
			// Reversing comes before the attributes are computed, so azimuths and arc directions
			// follow the reversed vertex order.
			Line = (LineString)mFeature.Geometry;
			if(mDoReversePoints)
			{
				Line.Reverse();
			}
			CalculateLineAttributes();						
			GetRelatedPoints();						
			WriteAttributes();
		}


		private double CalculateCamber(ArcSegment2D arc)
		{						
			// Half the chord length times the arc's bulge. For example, a chord of 10 with a bulge
			// of 0.4 gives a camber of 2.
			return arc.Start.DistanceTo(arc.End)*arc.CalculateBulge()*0.5;
		}

		protected void CalculateLineAttributes()
		{			
			// Copies the vertices into an array so that each vertex can look ahead at the next one
			// or two.
			LinePoint[] linePoints = new LinePoint[mLineString.Count];			
			mLineString.CopyTo(linePoints,0); 
			
			for(int i = 0;i < linePoints.Length; i++)
			{
				double distance = 0;
				double azimuth = 0;
				double camber = 0;
				double radius = 0;
				bool addElement = true;
				LinePoint currentLinePoint = linePoints[i];

				// The last vertex always gets a row, with zero distance, azimuth, radius and
				// camber.
				if(i != linePoints.Length-1)
				{
					// A straight segment uses the 3D distance to the next vertex.
					if(currentLinePoint.Interpretation == Interpretations.Continued)
					{
						distance = currentLinePoint.Distance3D(linePoints[i+1]);
						azimuth  = CalculateAzimuth(currentLinePoint,linePoints[i+1]);
					}
					else if(currentLinePoint.Interpretation == Interpretations.ArcMiddle)
					{
						// A vertex flagged ArcMiddle starts an arc: the next vertex is the arc's
						// middle point and the one after it is the end. Distance and azimuth
						// describe the 2D chord from this vertex to the end.
						LinePoint arcMiddle = linePoints[i+1];
						LinePoint arcEnd    = linePoints[i+2];
						distance =currentLinePoint.Distance2D(arcEnd);
							
						double azim_start_middle = CalculateAzimuth(currentLinePoint,arcMiddle);
						double azim_middle_end   = CalculateAzimuth(arcMiddle,arcEnd);
						ArcSegment2D arc      = new ArcSegment2D(currentLinePoint.ToPoint2D(), arcMiddle.ToPoint2D(),arcEnd.ToPoint2D());
						camber = CalculateCamber(arc);
						// A clockwise arc gets a negative radius, so the sign carries the turn
						// direction.
						radius = arc.Clockwise? -arc.Circle.Radius:arc.Circle.Radius;
						azimuth = CalculateAzimuth(currentLinePoint, arcEnd);						            
					}
					else if(currentLinePoint.Interpretation == Interpretations.ArcEnd)
					{
						// A vertex flagged ArcEnd gets no row unless it is the last vertex.
						addElement = false;
					}
					else if(currentLinePoint.Interpretation == Interpretations.Polar)
					{
						// A polar segment uses the 2D distance, unlike the 3D distance of a
						// straight one.
						distance = currentLinePoint.Distance2D(linePoints[i+1]);
						azimuth  = CalculateAzimuth(currentLinePoint,linePoints[i+1]);
					}
				}
				if(addElement)
				{
					mArrayLineStringAttributes.Add(new LineStringAttributes(currentLinePoint.X, currentLinePoint.Y, radius, azimuth, distance, camber));
				}				
			}
		}

		private double CalculateAzimuth(Point p1, Point p2)
		{
			double dir = CalculatePureAzimuth(p1,p2);
			// The direction comes from a 2D vector, so heights never affect the azimuth. The
			// result is expressed in the connection's angle unit.
			return Conversion.ToAzimuth(dir,mConn.GetUnit(MeasuringUnitType.Angles),Math.PI/2);		
		}

		private double CalculatePureAzimuth(Point p1, Point p2)
		{
			Vector2D v = new Vector2D(p1.ToPoint2D(),p2.ToPoint2D());
			return v.Direction;
		}

		protected void GetRelatedPoints()
		{
			// Tries the point classes in list order, and at least one class is required because
			// the first is read before the loop test. The loop stops after the first class only if
			// that class matches every vertex. Once any vertex is left unmatched it runs through
			// all remaining classes, and later classes only fill vertices still at 0.
			bool foundPoints = true;

			int i = 0;
			do
			{
				FeatureClass pointFC = (FeatureClass)mArrayPointFeatureClasses[i++];
				mArrayPointFeatures.Clear();

				// A 2D class uses a joined query for points that interact with the geometry of the
				// surface row with this FID. Other classes use the spatial query service against
				// the feature's geometry.
				if(pointFC.Dimensions == 2)
				{
					QTable pointTable = new QTable(pointFC,"p");
					QTable surfaceTable = new QTable(mFeature.FeatureClass.Name);
					foreach(Autodesk.Map.IM.Data.Feature pointFeature in pointFC.GetFeatures(pointTable,new QTable[]{surfaceTable},Condition.AnyInteract(new QField(pointTable,"GEOM"),new QField(surfaceTable,"GEOM"))& new QField(surfaceTable,"FID")== mFeature.FID))
					{
						mArrayPointFeatures.Add(pointFeature);
					}
				}
				else
				{
					ISpatialQueryService service = ServiceRegistry.GlobalServices.GetService(typeof(ISpatialQueryService)) as ISpatialQueryService;
					Struct anyInteract = new Struct();
					anyInteract.AnyInteract = true;
					SdoRelateParameter param = new SdoRelateParameter(anyInteract,double.NaN,double.NaN,"WINDOW");
					FeatureList features = service.GetFeatures(pointFC, mFeature.Geometry, param);
					mArrayPointFeatures.AddRange(features);	
				}

				foreach(LineStringAttributes attributes in mArrayLineStringAttributes)
				{
					if(attributes.FIDPoint == 0)
					{
						foreach(Autodesk.Map.IM.Data.Feature pointFeature in mArrayPointFeatures)
						{
							Point pointGeometry = (Point)pointFeature.Geometry;
							Point2D point2D = pointGeometry.ToPoint2D();
							// A point matches when its 2D position lies within the class's SDO
							// tolerance of the vertex. The first such point wins.
							if(point2D.Equals(attributes.Vertex,Tolerance.CreateFromSDOTolerance(pointFC.SDOTolerance)))
							{
								attributes.FIDPoint = pointFeature.FID;
								break;
							}														
						}
						if(attributes.FIDPoint == 0)
						{
							foundPoints = false;
						}	
					}																									
				}			

			}while(!foundPoints && i != mArrayPointFeatureClasses.Count);
		}

		protected void  WriteAttributes()
		{
			foreach(LineStringAttributes record in mArrayLineStringAttributes)
			{				
				// A hole stores the radius with its sign flipped, so a clockwise arc in a hole is
				// written as positive. The record itself is changed.
				if(mIslandNr > 0)
				{
					record.Radius *=-1;
				}
				DBTable dbTable = new DBTable(mConn,TB_SURFACE_DEF_TABLE);
				IStructureSupport structureSupport = DAL.Factory.GetInstance(mConn).CreateStructureSupport(mConn);
				// Each row's key is read from the TB_SURFACE_DEF_S sequence, which is advanced
				// once per row.
				Int64 seq = structureSupport.GetSequenceValueAndIncrement("TB_SURFACE_DEF_S");
				Autodesk.Map.IM.Data.Row dbRow =dbTable.CreateRow(seq);
				dbRow.Attributes.Get("FID_SURFACE").Value = mFeature.FID;
				dbRow.Attributes.Get("FID_POINT").Value = record.FIDPoint;
				dbRow.Attributes.Get("X").Value = record.Vertex.X;
				dbRow.Attributes.Get("Y").Value = record.Vertex.Y;
				dbRow.Attributes.Get("AZIMUTH").Value = record.Azimuth;
				dbRow.Attributes.Get("DISTANCE").Value = record.Distance;
				dbRow.Attributes.Get("RADIUS").Value = record.Radius;
				dbRow.Attributes.Get("CAMBER").Value = record.Camber;
				dbRow.Attributes.Get("ISLAND_NR").Value = mIslandNr;
				dbTable.InsertRow(ref dbRow);	
			}
			// Emptying the list lets the same object process the next ring without carrying rows
			// over.
			mArrayLineStringAttributes.Clear();
		}
				
		
	}

	public class SurfaceDef : SurfaceDefLineString
	{		
		private Polygon mPolygon;

		public SurfaceDef(TBConnection conn, Autodesk.Map.IM.Data.Feature f, ArrayList arrayPointFeatureClasses, Polygon poly, bool doReversePoints) : base(conn,f,arrayPointFeatureClasses, doReversePoints)
		{
			mPolygon = poly;
		}
		/// <summary>
		/// Writes the outer ring with Island left at its initial 0, then each hole with Island set
		/// to i+1. Line is reassigned for each ring, so after the call Line holds the last hole.
		/// </summary>
		public void CalculateSurface()
		{						
			Line = mPolygon;
			if(mDoReversePoints)
			{
				Line.Reverse();
			}
			CalculateLineAttributes();						
			GetRelatedPoints();						
			WriteAttributes();

			for(int i = 0; i < mPolygon.HolesCount; i++)
			{
				Polygon interiorPolygon = mPolygon.GetHoleAt(i);		
				Line = interiorPolygon;
				Island = i+1;
				if(mDoReversePoints)
				{
					Line.Reverse();
				}
				CalculateLineAttributes();						
				GetRelatedPoints();						
				WriteAttributes();
			}

				
		}
	}
}
