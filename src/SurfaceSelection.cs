/*
 * Shows a dialog where the user picks a configured line or polygon feature class, an optional job
 * and a report. It then recalculates surface definitions for the matching features and previews
 * the report filtered to their FIDs. On load, LoadCombos fills the class, job and report lists,
 * and LoadPositionFinder gives the geometry search control its connection. btnSelectSurface_Click
 * gathers features from one of three places: the chosen job's perimeter, the geometry picked in
 * the search control, or the map. For each feature of the chosen class it deletes the stored
 * definition rows and recalculates them. The form closes itself when the workspace closes or edit
 * mode changes, detaching its application handlers first.
 */
using Autodesk.Map.IM.Config;
using Autodesk.Map.IM.Data;
using Autodesk.Map.IM.Forms;
using Autodesk.Map.IM.Forms.Report;
using System.Linq;

namespace Autodesk.Map.IM.Reports.SurfaceDefinition
{
	public class SurfaceSelection : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox cmbLines;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox cmbJob;
		private System.Windows.Forms.Button btnSelectSurface;
		private System.Windows.Forms.CheckBox chbReversePoints;
		private Autodesk.Map.IM.FeatureSearch.FeatureSearchControl ggPFCSurface;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.ComboBox cmbReport;
		private System.Windows.Forms.Button btnHelp;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Document passed to the constructor; every query, the report engine, the help call and
		/// the application services go through it, and RegisterEvents attaches handlers to its
		/// application object.
		/// </summary>
		private Document mDoc;
		/// <summary>
		/// Combo entry pairing a report's name, which is passed to the report engine, with the
		/// caption the list displays through ToString.
		/// </summary>
		private class cmbItemReport
		{
			private readonly string reportName;
			private readonly string reportCaption;
			public cmbItemReport(string reportName, string reportCaption)
			{
				this.reportName = reportName;
				this.reportCaption = reportCaption;
			}

			public string ReportName
			{
				get { return reportName; }
			}

			public string ReportCaption
			{
				get { return reportCaption; }
			}

			public override string ToString()
			{
				return reportCaption;
			}
		}

		/// <summary>
		/// Combo entry for one row of the surface configuration table: the configured name shown in
		/// the list and the feature class ID used later to look the class up on the connection.
		/// </summary>
		private class cmbItemLine
		{
			private long _fClassID;
			private string _name = "";

			public cmbItemLine(string name, long f_Class_id)
			{
				_fClassID = f_Class_id;
				this._name = name;
			}

			public long FClassID
			{
				get
				{
					return _fClassID;
				}
			}

			public string ConfigName
			{
				get
				{
					return this._name;
				}
			}
			public override string ToString()
			{
				return this._name;
			}
		}

