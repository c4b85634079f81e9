// Stand-in for the host application: query tables, fields and conditions, spatial masks, the
// spatial query service and the global service registry. The geometric work is NetTopologySuite's.
using System;
using System.ComponentModel.Design;
using System.Globalization;
using Autodesk.Map.IM.Data.DAL.Queries;
using Autodesk.Map.IM.Data.DAL.Queries.Support;
using Autodesk.Map.IM.Data.Spatial_Mask;
using Autodesk.Map.IM.Data.SpatialQueryService;
using Autodesk.Map.IM.Graphic;
using NtsGeometry = NetTopologySuite.Geometries.Geometry;

namespace Autodesk.Map.IM.Data.DAL.Queries.Support
{
	public abstract class AbstractQueryTable
	{
		protected AbstractQueryTable(string name)
		{
			Name = name;
		}

		internal string Name { get; private set; }
	}
}

namespace Autodesk.Map.IM.Data.DAL.Queries
{
	/// <summary>A table of a query: a feature class or a plain table by name. The alias is not needed here.</summary>
	public class QTable : AbstractQueryTable
	{
		public QTable(string name) : base(name)
		{
		}

		public QTable(string name, string alias) : base(name)
		{
		}

		public QTable(FeatureClass featureClass, string alias) : base(featureClass.Name)
		{
		}
	}

	/// <summary>A column; without a table it refers to the main table of the query.</summary>
	public class QField
	{
		public QField(string name) : this(null, name)
		{
		}

		public QField(AbstractQueryTable table, string name)
		{
			Table = table;
			Name = name;
		}

		internal AbstractQueryTable Table { get; private set; }
		internal string Name { get; private set; }

		public static Condition operator ==(QField field, object value)
		{
			string wanted = Convert.ToString(value, CultureInfo.InvariantCulture);
			return new Condition(valueOf => Convert.ToString(valueOf(field), CultureInfo.InvariantCulture) == wanted);
		}

		public static Condition operator !=(QField field, object value)
		{
			Condition equal = field == value;
			return new Condition(valueOf => !equal.Holds(valueOf));
		}
	}

	public class OrderByExpression
	{
	}

	/// <summary>A condition on one combination of rows, each field read through valueOf.</summary>
	public class Condition
	{
		private readonly Func<Func<QField, object>, bool> test;

		internal Condition(Func<Func<QField, object>, bool> test)
		{
			this.test = test;
		}

		internal bool Holds(Func<QField, object> valueOf)
		{
			return test(valueOf);
		}

		public static Condition operator &(Condition first, Condition second)
		{
			return new Condition(valueOf => first.Holds(valueOf) && second.Holds(valueOf));
		}

		public static Condition AnyInteract(QField first, QField second)
		{
			return Spatial(first, second, (a, b) => a.Intersects(b));
		}

		public static Condition AnyInteract(QField field, Geometry geometry)
		{
			return Spatial(field, geometry, (a, b) => a.Intersects(b));
		}

		public static Condition Inside(QField inner, QField outer)
		{
			return Spatial(inner, outer, (a, b) => a.Within(b));
		}

		public static Condition SpatialRelates(QField field, Geometry geometry, Struct mask)
		{
			return Spatial(field, geometry, mask.Holds);
		}

		/// <summary>The relation between the field's geometry and the other: a field, a geometry or an NTS geometry.</summary>
		internal static Condition Spatial(QField field, object other, Func<NtsGeometry, NtsGeometry, bool> relation)
		{
			return new Condition(valueOf =>
			{
				NtsGeometry a = GeometryText.ToNts(valueOf(field));
				NtsGeometry b = GeometryText.ToNts(other is QField ? valueOf((QField)other) : other);
				return a != null && b != null && relation(a, b);
			});
		}
	}
}

namespace Autodesk.Map.IM.Data.Spatial_Mask
{
	/// <summary>A mask of relations; it holds when any relation set in it holds.</summary>
	public class Struct
	{
		public bool Inside;
		public bool Equal;
		public bool CoveredBy;
		public bool On;
		public bool AnyInteract;

		internal bool Holds(NtsGeometry a, NtsGeometry b)
		{
			return (Inside && a.Within(b)) || (Equal && a.EqualsTopologically(b)) ||
				((CoveredBy || On) && a.CoveredBy(b)) || (AnyInteract && a.Intersects(b));
		}
	}
}

namespace Autodesk.Map.IM.Data.SpatialQueryService
{
	public class SdoRelateParameter
	{
		/// <summary>Only the mask counts here; the plug-in passes NaN, NaN and "WINDOW" for the rest.</summary>
		public SdoRelateParameter(Struct mask, double distance, double tolerance, string queryType)
		{
			Mask = mask;
		}

		internal Struct Mask { get; private set; }
	}

	public interface ISpatialQueryService
	{
		FeatureList GetFeatures(FeatureClass featureClass, Geometry geometry, SdoRelateParameter parameter);

		FeatureList GetFeaturesInsideJobPerimeter(FeatureClass featureClass, string attributeFilter, double buffer, long jobId, bool flag);
	}

	internal class SpatialQueryService : ISpatialQueryService
	{
		/// <summary>The class's features that relate to the geometry by the parameter's mask.</summary>
		public FeatureList GetFeatures(FeatureClass featureClass, Geometry geometry, SdoRelateParameter parameter)
		{
			return featureClass.GetFeatures(Condition.SpatialRelates(new QField("GEOM"), geometry, parameter.Mask), new OrderByExpression[0]);
		}

		/// <summary>
		/// The class's features inside the job's perimeter widened by the buffer. The plug-in
		/// passes an empty filter and false, and the stand-in takes neither into account.
		/// </summary>
		public FeatureList GetFeaturesInsideJobPerimeter(FeatureClass featureClass, string attributeFilter, double buffer, long jobId, bool flag)
		{
			var features = new FeatureList();
			foreach (var row in featureClass.Connection.Query("select GEOM from TB_JOB_PERIMETER where JOB_ID = ?", jobId))
			{
				NtsGeometry area = GeometryText.ToNts(row["GEOM"]).Buffer(buffer);
				features.AddRange(featureClass.GetFeatures(Condition.Spatial(new QField("GEOM"), area, (a, b) => a.Within(b)), new OrderByExpression[0]));
			}
			return features;
		}
	}
}

namespace Autodesk.Map.IM.Services
{
	public static class ServiceRegistry
	{
		public static readonly ServiceContainer GlobalServices = CreateGlobalServices();

		private static ServiceContainer CreateGlobalServices()
		{
			var services = new ServiceContainer();
			services.AddService(typeof(ISpatialQueryService), new SpatialQueryService());
			return services;
		}
	}
}
