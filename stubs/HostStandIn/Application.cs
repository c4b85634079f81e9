// Stand-in for the host application: the product, the application and its documents, plug-ins,
// toolbars, the command registry and the map. Messages and help go to standard output.
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;
using Autodesk.Map.IM.CommandRegistry.API;
using Autodesk.Map.IM.Data;
using Autodesk.Map.IM.Data.DAL.Queries;
using Autodesk.Map.IM.Forms.Events;
using Autodesk.Map.IM.Forms.Plugins;
using Autodesk.Map.IM.Forms.Report;
using Autodesk.Map.IM.Genuine;
using Autodesk.Map.IM.Graphic;
using Autodesk.Map.IM.Map;
using Autodesk.Map.IM.Services;

namespace Autodesk.Map.IM.Config
{
	public static class ProductInfo
	{
		public enum Product { Desktop, Server, Web, Aro }

		/// <summary>Set by the host; the desktop product unless it says otherwise.</summary>
		public static Product CurrentlyRunning { get; set; }

		public static string CurrentProductName { get { return "Example host (" + CurrentlyRunning + ")"; } }
	}

	public static class Product
	{
		public const ProductInfo.Product Desktop = ProductInfo.Product.Desktop;
		public const ProductInfo.Product Server = ProductInfo.Product.Server;
		public const ProductInfo.Product Web = ProductInfo.Product.Web;
		public const ProductInfo.Product Aro = ProductInfo.Product.Aro;
	}
}

namespace Autodesk.Map.IM.Forms
{
	public enum WebViewerType { Standard, MobileViewer }

	public class WebSettings
	{
		/// <summary>Not the mobile viewer unless the host sets it.</summary>
		public WebViewerType WebViewerType { get; set; }
	}

	public class Application
	{
		public Application()
		{
			Services = new ServiceContainer(ServiceRegistry.GlobalServices);
			Services.AddService(typeof(ICommandRegistry), new CommandRegistryService());
			Web = new WebSettings();
			BinDirectory = AppDomain.CurrentDomain.BaseDirectory;
		}

		public ServiceContainer Services { get; private set; }
		public WebSettings Web { get; private set; }
		public string BinDirectory { get; private set; }

		public event EventHandler WorkspaceClosed;
		public event EventHandler EditModeChanged;

		public void MessageBox(string text, string caption)
		{
			Console.WriteLine(caption + ": " + text);
		}

		public void ShowHelp(string topic)
		{
			Console.WriteLine("Help: " + topic);
		}

		/// <summary>Stands for the user's pick in the map: the handler is called at once.</summary>
		public void Interaction(InteractionEventHandler handler, object data)
		{
			handler(this, new InteractionEventArgs(data));
		}

		/// <summary>Calls the handler after the interaction, which here has ended already.</summary>
		public void Continue(InteractionEventHandler handler, object data)
		{
			Interaction(handler, data);
		}

		public void CloseWorkspace()
		{
			if (WorkspaceClosed != null)
			{
				WorkspaceClosed(this, EventArgs.Empty);
			}
		}

		public void ChangeEditMode()
		{
			if (EditModeChanged != null)
			{
				EditModeChanged(this, EventArgs.Empty);
			}
		}
	}

	public class Document
	{
		private readonly List<DocumentPlugIn> plugIns = new List<DocumentPlugIn>();

		public Document(string name, Application application, TBConnection connection)
		{
			Name = name;
			ApplicationObject = application;
			Connection = connection;
			Map = new MapView();
			ReportEngine = new ReportEngineBase(connection);
			ToolBars = new ToolBars();
		}

		public string Name { get; private set; }
		public Application ApplicationObject { get; private set; }
		public TBConnection Connection { get; private set; }
		public MapView Map { get; private set; }
		public ReportEngineBase ReportEngine { get; private set; }
		public ToolBars ToolBars { get; private set; }

		/// <summary>Attaches a plug-in as the host does: toolbars first, then Load.</summary>
		public void Attach(DocumentPlugIn plugIn)
		{
			plugIns.Add(plugIn);
			plugIn.Attach(this);
		}

