/*
 * This form lets the user pick a configured line or polygon feature class, an optional job and a
 * surface report, then recalculates surface definitions for the chosen features and previews the
 * report filtered to them. The load handler fills the three combo boxes from the surface
 * configuration table, the job tables and the report engine. The select handler either gathers the
 * class's features inside the job perimeter and calculates at once, or starts a map interaction
 * whose handler fills the shared feature list, followed by a continuation that calculates.
 * Calculation deletes each feature's previous surface rows before writing new ones, closes the
 * form, and reports up to five report errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Map.IM.Config;
using Autodesk.Map.IM.Data;
using Autodesk.Map.IM.Data.DAL.Queries;
using Autodesk.Map.IM.Data.DAL.Queries.Support;
using Autodesk.Map.IM.Data.Jobs3;
using Autodesk.Map.IM.Data.Provider;
using Autodesk.Map.IM.Forms;
using Autodesk.Map.IM.Forms.Base;
using Autodesk.Map.IM.Forms.Events;
using Autodesk.Map.IM.Graphic;
using Autodesk.Map.IM.Forms.Report;
using Autodesk.Map.IM.Data.UnitSupport;
using Autodesk.Map.IM.Genuine;

using System.Text; 
namespace Autodesk.Map.IM.Reports.SurfaceDefinition
{
	public class SurfaceSelectionWeb : ApplicationForm
	{
		public SurfaceSelectionWeb(Document document)
			: base(document == null ? null : document.ApplicationObject)
		{
			InitializeComponent();
			// The document is kept for all later handlers; the jobs combo is disabled when the
			// connection has no job support, and the select handler checks SupportsJobs again
			// before reading it.
			mDoc = document;  

			if (!mDoc.Connection.SupportsJobs)
			{
				cmbJobs.Enabled = false;
			}
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SurfaceSelectionWeb));
			this.btnSelectSurface = new Forms.Button();
			this.cmbLines = new Forms.ComboBox();
			this.btnCancel = new Forms.Button();
			this.lblSelectLine = new Forms.Label();
			this.chbReversePoints = new Forms.CheckBox();
			this.lblSelectJob = new Forms.Label();
			this.cmbJobs = new Forms.ComboBox();
			this.cmbReport = new Forms.ComboBox();
			this.label1 = new Forms.Label();
			this.btnHelp = new Forms.Button();
			// 
			// btnSelectSurface
			// 
			resources.ApplyResources(this.btnSelectSurface, "btnSelectSurface");
			this.btnSelectSurface.Click += new EventHandler(this.btnSelectSurface_Click);
			// 
			// cmbLines
			// 
			resources.ApplyResources(this.cmbLines, "cmbLines");
			// 
			// btnCancel
			// 
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
			// 
			// lblSelectLine
			// 
			resources.ApplyResources(this.lblSelectLine, "lblSelectLine");
			// 
			// chbReversePoints
			// 
			resources.ApplyResources(this.chbReversePoints, "chbReversePoints");
			// 
			// lblSelectJob
			// 
			resources.ApplyResources(this.lblSelectJob, "lblSelectJob");
			// 
			// cmbJobs
			// 
			resources.ApplyResources(this.cmbJobs, "cmbJobs");
			// 
			// cmbReport
			// 
			resources.ApplyResources(this.cmbReport, "cmbReport");
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			// 
			// btnHelp
			// 
			resources.ApplyResources(this.btnHelp, "btnHelp");
			this.btnHelp.Click += new EventHandler(this.btnHelp_Click);
			// 
			// SurfaceSelectionWeb
			// 
			this.ContainerName = "bntHelp";
			this.Controls.Add(btnSelectSurface);
			this.Controls.Add(cmbLines);
			this.Controls.Add(btnCancel);
			this.Controls.Add(lblSelectLine);
			this.Controls.Add(chbReversePoints);
			this.Controls.Add(lblSelectJob);
			this.Controls.Add(cmbJobs);
			this.Controls.Add(cmbReport);
			this.Controls.Add(label1);
			this.Controls.Add(btnHelp);
			resources.ApplyResources(this, "$this");
			this.Load += new EventHandler(SurfaceSelection_Load);

		}
		#region WF-Controls

		private Button btnSelectSurface;
		private ComboBox cmbLines;

		private Button btnCancel;

		private Label lblSelectLine;
		private CheckBox chbReversePoints;

		private Label lblSelectJob;
		private ComboBox cmbJobs;

		private Label label1;
		private ComboBox cmbReport;
 
		private Button btnHelp;

		#endregion

		/// <summary>
		/// Shared between the select handler, chooseFeature and calculateAndShowReport;
		/// chooseFeature replaces this instance with the map's list instead of filling it.
		/// </summary>
		FeatureList features = new FeatureList();
		private Document mDoc;  

		/// <summary>
		/// Button Select Surface was clicked.
		/// Calculate and show Report.
		/// </summary>
		/// <param name="sender"> </param>
		/// <param name="e"> </param>
		private void btnSelectSurface_Click(object sender, EventArgs e)
		{
			// Remove all from FeatureList
			features.Clear();

			// selectedJob stays null when no job is chosen or jobs are unsupported, which routes
			// the request to the interactive map path below.
			Job selectedJob = null; 
			string selectedLineName = "";
			long selectedLineFClassID = 0;
  
			// item is selected
			if (cmbLines.Items.SelectedItem != null)
			{
				// the selected line ItemString  
				selectedLineName = ((cmbItemLine)cmbLines.Items.SelectedItem).ConfigName;
				selectedLineFClassID = ((cmbItemLine)cmbLines.Items.SelectedItem).FClassID;

			}
			else
			{
				return;
			}

			if (cmbJobs.Items.SelectedItem != null)
			{
				// item is selected
				if (mDoc.Connection.SupportsJobs)
				{
					selectedJob = ((cmbItemJob)cmbJobs.Items.SelectedItem).Job; 
				}
			}
               

			// A false result aborts; the calculation later reads
			// CommonSurfaceSelection.mArrayPointFeatureClasses.
			if (!CommonSurfaceSelection.GetPointFeatureClasses(selectedLineName, mDoc))
			{
				return;
			}

			FeatureClass fc = mDoc.Connection.FeatureClasses[selectedLineFClassID];
			if (fc == null)
			{
				this.Application.MessageBox(String.Format(Properties.Resources.NoFeatureClassDefined, selectedLineFClassID), ProductInfo.CurrentProductName);
				return;
			}

			// The calculation handles only Polygon and LineString geometries, so other class types
			// are refused here.
			if (fc.Type != FeatureClassType.Line && fc.Type != FeatureClassType.Polygon)
			{
				this.Application.MessageBox(Properties.Resources.WrongFeatureClassType, ProductInfo.CurrentProductName);
				return;
			}


			JobPerimeter perim = null;
			// The perimeter path is taken only when a job is chosen, the class is job-enabled and
			// the job returns a perimeter for the class's perimeter feature class.
			if (selectedJob != null && fc.IsJobEnabled)
			{
				perim = selectedJob.GetJobPerimeter(fc.PerimeterFeatureClass);
			}
			if (perim != null)
			{
				QTable table = new QTable(fc, "f");
				QTable perimeterTable = new QTable("TB_JOB_PERIMETER", "p");

				// Joins the feature table "f" with TB_JOB_PERIMETER "p", keeping features whose
				// GEOM lies inside the perimeter row whose ID equals the job perimeter's ID.
				foreach (Feature fs in fc.GetFeatures(table, new AbstractQueryTable[] { perimeterTable },
					Condition.Inside(new QField(table, "GEOM"),
						new QField(perimeterTable, "GEOM"))
					& new QField(perimeterTable, "ID") == perim.ID))
				{
					features.Add(fs);
				}
				calculateAndShowReport(fc);
			}
			else
			{
				// Interaction runs chooseFeature with fc as event data, and Continue then invokes
				// the event overload of calculateAndShowReport with the same class.
				if (!mDoc.Map.IsConnected(true))
				{
					return;
				}
				this.Application.Interaction(chooseFeature, fc);
				this.Application.Continue(calculateAndShowReport, fc);

			}
		}

		private void chooseFeature(object sender, InteractionEventArgs e)
		{
			FeatureClass fc = e.Data as FeatureClass;
			// Outside the Aro product, polygon classes take the map's geometrically related
			// features; every other case takes the map's feature list, which
			// calculateAndShowReport later filters by class.
			if (ProductInfo.CurrentlyRunning != Config.Product.Aro)
			{
				if (fc.Type == FeatureClassType.Polygon)
				{
					features = mDoc.Map.GetGeometricRelatedFeatures(fc); 
				}
				else
				{
					features = mDoc.Map.GetFeatures(); 
				}
			}
            else
            {
				features = mDoc.Map.GetFeatures(); 
			} 
        }

		private void calculateAndShowReport(FeatureClass fc)
		{
			// Collects a comma-separated FID list, e.g. features 12 and 15 give "12,15,", trimmed
			// to "12,15" for the report filter.
			String fids = "";
			if (features != null)
			{

				foreach (Feature feat in features)
				{
					// Features without geometry or from another class are skipped and add nothing
					// to the FID list.
					if (feat.Geometry != null && feat.FeatureClass != null && feat.FeatureClass.Equals(fc))
					{
						fids += feat.FID.ToString() + ",";

						// remove old point calculations and insert new ones
						using (Command cmd = new Command("delete from " + 
							DocumentPlugIn.TB_SURFACE_DEF_TABLE + " where fid_surface = " + 
							feat.FID.ToString(), mDoc.Connection))
						{
							cmd.ExecuteNonQuery();
						}

						if (feat.Geometry is Polygon)
						{
							// The reverse checkbox is passed to both calculators, which receive
							// the same point feature classes.
							SurfaceDef surface = new SurfaceDef(this.mDoc.Connection, feat, CommonSurfaceSelection.mArrayPointFeatureClasses, (Polygon)feat.Geometry, chbReversePoints.Checked);
							surface.CalculateSurface();
						}
						else if (feat.Geometry is LineString)
						{
							SurfaceDefLineString surfaceLine = new SurfaceDefLineString(this.mDoc.Connection, feat, CommonSurfaceSelection.mArrayPointFeatureClasses, chbReversePoints.Checked);
							surfaceLine.CalculateLine();
						}
					}
				}
			}

			// The form closes after all calculations finish and before any report or message is
			// shown.
			this.Close();

			if (cmbReport.Items.SelectedItem != null)
			{
				// An empty list means no feature of the class was processed, which produces the
				// no-features message instead of a report.
				if (fids.Length > 0)
				{
					//show report here
					string reportName = ((cmbItemReport)cmbReport.Items.SelectedItem).ReportName;

					ReportEngineBase reports = this.mDoc.ReportEngine;
					// When the chosen report name is not in the engine, nothing is shown.
					if (reports.Reports().Contains(reportName))
                    {
						Report report = reports.Reports().Item(reportName);
						// For FIDs 12 and 15 the filter reads "(FID_SURFACE in (12,15))".
						report.SetParameter("FILTER", "(FID_SURFACE in (" + fids.TrimEnd(',') + "))");
						report.PreView();

						string message;
						if (report.Errors.Count > 0)
						{
							const int maxErrors = 5;
							int count = 0;
							bool tooMany = false;
							StringBuilder builder = new StringBuilder();
							// Empty error strings are skipped; the sixth non-empty one sets
							// tooMany and stops, so at most five errors are listed, e.g. seven
							// errors give five lines and the too-many message.
							foreach (string error in report.Errors)
							{
								if (String.IsNullOrEmpty(error))
								{
									continue;
								}
								count++;
								if (count > maxErrors)
								{
									tooMany = true;
									break;
								}
								builder.AppendLine(error);
							}

							// A builder that is still empty means every error string was empty, so
							// the generic no-messages text is used.
							if (builder.Length == 0)
							{
								message = Properties.Resources.ReportCreationErrorNoMessages;
							}
							else if (tooMany)
							{
								message = String.Format(Properties.Resources.ReportCreationErrorMessagesTooMany, builder);
							}
							else
							{
								message = String.Format(Properties.Resources.ReportCreationErrorMessages, builder);
							}

							this.Application.MessageBox(message, ProductInfo.CurrentProductName);
						}

					} 
				}
				else
				{
					this.Application.MessageBox(Properties.Resources.NoFeaturesSelected, Properties.Resources.PolygonLineDefinition);
				}
			}
		}
		/// <summary>
		/// Continuation target for the map interaction; it unpacks the feature class from the event
		/// data and delegates.
		/// </summary>
		private void calculateAndShowReport(object sender, InteractionEventArgs e)
		{
			FeatureClass fc = e.Data as FeatureClass;
			calculateAndShowReport(fc);
		}


		// Form is loaded: fill the list with the available configurations
		private void SurfaceSelection_Load(object sender, EventArgs e)
		{
			// Lines available for surface == all lines in Config table
			string query = "select f_class_id, name from " + DocumentPlugIn.TB_SURFACE_CONFIG_TABLE;

			using (Command command = new Command(query, mDoc.Connection))
			{
				using (DataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						// Each configuration row becomes a combo item holding the configuration
						// name and its feature class ID.
						cmbLines.Items.Add(new cmbItemLine(reader["Name"].ToString(), Convert.ToInt64(reader["f_class_id"])));

					}
				}
			}

  
			// fill jobs combobox 
			if (mDoc.Connection.Jobs.Contains(1))
			{
				// Job 1 is listed first when the connection contains it.
				cmbJobs.Items.Add(new cmbItemJob(mDoc.Connection.Jobs[1]));
			}

		
			// Lists the jobs having a topic whose state ID is 2 or 3, in ascending ID order.
			query = "select id from tb_job where id in " +
				"(select distinct job_id from tb_job_topic jt, tb_job_topic_state jts where jt.ID = jts.JOB_TOPIC_ID and jts.JOB_STATE_ID in (2,3)) order by ID";

			using (Command command = new Command(query, mDoc.Connection))
			{
				using (DataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
 
						cmbJobs.Items.Add(new cmbItemJob(mDoc.Connection.Jobs[Convert.ToInt64(reader["ID"])]));

					}
				}
			}
 
            // Only reports of the "SURFACE_DEFINITION" group are offered, sorted by caption so the
            // list shows captions alphabetically.
            Forms.Report.Reports surReports = mDoc.ReportEngine.Reports("SURFACE_DEFINITION"); 

			//Seek for all reports and copy them into a List
			List<cmbItemReport> reportList = surReports.Cast<Report>().Select(report => new cmbItemReport(report.Name, report.Caption)).ToList();

			//sort by report caption
			reportList.Sort((r1, r2) => r1.ReportCaption.CompareTo(r2.ReportCaption)); 
            
			//add all surface reports and caption to combo box
			foreach (cmbItemReport r in reportList)
			{
				cmbReport.Items.Add(r);
			}

			// Without any line configuration or any report the select action cannot succeed, so
			// its button is disabled.
			if (cmbLines.Items.Count == 0 || cmbReport.Items.Count == 0)
			{
				btnSelectSurface.Enabled = false;
			}
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{ 
			Close();
		}

		private void btnHelp_Click(object sender, EventArgs e)
		{
			this.Application.ShowHelp(Properties.Resources.help_SurfaceSelection);
		}

		/// <summary>
		/// The combo shows the job's name while the selected item carries the Job itself.
		/// </summary>
		private class cmbItemJob
		{
			private Job _job;
			public cmbItemJob(Job job)
			{
				_job = job;
			}
			public Job Job
			{
				get { return _job; }
			}
			public override string ToString()
			{
				return _job.Name;
			}

		}
		/// <summary>
		/// Displays the configuration name and carries the feature class ID used to look up the
		/// class on selection.
		/// </summary>
		private class cmbItemLine
		{
			private long _fClassID;
			private string _name = "";
			public cmbItemLine(string name, long f_Class_id)
			{
				_fClassID = f_Class_id;
				_name = name;
			}
			public long FClassID
			{
				get { return _fClassID; }

			}
			public string ConfigName
			{
				get { return _name; }
			}
			public override string ToString()
			{
				return _name;
			}
		}

		/// <summary>
		/// Displays the caption while the report name is used to look up the report in the engine.
		/// </summary>
		private class cmbItemReport
		{
			readonly private string reportName;
			readonly private string reportCaption;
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
	}
}
