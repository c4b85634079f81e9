/*
 * Drives the desktop dialog through the example host, as a user would. The host is started with
 * options and the dialog is opened through its registered command. Controls are read and clicked
 * through their private fields, and results are checked in the database and in the captured
 * console output. A second document on an empty database shows that each document gets its own
 * dialog, filled from its own connection. Closing a document, cancelling, or changing edit mode
 * disposes the dialogs.
 */
using System.Linq;
using Autodesk.Map.IM.CommandRegistry.API;
using Autodesk.Map.IM.Data;
using Autodesk.Map.IM.FeatureSearch;
using Autodesk.Map.IM.Forms;
using Autodesk.Map.IM.Forms.Plugins;
using Autodesk.Map.IM.Reports.SurfaceDefinition;
using DocumentPlugIn = Autodesk.Map.IM.Reports.SurfaceDefinition.DocumentPlugIn;
using Autodesk.Map.IM.Reports.SurfaceDefinition.Properties;
using Xunit;

public class DesktopDialogTests : PlugInTest
{
	/// <summary>
	/// The dialog belongs to the plug-in, so the Assert.Same check shows that opening it again
	/// reuses the open form.
	/// </summary>
	private SurfaceSelection OpenDialog()
	{
		Host.OpenDialog();
		return Host.PlugIn.FormSurfaceSelection;
	}

	[Fact]
	public void Load_RegistersTheCommandThatOpensOneDialog_AndUnloadRemovesIt()
	{
		StartHost();
		SurfaceSelection dialog = OpenDialog();
		Assert.True(dialog.Visible);
		Assert.Same(dialog, OpenDialog());
		var second = new DocumentPlugIn();
		// The second document's database has only the schemas. Running the command for "second"
		// fills that document's dialog, so its lines box stays empty.
		new Document("second", Host.Application, NewConnection("")).Attach(second);
		((CommandRegistryService)Host.Application.Services.GetService(typeof(ICommandRegistry))).Run("TBLINEREPORTOPEN", "second");
		Assert.Empty(Items(second.FormSurfaceSelection, "cmbLines"));

		// Closing the host document unloads the plug-in. That disposes both dialogs and
		// unregisters the command, which shows up as the message on the next open.
		Host.Document.Close();
		Assert.True(dialog.IsDisposed);
		Assert.True(second.FormSurfaceSelection.IsDisposed);
		Host.OpenDialog();
		Assert.Contains("Command TBLINEREPORTOPEN is not registered", Output.ToString());
		// The host is set to null so that Dispose does not close the already closed document
		// again.
		Host = null;
	}

	[Fact]
	public void InitToolBars_AddsTheButtonInTheServerProductOnly_AndToTheWebToolbarForTheMobileViewer()
	{
		// Without "--server", no MapView button is added.
		Assert.Empty(StartHost().Document.ToolBars.Item(DocumentToolbarType.MapView).Buttons);
		Host.Document.Close();
		Document server = StartHost("--server").Document;
		Assert.Equal(Resources.PolygonLineDefinition, server.ToolBars.Item(DocumentToolbarType.MapView).Buttons["IntersectionReport"].Text);
		Assert.Empty(server.ToolBars.Item(DocumentToolbarType.WebApp).Buttons);

		var mobile = new Document("mobile", new Application(), server.Connection);
		mobile.ApplicationObject.Web.WebViewerType = WebViewerType.MobileViewer;
		// With the mobile viewer, the same button instance is placed in both toolbars, as
		// Assert.Same shows.
		mobile.Attach(new DocumentPlugIn());
		Assert.Same(mobile.ToolBars.Item(DocumentToolbarType.MapView).Buttons["IntersectionReport"],
			mobile.ToolBars.Item(DocumentToolbarType.WebApp).Buttons["IntersectionReport"]);
	}