		/// <summary>Closes the workspace, then unloads the plug-ins.</summary>
		public void Close()
		{
			ApplicationObject.CloseWorkspace();
			plugIns.ForEach(plugIn => plugIn.Unattach());
		}
	}

	public class DocumentPlugIn
	{
		public event ToolBarsEventHandler InitToolBars;
		public event EventHandler Load;
		public event EventHandler Unload;

		public Document Document { get; private set; }
		public Application Application { get; private set; }

		/// <summary>Menus are not initialised by the example host; a plug-in's override may still call the base.</summary>
		public virtual void OnInitMenus(object sender, MenusEventArgs e)
		{
		}

		internal void Attach(Document document)
		{
			Document = document;
			Application = document.ApplicationObject;
			if (InitToolBars != null)
			{
				InitToolBars(this, new ToolBarsEventArgs(document.ToolBars));
			}
			if (Load != null)
			{
				Load(this, EventArgs.Empty);
			}
		}

		internal void Unattach()
		{
			if (Unload != null)
			{
				Unload(this, EventArgs.Empty);
			}
		}
	}

	public class Button : System.Windows.Forms.Button
	{
	}

	public class Label : System.Windows.Forms.Label
	{
	}

	public class CheckBox : System.Windows.Forms.CheckBox
	{
	}

	/// <summary>A WinForms combo box whose Items also give the item the user picked.</summary>
	public class ComboBox : System.Windows.Forms.ComboBox
	{
		public ComboBox()
		{
			Items = new ItemCollection(this);
		}

		public new ItemCollection Items { get; private set; }

		public class ItemCollection
		{
			private readonly ComboBox owner;

			internal ItemCollection(ComboBox owner)
			{
				this.owner = owner;
			}

			public int Count { get { return ((System.Windows.Forms.ComboBox)owner).Items.Count; } }
			public object SelectedItem { get { return owner.SelectedItem; } }

			public int Add(object item)
			{
				return ((System.Windows.Forms.ComboBox)owner).Items.Add(item);
			}
		}
	}
}

namespace Autodesk.Map.IM.Forms.Events
{
	public class MenusEventArgs : EventArgs
	{
	}

	public class ToolBarsEventArgs : EventArgs
	{
		public ToolBarsEventArgs(ToolBars toolBars)
		{
			ToolBars = toolBars;
		}

		public ToolBars ToolBars { get; private set; }
	}

	public delegate void ToolBarsEventHandler(object sender, ToolBarsEventArgs e);
}

namespace Autodesk.Map.IM.Forms.Plugins
{
	public enum DocumentToolbarType { MapView, WebApp }

	/// <summary>The document's toolbars by type.</summary>
	public class ToolBars
	{
		private readonly Dictionary<DocumentToolbarType, ToolBar> toolBars = new Dictionary<DocumentToolbarType, ToolBar>();

		public ToolBar Item(DocumentToolbarType type)
		{
			ToolBar toolBar;
			if (!toolBars.TryGetValue(type, out toolBar))
			{
				toolBars[type] = toolBar = new ToolBar();
			}
			return toolBar;
		}
	}

	public class ToolBar
	{
		public ToolBar()
		{
			Buttons = new ToolBarButtons();
		}

		public ToolBarButtons Buttons { get; private set; }
	}

	/// <summary>The buttons of a toolbar, each kept under its key.</summary>
	public class ToolBarButtons : Dictionary<string, ToolBarButton>
	{
		public void Add(ToolBarButton button, string key, string text)
		{
			button.Text = text;
			this[key] = button;
		}
	}

	public class ToolBarButton
	{
		public event EventHandler Click;

		public string Text { get; set; }

		/// <summary>The host's click on the button.</summary>
		public void PerformClick()
		{
			if (Click != null)
			{
				Click(this, EventArgs.Empty);
			}
		}
	}
}

namespace Autodesk.Map.IM.Forms.Base
{
	/// <summary>The host's web form, here a WinForms form whose controls stand top to bottom in the order they are added.</summary>
	public class ApplicationForm : Form
	{
		private int nextTop = 8;

