/*
 * Adds a toolbar button and a registered command that open a surface-selection dialog, keeping at
 * most one form of each kind per plug-in instance. Toolbar buttons are added only while the server
 * product runs. The command is registered on Load and removed on Unload under the document's name.
 * The button and the command both go through ShowIntersectionReportDialog to ShowDialog, which
 * picks the web or the desktop form.
 */
using System;
using Autodesk.Map.IM.CommandRegistry.API;
using Autodesk.Map.IM.Config;
using Autodesk.Map.IM.Data;
using Autodesk.Map.IM.Forms;
using Autodesk.Map.IM.Forms.Events;
using Autodesk.Map.IM.Forms.Plugins;
using Autodesk.Map.IM.ImageResources;
using Autodesk.Map.IM.PlaneGeometry;
using Autodesk.Map.IM.Reports.SurfaceDefinition.Properties;
using Array = System.Array;

namespace Autodesk.Map.IM.Reports.SurfaceDefinition
{
	public class DocumentPlugIn : Autodesk.Map.IM.Forms.DocumentPlugIn
	{		
		/// <summary>
		/// Public table names. CommonSurfaceSelection builds its configuration query from
		/// TB_SURFACE_CONFIG_TABLE.
		/// </summary>
		public static string TB_SURFACE_DEF_TABLE = "TB_SURFACE_DEF";
		public static string TB_SURFACE_CONFIG_TABLE = "TB_SURFACE_CONFIG";
		/// <summary>
		/// Cached forms that ShowDialog reuses until they are disposed.
		/// </summary>
		internal SurfaceSelection FormSurfaceSelection = null;
        internal SurfaceSelectionWeb FormSurfaceSelectionWeb = null;

		public ToolBarButton ReportSurfaceDefToolBarButton = new ToolBarButton();


        public override void OnInitMenus(object sender, MenusEventArgs e)
        {
            base.OnInitMenus(sender, e);
        }
		public DocumentPlugIn()
		{
			this.InitToolBars += new ToolBarsEventHandler(DocumentPlugIn_InitToolBars);				
			this.Load += new EventHandler(Loading);
			this.Unload += new EventHandler(Unloading);
		}

		private void DocumentPlugIn_InitToolBars(object sender, ToolBarsEventArgs e)
		{
			// Outside the server product no button is added, so there the dialog opens only
			// through the registered command.
			if(ProductInfo.Product.Server != ProductInfo.CurrentlyRunning)
			{
				return;
			}
				
			// One button object is placed on the map view toolbar and, for the mobile viewer, also
			// on the web app toolbar, so a single Click handler serves both.
			this.ReportSurfaceDefToolBarButton.Click += new EventHandler(ReportSurfaceDefToolBarButton_Click);
			ToolBar tbMapView	= e.ToolBars.Item(DocumentToolbarType.MapView);								
			tbMapView.Buttons.Add(ReportSurfaceDefToolBarButton,"IntersectionReport",Resources.PolygonLineDefinition);

			if(ProductInfo.Product.Server == ProductInfo.CurrentlyRunning && this.Application.Web.WebViewerType == WebViewerType.MobileViewer)
			{
				ToolBar tbWeb = e.ToolBars.Item(DocumentToolbarType.WebApp);
				tbWeb.Buttons.Add(ReportSurfaceDefToolBarButton,"IntersectionReport",Resources.PolygonLineDefinition);
			}
		}

		/// <summary>
		/// The params signature fits the CommandExecute delegate, so the registry can pass any
		/// arguments; they are ignored.
		/// </summary>
		public void ShowIntersectionReportDialog(params object[] args)
		{
			ShowDialog(this.Document);
		}

		private void ReportSurfaceDefToolBarButton_Click(object sender, EventArgs e)
		{
			ShowIntersectionReportDialog();
		}
					
		/// <summary>
		/// Only one dialog per kind is kept for this plug-in's document; a closed or disposed form
		/// is rebuilt, otherwise the open one is shown again.
		/// </summary>
		private void ShowDialog(Document doc)
		{
			// The server product gets the web form and any other product gets the desktop form.
			if(ProductInfo.Product.Server == ProductInfo.CurrentlyRunning)
			{
				if(FormSurfaceSelectionWeb == null || FormSurfaceSelectionWeb.IsDisposed)
				{
					FormSurfaceSelectionWeb = new SurfaceSelectionWeb(doc);
				}
				FormSurfaceSelectionWeb.Show();
				return;
			}
			else
			{
				if(FormSurfaceSelection == null || FormSurfaceSelection.IsDisposed)
				{
					FormSurfaceSelection = new SurfaceSelection(doc);
				}
				FormSurfaceSelection.Show();
			}
		}

		private void Loading(object sender,EventArgs e)
		{			
			ICommandRegistry commandRegistry;
			commandRegistry = this.Document.ApplicationObject.Services.GetService(
				typeof(ICommandRegistry)) as ICommandRegistry;
			// A missing registry service throws rather than silently skipping registration.
			// Unloading does the same.
			if (commandRegistry == null)
				throw new InvalidOperationException("No CommandRegistry service found");
			commandRegistry.Register("TBLINEREPORTOPEN", this.Document.Name, 
				new CommandExecute(ShowIntersectionReportDialog));		
		}

		private void Unloading(object sender,EventArgs e)
		{			
			ICommandRegistry commandRegistry;
			commandRegistry = this.Document.ApplicationObject.Services.GetService(
				typeof(ICommandRegistry)) as ICommandRegistry;
			if (commandRegistry == null)
				throw new InvalidOperationException("No CommandRegistry service found");
			// Uses the same command name and document name as Loading, so the two calls must stay
			// in step.
			commandRegistry.Unregister("TBLINEREPORTOPEN",  this.Document.Name);			
		}
	

	}
}
