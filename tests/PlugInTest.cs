using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Map.IM.Data;
using Autodesk.Map.IM.Data.Provider;
using Autodesk.Map.IM.Reports.SurfaceDefinition;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Shared setup: databases made from the host's and the plug-in's schemas, the example host's
/// start, standard output captured, and every dialog closed afterwards.
/// </summary>
public abstract class PlugInTest : IDisposable
{
	private readonly TextWriter console = Console.Out;
	protected readonly StringWriter Output = new StringWriter();
	protected ExampleHost Host;

	protected PlugInTest()
	{
		Console.SetOut(Output);
	}

	protected static string FileBeside(string name)
	{
		return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
	}

	/// <summary>A fresh database from both schemas and the example data, started as the example host starts.</summary>
	protected ExampleHost StartHost(params string[] options)
	{
		var args = new List<string> { NewDatabase() };
		args.AddRange(options);
		args.AddRange(new[] { "host-schema.sql", "SurfaceDefinition.sql", "example-data.sql" }.Select(FileBeside));
		return Host = ExampleHost.Start(args.ToArray());
	}

	/// <summary>A fresh database from both schemas and the given SQL.</summary>
	protected static TBConnection NewConnection(string sql)
	{
		var connection = new TBConnection(NewDatabase());
		Execute(connection, File.ReadAllText(FileBeside("host-schema.sql")) + File.ReadAllText(FileBeside("SurfaceDefinition.sql")) + sql);
		return connection;
	}

	private static string NewDatabase()
	{
		string file = Path.GetTempFileName();
		File.Delete(file);
		return file;
	}

	protected static void Execute(TBConnection connection, string sql)
	{
		using (var command = new Command(sql, connection))
		{
			command.ExecuteNonQuery();
		}
	}

	protected static List<object[]> Rows(TBConnection connection, string sql, params string[] columns)
	{
		var rows = new List<object[]>();
		using (var command = new Command(sql, connection))
		using (DataReader reader = command.ExecuteReader())
		{
			while (reader.Read())
			{
				rows.Add(columns.Select(c => reader[c]).ToArray());
			}
		}
		return rows;
	}

	protected static T Control<T>(object form, string field)
	{
		return (T)form.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
	}

	protected static string[] Items(object form, string combo)
	{
		return Control<System.Windows.Forms.ComboBox>(form, combo).Items.Cast<object>().Select(item => item.ToString()).ToArray();
	}

	/// <summary>Picks the item with this text as a user would; null leaves the box as it is.</summary>
	protected static void Pick(object form, string combo, string text)
	{
		var box = Control<System.Windows.Forms.ComboBox>(form, combo);
		if (text != null)
		{
			box.SelectedIndex = box.FindStringExact(text);
		}
	}

	protected static void Click(object form, string button)
	{
		Control<System.Windows.Forms.Button>(form, button).PerformClick();
	}

	protected static long[] Surfaces(TBConnection connection, string where)
	{
		return Rows(connection, "select distinct FID_SURFACE from TB_SURFACE_DEF where " + where + " order by 1", "FID_SURFACE")
			.Select(row => (long)row[0]).ToArray();
	}

	/// <summary>The FID_SURFACE values of the rows that the report preview wrote.</summary>
	protected List<long> ReportedSurfaces()
	{
		long fid = 0;
		return Output.ToString().Split('\n').Select(line => line.Split('\t'))
			.Where(cells => cells.Length == 9 && long.TryParse(cells[0], out fid)).Select(cells => long.Parse(cells[0]))
			.Distinct().OrderBy(f => f).ToList();
	}

	public void Dispose()
	{
		if (Host != null)
		{
			foreach (System.Windows.Forms.Form form in new System.Windows.Forms.Form[] { Host.PlugIn.FormSurfaceSelection, Host.PlugIn.FormSurfaceSelectionWeb })
			{
				if (form != null && !form.IsDisposed)
				{
					form.Close();
				}
			}
			Host.Document.Close();
		}
		Console.SetOut(console);
	}
}