		public ApplicationForm(Application application)
		{
			Application = application;
		}

		public Application Application { get; private set; }
		public string ContainerName { get; set; }

		protected override void OnControlAdded(ControlEventArgs e)
		{
			base.OnControlAdded(e);
			e.Control.SetBounds(8, nextTop, 260, e.Control.Height);
			nextTop += e.Control.Height + 6;
			ClientSize = new Size(276, nextTop + 2);
		}
	}
}

namespace Autodesk.Map.IM.Genuine
{
	public class InteractionEventArgs : EventArgs
	{
		public InteractionEventArgs(object data)
		{
			Data = data;
		}

		public object Data { get; private set; }
	}

	public delegate void InteractionEventHandler(object sender, InteractionEventArgs e);
}

namespace Autodesk.Map.IM.CommandRegistry.API
{
	public delegate void CommandExecute(params object[] args);

	public interface ICommandRegistry
	{
		void Register(string command, string documentName, CommandExecute execute);

		void Unregister(string command, string documentName);
	}

	/// <summary>The application's command registry: commands per document name, run by the host.</summary>
	public class CommandRegistryService : ICommandRegistry
	{
		private readonly Dictionary<string, CommandExecute> commands = new Dictionary<string, CommandExecute>();

		public void Register(string command, string documentName, CommandExecute execute)
		{
			commands[command + "@" + documentName] = execute;
		}

		public void Unregister(string command, string documentName)
		{
			commands.Remove(command + "@" + documentName);
		}

		public void Run(string command, string documentName, params object[] args)
		{
			CommandExecute execute;
			if (commands.TryGetValue(command + "@" + documentName, out execute))
			{
				execute(args);
			}
			else
			{
				Console.WriteLine("Command " + command + " is not registered for " + documentName);
			}
		}
	}
}

namespace Autodesk.Map.IM.ImageResources
{
	public static class Desktop
	{
		public enum IconNames { Desktop, Web }

		public static class Icons
		{
			/// <summary>A blank placeholder icon for every window.</summary>
			public static Icon GetWindowIcon(IconNames name)
			{
				using (var stream = typeof(Desktop).Assembly.GetManifestResourceStream("HostStandIn.blank.ico"))
				{
					return new Icon(stream);
				}
			}
		}
	}
}

namespace Autodesk.Map.IM.FeatureSearch
{
	/// <summary>One text box in which the user types a geometry in the stand-in's GEOM text form.</summary>
	public class FeatureSearchControl : UserControl
	{
		private readonly TextBox geometryText = new TextBox { Dock = DockStyle.Fill };

		public FeatureSearchControl(bool readOnly)
		{
			geometryText.ReadOnly = readOnly;
			Controls.Add(geometryText);
		}

		public TBConnection Connection { get; set; }
		public string WorkingDirectory { get; set; }

		/// <summary>The typed geometry; null while the box is empty.</summary>
		public Geometry SelectedGeometry
		{
			get { return GeometryText.Parse(geometryText.Text); }
			set { geometryText.Text = value == null ? "" : GeometryText.Format(value); }
		}
	}
}

namespace Autodesk.Map.IM.Map
{
	public class MapView
	{
		/// <summary>The features selected in the map; null until the host gives the document a map.</summary>
		public FeatureList Selection { get; set; }

		public bool IsConnected(bool connect)
		{
			return Selection != null;
		}

		public FeatureList GetFeatures()
		{
			var features = new FeatureList();
			features.AddRange(Selection);
			return features;
		}

		/// <summary>The class's features that interact with any selected feature.</summary>
		public FeatureList GetGeometricRelatedFeatures(FeatureClass featureClass)
		{
			var features = new FeatureList();
			foreach (Feature selected in Selection)
			{
				foreach (Feature feature in featureClass.GetFeatures(Condition.AnyInteract(new QField("GEOM"), selected.Geometry), new OrderByExpression[0]))
				{
					if (!features.Exists(f => f.FID == feature.FID))
					{
						features.Add(feature);
					}
				}
			}
			return features;
		}
	}
}