	[Fact]
	public void Dialog_OpensFilled_ShowsHelp_AndClosesOnCancelOrEditMode()
	{
		TBConnection connection = StartHost().Document.Connection;
		// Job 3, linked through topic 3 to state 4, is left out of the job list. The OTHER report
		// is left out because only category SURFACE_DEFINITION is listed.
		Execute(connection, "INSERT INTO TB_JOB VALUES (1, 'General'), (3, 'Done'); INSERT INTO TB_JOB_TOPIC VALUES (3, 3);" +
			"INSERT INTO TB_JOB_TOPIC_STATE VALUES (3, 4); INSERT INTO TB_REPORT VALUES ('FIRST', 'A first report', 'SURFACE_DEFINITION', 'select 1')," +
			"('OTHER', 'Another category', 'OTHER', 'select 1')");
		// Selecting a job on the connection makes that job preselected in cmbJob.
		connection.Jobs.Selected = connection.Jobs[2];
		SurfaceSelection dialog = OpenDialog();

		Assert.Equal(new[] { "Parcels", "Road axes" }, Items(dialog, "cmbLines"));
		Assert.Equal("Parcels", Control<System.Windows.Forms.ComboBox>(dialog, "cmbLines").Text);
		Assert.Equal(new[] { "General", "Survey 2026" }, Items(dialog, "cmbJob"));
		Assert.Equal("Survey 2026", Control<System.Windows.Forms.ComboBox>(dialog, "cmbJob").Text);
		Assert.Equal(new[] { "A first report", "Surface definition" }, Items(dialog, "cmbReport"));
		Assert.True(Control<System.Windows.Forms.Button>(dialog, "btnSelectSurface").Enabled);
		Click(dialog, "btnHelp");
		Assert.Contains("Help: " + Resources.help_SurfaceSelection, Output.ToString());
		Click(dialog, "btnCancel");
		Assert.True(dialog.IsDisposed);

		// With no configuration left, the select button opens disabled.
		Execute(connection, "DELETE FROM TB_SURFACE_CONFIG");
		dialog = OpenDialog();
		Assert.False(Control<System.Windows.Forms.Button>(dialog, "btnSelectSurface").Enabled);
		Host.Application.ChangeEditMode();
		Assert.True(dialog.IsDisposed);
	}

	[Theory]
	[InlineData("Parcels", "1", null, null, new long[] { 1 })]
	[InlineData("Parcels", "", "Survey 2026", null, new long[] { 1 })]
	[InlineData("Parcels", "", null, "1 1", new long[] { 1 })]
	[InlineData("Parcels", "", null, "-1 -1,50 -1,50 20,-1 20,-1 -1", new long[] { 1, 2 })]
	[InlineData("Road axes", "25", null, null, new long[] { 11 })]
	[InlineData("Road axes", "", "Survey 2026", null, new long[] { 11 })]
	[InlineData("Road axes", "", null, "5 -5", new long[] { 11 })]
	[InlineData("Road axes", "", null, "-1 -20,50 -20,50 0,-1 0,-1 -20", new long[] { 11, 12 })]
	public void SelectSurface_ReplacesTheRowsOfTheChosenFeatures_AndPreviewsTheReportOnThem(string configuration, string selection, string job, string typed, long[] expected)
	{
		TBConnection connection = StartHost("--select", selection).Document.Connection;
		// Rows 1000 and 1001 stand for older results. A chosen feature loses its old row and gets
		// new rows with IDs below 1000, while features that were not chosen keep theirs.
		Execute(connection, "INSERT INTO TB_SURFACE_DEF (ID, FID_SURFACE) VALUES (1000, 1), (1001, 11)");
		SurfaceSelection dialog = OpenDialog();
		Pick(dialog, "cmbLines", configuration);
		Pick(dialog, "cmbJob", job);
		Control<FeatureSearchControl>(dialog, "ggPFCSurface").Controls[0].Text = typed;

		Click(dialog, "btnSelectSurface");

		Assert.True(dialog.IsDisposed);
		Assert.Equal(expected, Surfaces(connection, "ID < 1000"));
		Assert.Equal(new long[] { 1, 11 }.Except(expected), Surfaces(connection, "ID >= 1000"));
		// Only the chosen features' rows appear in the report preview.
		Assert.Equal(expected, ReportedSurfaces());
	}

	[Fact]
	public void SelectSurface_WithAConfiguredClassThatIsNoPointClass_ShowsItsMessageAndStaysOpen()
	{
		TBConnection connection = StartHost("--select", "1").Document.Connection;
		// This points every configured point class at class 2, so the calculation stops before
		// writing and no TB_SURFACE_DEF rows exist.
		Execute(connection, "UPDATE TB_SURFACE_POINT SET POINT_F_CLASS_ID = 2");
		SurfaceSelection dialog = OpenDialog();

		Click(dialog, "btnSelectSurface");

		Assert.Contains(Resources.WrongPointFeatureClassType, Output.ToString());
		Assert.False(dialog.IsDisposed);
		Assert.Empty(Surfaces(connection, "1 = 1"));
	}
}
