// Example host: stands in for the host application's start. It runs the given SQL scripts on the
// database, opens the connection, makes the application and a document with the map's selection,
// attaches the plug-in as the host does, opens its dialog and closes the document at the end.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Map.IM.CommandRegistry.API;
using Autodesk.Map.IM.Config;
using Autodesk.Map.IM.Data;
using Autodesk.Map.IM.Data.DAL.Queries;
using Autodesk.Map.IM.Data.Provider;
using Autodesk.Map.IM.Forms;
using Autodesk.Map.IM.Forms.Plugins;
using WinForms = System.Windows.Forms;

public class ExampleHost
{
	public Application Application { get; private set; }
	public Document Document { get; private set; }
	public Autodesk.Map.IM.Reports.SurfaceDefinition.DocumentPlugIn PlugIn { get; private set; }

	/// <summary>Usage: database [--server] [--select FID,FID...] [script.sql ...]</summary>
	public static ExampleHost Start(string[] args)
	{
		var selected = new List<long>();
		var scripts = new List<string>();
		ProductInfo.CurrentlyRunning = ProductInfo.Product.Desktop;
		for (int i = 1; i < args.Length; i++)
		{
			if (args[i] == "--server")
			{
				ProductInfo.CurrentlyRunning = ProductInfo.Product.Server;
			}
			else if (args[i] == "--select")
			{
				selected.AddRange(args[++i].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(long.Parse));
			}
			else
			{
				scripts.Add(args[i]);
			}
		}

		var connection = new TBConnection(args[0]);
		foreach (string script in scripts)
		{
			using (var command = new Command(File.ReadAllText(script), connection))
			{
				command.ExecuteNonQuery();
			}
		}
		var host = new ExampleHost { Application = new Application(), PlugIn = new Autodesk.Map.IM.Reports.SurfaceDefinition.DocumentPlugIn() };
		host.Document = new Document(Path.GetFileNameWithoutExtension(args[0]), host.Application, connection);
		host.Document.Map.Selection = SelectedFeatures(connection, selected);
		host.Document.Attach(host.PlugIn);
		return host;
	}

	/// <summary>The features of any class with the selected FIDs.</summary>
	private static FeatureList SelectedFeatures(TBConnection connection, List<long> fids)
	{
		var selection = new FeatureList();
		var classIds = new List<long>();
		using (var command = new Command("select ID from TB_FEATURE_CLASS", connection))
		using (DataReader reader = command.ExecuteReader())
		{
			while (reader.Read())
			{
				classIds.Add(Convert.ToInt64(reader["ID"]));
			}
		}
		foreach (long classId in classIds)
		{
			foreach (long fid in fids)
			{
				selection.AddRange(connection.FeatureClasses[classId].GetFeatures(new QField("FID") == fid, new OrderByExpression[0]));
			}
		}
		return selection;
	}

	/// <summary>As a user would: the registered command on the desktop, the toolbar button on the server.</summary>
	public void OpenDialog()
	{
		if (ProductInfo.CurrentlyRunning == ProductInfo.Product.Server)
		{
			Document.ToolBars.Item(DocumentToolbarType.MapView).Buttons["IntersectionReport"].PerformClick();
		}
		else
		{
			((CommandRegistryService)Application.Services.GetService(typeof(ICommandRegistry))).Run("TBLINEREPORTOPEN", Document.Name);
		}
	}

	[STAThread]
	public static int Main(string[] args)
	{
		if (args.Length == 0)
		{
			Console.Error.WriteLine("usage: ExampleHost.exe database [--server] [--select FID,FID...] [script.sql ...]");
			return 2;
		}
		ExampleHost host = Start(args);
		host.OpenDialog();
		WinForms.Form dialog = WinForms.Application.OpenForms.Cast<WinForms.Form>().LastOrDefault();
		if (dialog != null)
		{
			WinForms.Application.Run(dialog);
		}
		host.Document.Close();
		return 0;
	}
}
