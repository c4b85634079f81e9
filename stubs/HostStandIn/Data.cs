// Stand-in for the host application: its data access over a SQLite file (connection, commands,
// feature classes, rows, sequences, jobs and units), with only the members that the plug-in calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mono.Data.Sqlite;
using Autodesk.Map.IM.Data.DAL.Queries;
using Autodesk.Map.IM.Data.DAL.Queries.Support;
using Autodesk.Map.IM.Data.Jobs3;
using Autodesk.Map.IM.Data.Provider;
using Autodesk.Map.IM.Data.UnitSupport;
using Autodesk.Map.IM.Graphic;

namespace Autodesk.Map.IM.Data
{
	public class TBConnection : IDisposable
	{
		internal readonly SqliteConnection Sqlite;

		public TBConnection(string databaseFile)
		{
			Sqlite = new SqliteConnection("Data Source=" + databaseFile);
			Sqlite.Open();
			FeatureClasses = new FeatureClasses(this);
			Jobs = new Jobs(this);
			AngleUnit = Unit.Degrees;
		}

		public FeatureClasses FeatureClasses { get; private set; }
		public Jobs Jobs { get; private set; }
		/// <summary>The angle unit of the connection; the host may set another.</summary>
		public Unit AngleUnit { get; set; }
		public bool IsOpen { get { return Sqlite.State == System.Data.ConnectionState.Open; } }
		public bool SupportsJobs { get { return Query("select ID from TB_JOB limit 1").Count > 0; } }

		public Unit GetUnit(MeasuringUnitType type)
		{
			return AngleUnit;
		}

		public void Dispose()
		{
			Sqlite.Dispose();
		}

		/// <summary>One object per ID: made once from the row that the SQL finds for the ID, null while there is none.</summary>
		internal T LoadOnce<T>(Dictionary<long, T> loaded, long id, string sql, Func<Dictionary<string, object>, T> create) where T : class
		{
			T item;
			if (!loaded.TryGetValue(id, out item))
			{
				var rows = Query(sql, id);
				if (rows.Count == 0)
				{
					return null;
				}
				loaded[id] = item = create(rows[0]);
			}
			return item;
		}

		/// <summary>Runs SQL with positional ? values; each row comes back keyed by column name in any case.</summary>
		internal List<Dictionary<string, object>> Query(string sql, params object[] values)
		{
			var rows = new List<Dictionary<string, object>>();
			using (var command = new Command(sql, this))
			{
				command.Parameters.AddRange(values.Select(v => new Parameter(v)));
				using (DataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						rows.Add(reader.ToDictionary());
					}
				}
			}
			return rows;
		}
	}

	public enum FeatureClassType { Node, Line, Polygon, LineString = Line }

	/// <summary>The catalog TB_FEATURE_CLASS; one object per class ID, so classes compare by reference.</summary>
	public class FeatureClasses
	{
		private readonly TBConnection connection;
		private readonly Dictionary<long, FeatureClass> loaded = new Dictionary<long, FeatureClass>();

		internal FeatureClasses(TBConnection connection)
		{
			this.connection = connection;
		}

		public FeatureClass this[long id]
		{
			get { return connection.LoadOnce(loaded, id, "select * from TB_FEATURE_CLASS where ID = ?", row => new FeatureClass(connection, row)); }
		}
	}

	/// <summary>A feature class is a table of its name with the columns FID and GEOM.</summary>
	public class FeatureClass
	{
		internal readonly TBConnection Connection;

		internal FeatureClass(TBConnection connection, Dictionary<string, object> row)
		{
			Connection = connection;
			ID = Convert.ToInt64(row["ID"]);
			Name = row["NAME"].ToString();
			Type = (FeatureClassType)Enum.Parse(typeof(FeatureClassType), row["TYPE"].ToString(), true);
			Dimensions = Convert.ToInt32(row["DIMENSIONS"]);
			SDOTolerance = Convert.ToDouble(row["SDO_TOLERANCE"]);
			IsJobEnabled = Convert.ToInt64(row["IS_JOB_ENABLED"]) != 0;
			JobBuffer = Convert.ToDouble(row["JOB_BUFFER"]);
		}

		public long ID { get; private set; }
		public string Name { get; private set; }
		public FeatureClassType Type { get; private set; }
		public int Dimensions { get; private set; }
		public double SDOTolerance { get; private set; }
		public bool IsJobEnabled { get; private set; }
		public double JobBuffer { get; private set; }
		/// <summary>All job perimeters lie in TB_JOB_PERIMETER, so the class stands for its own perimeter class.</summary>
		public FeatureClass PerimeterFeatureClass { get { return this; } }

		public FeatureList GetFeatures(Condition condition, OrderByExpression[] orderBy)
		{
			return GetFeatures(new QTable(this, null), new AbstractQueryTable[0], condition, orderBy);
		}

		public FeatureList GetFeatures(QTable table, AbstractQueryTable[] joinedTables, Condition condition)
		{
			return GetFeatures(table, joinedTables, condition, new OrderByExpression[0]);
		}

		/// <summary>
		/// The features of the main table for which the condition holds with some combination of
		/// rows of the joined tables.
		/// </summary>
		public FeatureList GetFeatures(QTable table, AbstractQueryTable[] joinedTables, Condition condition, OrderByExpression[] orderBy)
		{
			var tables = new List<AbstractQueryTable> { table };
			tables.AddRange(joinedTables);
			var rowsOf = tables.Select(t => Connection.Query("select * from " + t.Name)).ToList();
			var current = new Dictionary<string, object>[tables.Count];
			var features = new FeatureList();
			foreach (var row in rowsOf[0])
			{
				current[0] = row;
				if (AnyCombinationHolds(condition, tables, rowsOf, current, 1))
				{
					features.Add(new Feature(this, row));
				}
			}
			return features;
		}

		private static bool AnyCombinationHolds(Condition condition, List<AbstractQueryTable> tables,
			List<List<Dictionary<string, object>>> rowsOf, Dictionary<string, object>[] current, int next)
		{
			if (next == tables.Count)
			{
				return condition.Holds(field => current[field.Table == null ? 0 : tables.IndexOf(field.Table)][field.Name]);
			}
			foreach (var row in rowsOf[next])
			{
				current[next] = row;
				if (AnyCombinationHolds(condition, tables, rowsOf, current, next + 1))
				{
					return true;
				}
			}
			return false;
		}
	}

	public class Feature
	{
		internal Feature(FeatureClass featureClass, Dictionary<string, object> row)
		{
			FeatureClass = featureClass;
			FID = Convert.ToInt64(row["FID"]);
			Geometry = GeometryText.Parse(row["GEOM"] as string);
		}

		public long FID { get; private set; }
		public Geometry Geometry { get; private set; }
		public FeatureClass FeatureClass { get; private set; }
	}

	public class FeatureList : List<Feature>
	{
	}

	public class Row
	{
		internal Row()
		{
			Attributes = new RowAttributes();
		}

		public RowAttributes Attributes { get; private set; }
	}

	public class RowAttributes : List<RowAttribute>
	{
		public RowAttribute Get(string name)
		{
			RowAttribute attribute = Find(a => string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase));
			if (attribute == null)
			{
				throw new ArgumentException("No column " + name);
			}
			return attribute;
		}
	}

	public class RowAttribute
	{
		internal RowAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
		public object Value { get; set; }
	}
}

