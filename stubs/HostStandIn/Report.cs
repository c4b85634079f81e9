// Stand-in for the host application: its report engine. A report is a row of TB_REPORT whose query
// has {PARAMETER} placeholders; a preview writes the report on standard output.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Mono.Data.Sqlite;
using Autodesk.Map.IM.Data;

namespace Autodesk.Map.IM.Forms.Report
{
	public class ReportEngineBase
	{
		private readonly TBConnection connection;

		public ReportEngineBase(TBConnection connection)
		{
			this.connection = connection;
		}

		public Reports Reports()
		{
			return Load("select * from TB_REPORT");
		}

		public Reports Reports(string category)
		{
			return Load("select * from TB_REPORT where CATEGORY = ?", category);
		}

		public void PreView(string reportName, string parameterName, string value)
		{
			Report report = Reports().Item(reportName);
			report.SetParameter(parameterName, value);
			report.PreView();
		}

		private Reports Load(string sql, params object[] values)
		{
			var reports = new Reports();
			reports.AddRange(connection.Query(sql, values).Select(row => new Report(connection, row)));
			return reports;
		}
	}

	public class Reports : List<Report>
	{
		public bool Contains(string reportName)
		{
			return Item(reportName) != null;
		}

		public Report Item(string reportName)
		{
			return Find(report => report.Name == reportName);
		}
	}

	public class Report
	{
		private readonly TBConnection connection;
		private readonly string query;
		private readonly Dictionary<string, string> parameters = new Dictionary<string, string>();

		internal Report(TBConnection connection, Dictionary<string, object> row)
		{
			this.connection = connection;
			Name = row["NAME"].ToString();
			Caption = row["CAPTION"].ToString();
			query = row["QUERY"].ToString();
			Errors = new List<string>();
		}

		public string Name { get; private set; }
		public string Caption { get; private set; }
		/// <summary>The messages of the sections that failed in the last preview.</summary>
		public List<string> Errors { get; private set; }

		public void SetParameter(string name, string value)
		{
			parameters[name] = value;
		}

		/// <summary>
		/// Writes the caption, then for each section (queries separated by ";") a line of column
		/// names and a line per row; a section that fails adds its message to Errors instead.
		/// </summary>
		public void PreView()
		{
			Errors.Clear();
			Console.WriteLine(Caption);
			foreach (string section in query.Split(';').Where(s => s.Trim().Length > 0))
			{
				string sql = parameters.Aggregate(section, (text, p) => text.Replace("{" + p.Key + "}", p.Value));
				try
				{
					using (var command = new SqliteCommand(sql, connection.Sqlite))
					using (SqliteDataReader reader = command.ExecuteReader())
					{
						var columns = Enumerable.Range(0, reader.FieldCount);
						var lines = new List<string> { string.Join("\t", columns.Select(reader.GetName)) };
						while (reader.Read())
						{
							lines.Add(string.Join("\t", columns.Select(i => Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture))));
						}
						lines.ForEach(Console.WriteLine);
					}
				}
				catch (SqliteException e)
				{
					Errors.Add(e.Message);
				}
			}
		}
	}
}