		/// <summary>
		/// InitializeComponent must run before cmbJob is touched; the combos themselves are filled
		/// later by the Load handler, not here.
		/// </summary>
		public SurfaceSelection(Document document)
		{
			this.InitializeComponent();
			this.mDoc = document;

			if (ProductInfo.CurrentlyRunning == Product.Web)
			{
				this.Icon = ImageResources.Desktop.Icons.GetWindowIcon(ImageResources.Desktop.IconNames.Web);
			}
			else
			{
				this.Icon = ImageResources.Desktop.Icons.GetWindowIcon(ImageResources.Desktop.IconNames.Desktop);
			}

			// With no job support the job combo is disabled, and btnSelectSurface_Click also
			// checks SupportsJobs, so a selected job is ignored in that case.
			if (!this.mDoc.Connection.SupportsJobs)
			{
				cmbJob.Enabled = false;
			}
			// Handlers attached here are detached by DeregisterEvents when the form closes or the
			// application forces it to close.
			this.RegisterEvents();
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SurfaceSelection));
			this.label1 = new System.Windows.Forms.Label();
			this.cmbLines = new System.Windows.Forms.ComboBox();
			this.btnCancel = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.cmbJob = new System.Windows.Forms.ComboBox();
			this.btnSelectSurface = new System.Windows.Forms.Button();
			this.chbReversePoints = new System.Windows.Forms.CheckBox();
			this.ggPFCSurface = new Autodesk.Map.IM.FeatureSearch.FeatureSearchControl(false);
			this.label3 = new System.Windows.Forms.Label();
			this.cmbReport = new System.Windows.Forms.ComboBox();
			this.label4 = new System.Windows.Forms.Label();
			this.btnHelp = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// cmbLines
			// 
			this.cmbLines.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this.cmbLines, "cmbLines");
			this.cmbLines.Name = "cmbLines";
			// 
			// btnCancel
			// 
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click_1);
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// cmbJob
			// 
			this.cmbJob.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this.cmbJob, "cmbJob");
			this.cmbJob.Name = "cmbJob";
			// 
			// btnSelectSurface
			// 
			resources.ApplyResources(this.btnSelectSurface, "btnSelectSurface");
			this.btnSelectSurface.Name = "btnSelectSurface";
			this.btnSelectSurface.Click += new System.EventHandler(this.btnSelectSurface_Click);
			// 
			// chbReversePoints
			// 
			resources.ApplyResources(this.chbReversePoints, "chbReversePoints");
			this.chbReversePoints.Name = "chbReversePoints";
			// 
			// ggPFCSurface
			// 
			this.ggPFCSurface.Connection = null;
			resources.ApplyResources(this.ggPFCSurface, "ggPFCSurface");
			this.ggPFCSurface.Name = "ggPFCSurface";
			this.ggPFCSurface.SelectedGeometry = null;
			this.ggPFCSurface.WorkingDirectory = "";
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// cmbReport
			// 
			this.cmbReport.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this.cmbReport, "cmbReport");
			this.cmbReport.Name = "cmbReport";
			// 
			// label4
			// 
			resources.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			// 
			// btnHelp
			// 
			resources.ApplyResources(this.btnHelp, "btnHelp");
			this.btnHelp.Name = "btnHelp";
			this.btnHelp.UseVisualStyleBackColor = true;
			this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
			// 
			// SurfaceSelection
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.btnHelp);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.cmbReport);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.ggPFCSurface);
			this.Controls.Add(this.chbReversePoints);
			this.Controls.Add(this.btnSelectSurface);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.cmbJob);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.cmbLines);
			this.Controls.Add(this.label1);
			this.MaximizeBox = false;
			this.Name = "SurfaceSelection";
			this.Load += new System.EventHandler(this.SurfaceSelection_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>
		/// Builds the feature list in one of three ways and recalculates a surface definition for
		/// each feature of the chosen class. It then optionally previews the chosen report for the
		/// processed FIDs. Early returns before the deletes leave the form open with the database
		/// untouched.
		/// </summary>
		private void btnSelectSurface_Click(object sender, System.EventArgs e)
		{
			FeatureList surfaceFeaturesSelected = new FeatureList();
			Autodesk.Map.IM.Data.Jobs3.Job job = null;
			System.String lineName = "";
			long fClassIDLine = 0;
			// A closed connection ends the dialog without doing any work.
			if (!this.mDoc.Connection.IsOpen)
			{
				this.Close();
				return;
			}

			if (cmbLines.SelectedItem != null)
			{
				lineName = ((cmbItemLine)this.cmbLines.SelectedItem).ConfigName;
				fClassIDLine = ((cmbItemLine)this.cmbLines.SelectedItem).FClassID;
			}
			else return;

			if (cmbJob.SelectedItem != null && this.mDoc.Connection.SupportsJobs)
			{
				job = (Autodesk.Map.IM.Data.Jobs3.Job)this.cmbJob.SelectedItem;
			}

			// A false result stops here, before any rows are deleted; the static
			// mArrayPointFeatureClasses of the same helper is passed to both surface calculators
			// below.
			if (!CommonSurfaceSelection.GetPointFeatureClasses(lineName, this.mDoc))
			{
				return;
			}
			// The ID comes from the configuration table, so a null result means the configuration
			// names a class the connection does not define.
			FeatureClass fLine = this.mDoc.Connection.FeatureClasses[fClassIDLine];
			if (fLine == null)
			{
				System.Windows.Forms.MessageBox.Show(string.Format(Properties.Resources.NoFeatureClassDefined, fClassIDLine)
					, ProductInfo.CurrentProductName);
				return;
			}
			// Only polygon and line string feature classes are supported
			if (fLine.Type != FeatureClassType.Polygon && fLine.Type != FeatureClassType.LineString)
			{
				System.Windows.Forms.MessageBox.Show(Properties.Resources.WrongFeatureClassType, ProductInfo.CurrentProductName);
				return;
			}

			// A perimeter is only fetched when a job is selected and the class is job enabled;
			// otherwise the selection falls through to the search control or the map.
			Autodesk.Map.IM.Data.Jobs3.JobPerimeter jobPerimeter = null;

			if (job != null && fLine.IsJobEnabled)
			{
				jobPerimeter = job.GetJobPerimeter(fLine.PerimeterFeatureClass);
			}
			if (jobPerimeter != null)
			{
				if (fLine.Dimensions == 2)
				{
					// Two-dimensional classes are queried directly by joining the feature table
					// with TB_JOB_PERIMETER, keeping features whose GEOM lies inside the perimeter
					// row with this perimeter's ID. Other dimensions use the spatial query service
					// with the class's job buffer and the job ID.
					Autodesk.Map.IM.Data.DAL.Queries.QTable featureTable = new Autodesk.Map.IM.Data.DAL.Queries.QTable(fLine, "f");
					Autodesk.Map.IM.Data.DAL.Queries.QTable perimeterTable = new Autodesk.Map.IM.Data.DAL.Queries.QTable("TB_JOB_PERIMETER", "p");
					foreach (Feature feature in fLine.GetFeatures(featureTable, new Autodesk.Map.IM.Data.DAL.Queries.Support.AbstractQueryTable[] { perimeterTable },
							Autodesk.Map.IM.Data.DAL.Queries.Condition.Inside(
							new Autodesk.Map.IM.Data.DAL.Queries.QField(featureTable, "GEOM"),
							new Autodesk.Map.IM.Data.DAL.Queries.QField(perimeterTable, "GEOM")) &
						(new Autodesk.Map.IM.Data.DAL.Queries.QField(perimeterTable, "ID") == jobPerimeter.ID),
						new Autodesk.Map.IM.Data.DAL.Queries.OrderByExpression[] { }))
					{
						surfaceFeaturesSelected.Add(feature);
					}
				}
				else
				{
					Autodesk.Map.IM.Data.SpatialQueryService.ISpatialQueryService spatialQueryService =
						this.mDoc.ApplicationObject.Services.GetService(
							  typeof(Autodesk.Map.IM.Data.SpatialQueryService.ISpatialQueryService)) as Autodesk.Map.IM.Data.SpatialQueryService.ISpatialQueryService;
					surfaceFeaturesSelected.AddRange(spatialQueryService.GetFeaturesInsideJobPerimeter(fLine, "",
						   fLine.JobBuffer, job.ID, false));
				}
			}
			else
			{
				// With no geometry picked, features come from the map; if IsConnected(true) is
				// false the method returns with nothing changed. Line string classes take features
				// geometrically related to fLine, and polygon classes take the map's features.
				if (ggPFCSurface.SelectedGeometry == null)
				{
					if (!this.mDoc.Map.IsConnected(true))
					{
						return;
					}
					if (fLine.Type == FeatureClassType.LineString)
					{
						surfaceFeaturesSelected = this.mDoc.Map.GetGeometricRelatedFeatures(fLine);
					}
					else
					{
						surfaceFeaturesSelected = this.mDoc.Map.GetFeatures();
					}
				}
				else if (ggPFCSurface.SelectedGeometry is Autodesk.Map.IM.Graphic.Polygon)
				{
					if (fLine.Dimensions == 2)
					{
						Autodesk.Map.IM.Data.DAL.Queries.QField geomField = new Autodesk.Map.IM.Data.DAL.Queries.QField("GEOM");
						Autodesk.Map.IM.Graphic.Geometry geometry = ggPFCSurface.SelectedGeometry;
						Autodesk.Map.IM.Data.Spatial_Mask.Struct mask = new Autodesk.Map.IM.Data.Spatial_Mask.Struct();
						mask.Inside = true;
						mask.Equal = true;
						mask.CoveredBy = true;
						mask.On = true;
						foreach (Feature feature in fLine.GetFeatures(Autodesk.Map.IM.Data.DAL.Queries.Condition.SpatialRelates(geomField, geometry, mask), new Autodesk.Map.IM.Data.DAL.Queries.OrderByExpression[] { }))
						{
							surfaceFeaturesSelected.Add(feature);
						}
					}
					else
					{
						Autodesk.Map.IM.Data.SpatialQueryService.ISpatialQueryService spatialQueryService =
							this.mDoc.ApplicationObject.Services.GetService(
								  typeof(Autodesk.Map.IM.Data.SpatialQueryService.ISpatialQueryService)) as Autodesk.Map.IM.Data.SpatialQueryService.ISpatialQueryService;
						Autodesk.Map.IM.Data.Spatial_Mask.Struct mask = new Autodesk.Map.IM.Data.Spatial_Mask.Struct();
						mask.Inside = true;
						mask.Equal = true;
						mask.CoveredBy = true;
						mask.On = true;
						Autodesk.Map.IM.Data.SpatialQueryService.SdoRelateParameter parameter =
							new Autodesk.Map.IM.Data.SpatialQueryService.SdoRelateParameter(
							   mask,
								  double.NaN,
								  double.NaN,
								  "WINDOW"
							   );
						surfaceFeaturesSelected.AddRange(spatialQueryService.GetFeatures(fLine, ggPFCSurface.SelectedGeometry, parameter));
					}
				}
				else if (ggPFCSurface.SelectedGeometry is Autodesk.Map.IM.Graphic.Point)
				{
					if (fLine.Dimensions == 2)
					{
						foreach (Feature feature in fLine.GetFeatures(Autodesk.Map.IM.Data.DAL.Queries.Condition.AnyInteract(new Autodesk.Map.IM.Data.DAL.Queries.QField("GEOM"), ggPFCSurface.SelectedGeometry), new Autodesk.Map.IM.Data.DAL.Queries.OrderByExpression[] { }))
						{
							surfaceFeaturesSelected.Add(feature);
						}
					}
					else
					{
						Autodesk.Map.IM.Data.SpatialQueryService.ISpatialQueryService spatialQueryService =
							this.mDoc.ApplicationObject.Services.GetService(
								  typeof(Autodesk.Map.IM.Data.SpatialQueryService.ISpatialQueryService)) as Autodesk.Map.IM.Data.SpatialQueryService.ISpatialQueryService;
						Autodesk.Map.IM.Data.Spatial_Mask.Struct mask = new Autodesk.Map.IM.Data.Spatial_Mask.Struct();
						mask.AnyInteract = true;
						Autodesk.Map.IM.Data.SpatialQueryService.SdoRelateParameter parameter =
							new Autodesk.Map.IM.Data.SpatialQueryService.SdoRelateParameter(
							   mask,
								  double.NaN,
								  double.NaN,
								  "WINDOW"
							   );
						surfaceFeaturesSelected.AddRange(spatialQueryService.GetFeatures(fLine, ggPFCSurface.SelectedGeometry, parameter));
					}
				}
			}
			// Collects comma-terminated FIDs of processed features; FIDs 12 and 40 give "12,40,",
			// which is trimmed to "12,40" for the report filter.
			System.String FIDString = "";
			if (surfaceFeaturesSelected != null)
			{
				foreach (Feature rowLine in surfaceFeaturesSelected)
				{
					// The map paths can return features of other classes, so only features with a
					// geometry that belong to fLine are processed.
					if (rowLine.Geometry != null && rowLine.FeatureClass != null && rowLine.FeatureClass.Equals(fLine))
					{
						FIDString = FIDString + rowLine.FID.ToString() + ",";

						// Existing rows for this feature in the surface definition table are
						// removed before its surface is recalculated.
						using (Autodesk.Map.IM.Data.Provider.Command deleteCommand = new Autodesk.Map.IM.Data.Provider.Command(
							"delete from " + DocumentPlugIn.TB_SURFACE_DEF_TABLE + " where fid_surface = " + rowLine.FID.ToString(),
							this.mDoc.Connection))
						{
							deleteCommand.ExecuteNonQuery();
						}

						// Polygon geometry goes to SurfaceDef with the polygon itself, line
						// strings go to SurfaceDefLineString, and both receive the reverse-points
						// choice.
						if (rowLine.Geometry is Autodesk.Map.IM.Graphic.Polygon)
						{
							SurfaceDef cSurface = new SurfaceDef(mDoc.Connection, rowLine, 
								CommonSurfaceSelection.mArrayPointFeatureClasses,
								(Autodesk.Map.IM.Graphic.Polygon)rowLine.Geometry,
								chbReversePoints.Checked);
							cSurface.CalculateSurface();
						}
						else if (rowLine.Geometry is Autodesk.Map.IM.Graphic.LineString)
						{
							SurfaceDefLineString cSurface = new SurfaceDefLineString(mDoc.Connection, rowLine,
								CommonSurfaceSelection.mArrayPointFeatureClasses,
								chbReversePoints.Checked);
							cSurface.CalculateLine();
						}
					}
				}
			}
			this.Close();

			// With no report selected nothing more happens. With a report selected but no
			// processed features, a message is shown instead of the preview.
			if (cmbReport.SelectedItem != null)
			{
				if (FIDString.Length > 0)
				{
					string ReportName = ((cmbItemReport)this.cmbReport.SelectedItem).ReportName;
					// The report is filtered on FID_SURFACE against the collected list, for
					// example "(FID_SURFACE in (12,40))".
					mDoc.ReportEngine.PreView(ReportName, "FILTER", "(FID_SURFACE in (" + FIDString.TrimEnd(new char[] { ',' }) + "))");
					return;
				}
				System.Windows.Forms.MessageBox.Show(Properties.Resources.NoFeaturesSelected, Properties.Resources.PolygonLineDefinition);
			}
		}

		/// <summary>
		/// Fills the class combo from the surface configuration table, then the job combo, then the
		/// reports of category SURFACE_DEFINITION sorted by caption. The first entry of each list
		/// is preselected.
		/// </summary>
		private void LoadCombos()
		{
			System.String SQLString = "select f_class_id, name from " + DocumentPlugIn.TB_SURFACE_CONFIG_TABLE;
			using (Autodesk.Map.IM.Data.Provider.Command command = new Autodesk.Map.IM.Data.Provider.Command(SQLString, this.mDoc.Connection))
			{
				using (Autodesk.Map.IM.Data.Provider.DataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						this.cmbLines.Items.Add(new cmbItemLine(reader["Name"].ToString(), System.Convert.ToInt64(reader["f_class_id"])));
					}
				}
			}

			if (this.cmbLines.Items.Count > 0)
			{
				this.cmbLines.SelectedIndex = 0;
			}
			this.LoadJobs();	

			Autodesk.Map.IM.Forms.Report.Reports surfaceReports = this.mDoc.ReportEngine.Reports("SURFACE_DEFINITION");
			System.Collections.Generic.List<cmbItemReport> lstCmbItemReport = surfaceReports.Cast<Autodesk.Map.IM.Forms.Report.Report>().Select(report => new cmbItemReport(report.Name, report.Caption)).ToList();
			lstCmbItemReport.Sort((r1,r2) => r1.ReportCaption.CompareTo(r2.ReportCaption));
			this.cmbReport.Items.AddRange(lstCmbItemReport.ToArray());

			if (this.cmbReport.Items.Count > 0)
			{
				this.cmbReport.SelectedIndex = 0;
			}
			// An empty class or report list disables the run button, so btnSelectSurface_Click
			// cannot run without a class and a report to pick.
			if (this.cmbLines.Items.Count == 0 || this.cmbReport.Items.Count == 0)
			{
				this.btnSelectSurface.Enabled = false;
			}
		}

		/// <summary>
		/// The search control is created with a null connection and a blank working directory, so
		/// it cannot search until this sets both from the document.
		/// </summary>
		private void LoadPositionFinder()
		{
			ggPFCSurface.Connection = this.mDoc.Connection;
			ggPFCSurface.WorkingDirectory = this.mDoc.ApplicationObject.BinDirectory;
		}

		/// <summary>
		/// The job with ID 1 is added first and selected when the connection has it. Then each job
		/// not in a final state is added, and the connection's currently selected job becomes the
		/// selection when it is among them.
		/// </summary>
		private void LoadJobs()
		{
			System.Collections.IDictionary jobsNotInFinalState = new System.Collections.Hashtable();
			this.GetJobsNotInFinalState(jobsNotInFinalState);
			if (this.mDoc.Connection.Jobs.Contains(1L))
			{
				Autodesk.Map.IM.Data.Jobs3.Job generalJob = this.mDoc.Connection.Jobs[1L];
				this.cmbJob.Items.Add(generalJob);
				this.cmbJob.SelectedIndex = 0;
			}
			foreach (Autodesk.Map.IM.Data.Jobs3.Job job in this.mDoc.Connection.Jobs)
			{
				if (jobsNotInFinalState.Contains(job.ID))
				{
					int num = this.cmbJob.Items.Add(job);
					if (job == this.mDoc.Connection.Jobs.Selected)
					{
						this.cmbJob.SelectedIndex = num;
					}
				}
			}
		}

		/// <summary>
		/// Fills the dictionary keyed by job ID so LoadJobs can test membership; if an ID repeats,
		/// the first job with that ID is kept.
		/// </summary>
		private void GetJobsNotInFinalState(System.Collections.IDictionary jobsNotInFinalState)
		{
			foreach (Autodesk.Map.IM.Data.Jobs3.Job current in this.mDoc.Connection.Jobs.GetJobsNotInFinalState())
			{
				if (!jobsNotInFinalState.Contains(current.ID))
				{
					jobsNotInFinalState.Add(current.ID, current);
				}
			}
		}

		/// <summary>
		/// FormClosing is always attached; the application events are attached only when the
		/// document and its application object exist.
		/// </summary>
		private void RegisterEvents()
		{
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SurfaceSelection_FormClosing);

			if (this.mDoc == null || this.mDoc.ApplicationObject == null)
			{
				return;
			}

			this.mDoc.ApplicationObject.WorkspaceClosed += new System.EventHandler(this.Application_WorkspaceClosed);
			this.mDoc.ApplicationObject.EditModeChanged += new System.EventHandler(this.Application_EditModeChanged);
		}

		/// <summary>
		/// This can run twice, from a workspace or edit-mode handler and then from FormClosing;
		/// removing a handler that is no longer attached does nothing in .NET.
		/// </summary>
		private void DeregisterEvents()
		{
			this.FormClosing -= new System.Windows.Forms.FormClosingEventHandler(this.SurfaceSelection_FormClosing);

			if (this.mDoc == null || this.mDoc.ApplicationObject == null)
			{
				return;
			}

			this.mDoc.ApplicationObject.WorkspaceClosed -= new System.EventHandler(this.Application_WorkspaceClosed);
			this.mDoc.ApplicationObject.EditModeChanged -= new System.EventHandler(this.Application_EditModeChanged);
		}



		#region Event Handler

		private void SurfaceSelection_Load(object sender, System.EventArgs e)
		{
			this.LoadCombos();
			this.LoadPositionFinder();
		}

		/// <summary>
		/// A closed workspace invalidates the document's connection, so the dialog detaches its
		/// handlers and closes.
		/// </summary>
		private void Application_WorkspaceClosed(object sender, System.EventArgs e)
		{
			this.DeregisterEvents();
			this.Close();
		}

		/// <summary>
		/// Any change of edit mode closes the dialog the same way.
		/// </summary>
		private void Application_EditModeChanged(object sender, System.EventArgs e)
		{
			this.DeregisterEvents();
			this.Close();
		}

		private void SurfaceSelection_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			this.DeregisterEvents();
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void btnCancel_Click_1(object sender, System.EventArgs e)
		{
			this.Close();
		}
		#endregion

		/// <summary>
		/// Opens the help topic named by the help_SurfaceSelection resource through the application
		/// object.
		/// </summary>
		private void btnHelp_Click(object sender, System.EventArgs e)
		{
			mDoc.ApplicationObject.ShowHelp(Properties.Resources.help_SurfaceSelection);
		}
	}
}