namespace Autodesk.Map.IM.Data.Provider
{
	public class Parameter
	{
		public Parameter(object value)
		{
			Value = value;
		}

		public object Value { get; private set; }
	}

	/// <summary>Runs the SQL text it is given on the connection's database, with positional ? parameters.</summary>
	public class Command : IDisposable
	{
		private readonly SqliteCommand command;

		public Command(string sql, TBConnection connection)
		{
			command = new SqliteCommand(sql, connection.Sqlite);
			Parameters = new List<Parameter>();
		}

		public List<Parameter> Parameters { get; private set; }

		public DataReader ExecuteReader()
		{
			Bind();
			return new DataReader(command.ExecuteReader());
		}

		public int ExecuteNonQuery()
		{
			Bind();
			return command.ExecuteNonQuery();
		}

		private void Bind()
		{
			command.Parameters.Clear();
			foreach (Parameter parameter in Parameters)
			{
				command.Parameters.Add(new SqliteParameter { Value = parameter.Value });
			}
		}

		public void Dispose()
		{
			command.Dispose();
		}
	}

	public class DataReader : IDisposable
	{
		private readonly SqliteDataReader reader;

		internal DataReader(SqliteDataReader reader)
		{
			this.reader = reader;
		}

		public object this[string column] { get { return reader[column]; } }

		public bool Read()
		{
			return reader.Read();
		}

		internal Dictionary<string, object> ToDictionary()
		{
			var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
			for (int i = 0; i < reader.FieldCount; i++)
			{
				row[reader.GetName(i)] = reader.GetValue(i);
			}
			return row;
		}

		public void Dispose()
		{
			reader.Dispose();
		}
	}
}

namespace Autodesk.Map.IM.Data.DAL
{
	public class DBTable
	{
		private readonly TBConnection connection;
		private readonly string name;

		public DBTable(TBConnection connection, string name)
		{
			this.connection = connection;
			this.name = name;
		}

		/// <summary>A row with an attribute for each column of the table and the given ID.</summary>
		public Row CreateRow(long id)
		{
			var row = new Row();
			foreach (var column in connection.Query("pragma table_info(" + name + ")"))
			{
				row.Attributes.Add(new RowAttribute(column["name"].ToString()));
			}
			row.Attributes.Get("ID").Value = id;
			return row;
		}

		public void InsertRow(ref Row row)
		{
			var columns = row.Attributes.Select(a => a.Name).ToList();
			connection.Query("insert into " + name + " (" + string.Join(", ", columns) + ") values (" +
				string.Join(", ", columns.Select(c => "?")) + ")", row.Attributes.Select(a => a.Value).ToArray());
		}
	}
}

namespace Autodesk.Map.IM.Data.DAL.Structure
{
	public interface IStructureSupport
	{
		long GetSequenceValueAndIncrement(string sequenceName);
	}

	public static class DAL
	{
		public class Factory
		{
			private Factory()
			{
			}

			public static Factory GetInstance(TBConnection connection)
			{
				return new Factory();
			}

			public IStructureSupport CreateStructureSupport(TBConnection connection)
			{
				return new SequenceSupport(connection);
			}
		}

		/// <summary>A sequence is a one-row table of its name with a column VALUE.</summary>
		private class SequenceSupport : IStructureSupport
		{
			private readonly TBConnection connection;

			internal SequenceSupport(TBConnection connection)
			{
				this.connection = connection;
			}

			public long GetSequenceValueAndIncrement(string sequenceName)
			{
				connection.Query("update " + sequenceName + " set VALUE = VALUE + 1");
				return Convert.ToInt64(connection.Query("select VALUE from " + sequenceName)[0]["VALUE"]);
			}
		}
	}
}

namespace Autodesk.Map.IM.Data.Jobs3
{
	public class JobPerimeter
	{
		internal JobPerimeter(long id)
		{
			ID = id;
		}

		public long ID { get; private set; }
	}

	public class Job
	{
		private readonly TBConnection connection;

		internal Job(TBConnection connection, long id, string name)
		{
			this.connection = connection;
			ID = id;
			Name = name;
		}

		public long ID { get; private set; }
		public string Name { get; private set; }

		/// <summary>The job's row in TB_JOB_PERIMETER, or null.</summary>
		public JobPerimeter GetJobPerimeter(FeatureClass perimeterFeatureClass)
		{
			var rows = connection.Query("select ID from TB_JOB_PERIMETER where JOB_ID = ?", ID);
			return rows.Count == 0 ? null : new JobPerimeter(Convert.ToInt64(rows[0]["ID"]));
		}

		public override string ToString()
		{
			return Name;
		}
	}

	/// <summary>The jobs of TB_JOB, one Job object for an ID.</summary>
	public class Jobs : IEnumerable
	{
		private readonly TBConnection connection;
		private readonly Dictionary<long, Job> loaded = new Dictionary<long, Job>();

		internal Jobs(TBConnection connection)
		{
			this.connection = connection;
		}

		/// <summary>The host's current job; none unless the host sets it.</summary>
		public Job Selected { get; set; }

		public Job this[long id]
		{
			get { return connection.LoadOnce(loaded, id, "select NAME from TB_JOB where ID = ?", row => new Job(connection, id, row["NAME"].ToString())); }
		}

		public bool Contains(long id)
		{
			return this[id] != null;
		}

		/// <summary>The jobs that have a topic in state 2 or 3.</summary>
		public List<Job> GetJobsNotInFinalState()
		{
			return JobsOf("select distinct jt.JOB_ID as ID from TB_JOB_TOPIC jt, TB_JOB_TOPIC_STATE jts " +
				"where jt.ID = jts.JOB_TOPIC_ID and jts.JOB_STATE_ID in (?, ?) order by jt.JOB_ID", 2, 3);
		}

		public IEnumerator GetEnumerator()
		{
			return JobsOf("select ID from TB_JOB order by ID").GetEnumerator();
		}

		private List<Job> JobsOf(string sql, params object[] values)
		{
			return connection.Query(sql, values).Select(row => this[Convert.ToInt64(row["ID"])]).Where(job => job != null).ToList();
		}
	}
}

namespace Autodesk.Map.IM.Data.UnitSupport
{
	public enum MeasuringUnitType { Angles }

	public enum Unit { Degrees, Gon, Radians }

	public static class Conversion
	{
		/// <summary>
		/// Turns a mathematical direction (radians, counter-clockwise from east) into an azimuth:
		/// reference minus direction, brought into one turn and expressed in the unit.
		/// </summary>
		public static double ToAzimuth(double direction, Unit unit, double reference)
		{
			double turn = 2 * Math.PI;
			double azimuth = ((reference - direction) % turn + turn) % turn;
			switch (unit)
			{
				case Unit.Degrees:
					return azimuth * 180 / Math.PI;
				case Unit.Gon:
					return azimuth * 200 / Math.PI;
				default:
					return azimuth;
			}
		}
	}
}
