/*
 * Tests the web dialog in the server product, opened with its toolbar button. It checks what the
 * dialog lists, that the select button calculates the map pick or the job's features and previews
 * the report on them, and how report errors are shown. Each test starts the host with "--server",
 * runs its SQL, and then opens the dialog, so the dialog loads data that is already changed.
 */
using System.Linq;
using Autodesk.Map.IM.Data;
using Autodesk.Map.IM.Reports.SurfaceDefinition;
using Autodesk.Map.IM.Reports.SurfaceDefinition.Properties;
using Xunit;

public class WebDialogTests : PlugInTest
{
	/// <summary>Starts the server product, runs the SQL, then clicks the toolbar button.</summary>
	private SurfaceSelectionWeb OpenDialog(string sql, params string[] options)
	{
		StartHost(new[] { "--server" }.Concat(options).ToArray());
		Execute(Host.Document.Connection, sql);
		Host.OpenDialog();
		return Host.PlugIn.FormSurfaceSelectionWeb;
	}

	[Fact]
	public void Dialog_OpensFilledFromTheToolbarButton_ShowsHelp_AndCloses()
	{
		// Done (topic 3, state 4) is not listed, while Open (topic 4, state 3) is listed after the
		// example data's Survey 2026.
		SurfaceSelectionWeb dialog = OpenDialog("INSERT INTO TB_JOB VALUES (1, 'General'), (3, 'Done'), (4, 'Open');" +
			"INSERT INTO TB_JOB_TOPIC VALUES (3, 3), (4, 4); INSERT INTO TB_JOB_TOPIC_STATE VALUES (3, 4), (4, 3);" +
			"INSERT INTO TB_REPORT VALUES ('FIRST', 'A first report', 'SURFACE_DEFINITION', 'select 1')");

		Assert.Equal(new[] { "Parcels", "Road axes" }, Items(dialog, "cmbLines"));
		Assert.Equal(new[] { "General", "Survey 2026", "Open" }, Items(dialog, "cmbJobs"));
		Assert.Equal(new[] { "A first report", "Surface definition" }, Items(dialog, "cmbReport"));
		Assert.True(Control<System.Windows.Forms.ComboBox>(dialog, "cmbJobs").Enabled);
		Assert.True(Control<System.Windows.Forms.Button>(dialog, "btnSelectSurface").Enabled);
		Click(dialog, "btnHelp");
		Assert.Contains("Help: " + Resources.help_SurfaceSelection, Output.ToString());
		var second = new DocumentPlugIn();
		new Autodesk.Map.IM.Forms.Document("second", Host.Application, NewConnection("")).Attach(second);
		// The second document's own button opens that document's own dialog, filled from its empty
		// database.
		second.ReportSurfaceDefToolBarButton.PerformClick();
		Assert.Empty(Items(second.FormSurfaceSelectionWeb, "cmbLines"));
		second.FormSurfaceSelectionWeb.Close();
		Click(dialog, "btnCancel");
		Assert.True(dialog.IsDisposed);

		// With no jobs and no reports, the job box and the select button open disabled.
		Execute(Host.Document.Connection, "DELETE FROM TB_JOB; DELETE FROM TB_REPORT");
		Host.OpenDialog();
		dialog = Host.PlugIn.FormSurfaceSelectionWeb;
		Assert.False(Control<System.Windows.Forms.ComboBox>(dialog, "cmbJobs").Enabled);
		Assert.False(Control<System.Windows.Forms.Button>(dialog, "btnSelectSurface").Enabled);
	}

	[Theory]
	[InlineData("Parcels", "24", null, new long[] { 1 })]
	[InlineData("Road axes", "11", null, new long[] { 11 })]
	[InlineData("Parcels", "12", "Survey 2026", new long[] { 1 })]
	[InlineData("Parcels", "12", null, new long[0])]
	public void SelectSurface_CalculatesTheFeaturesOfTheMapPickOrTheJob_AndPreviewsTheReportOnThem(string configuration, string selection, string job, long[] expected)
	{
		SurfaceSelectionWeb dialog = OpenDialog("INSERT INTO TB_SURFACE_DEF (ID, FID_SURFACE) VALUES (1000, 1)", "--select", selection);
		Pick(dialog, "cmbLines", configuration);
		Pick(dialog, "cmbJobs", job);
		Pick(dialog, "cmbReport", "Surface definition");

		Click(dialog, "btnSelectSurface");

		Assert.True(dialog.IsDisposed);
		Assert.Equal(expected, Surfaces(Host.Document.Connection, "ID < 1000"));
		// The older row 1000 for feature 1 is replaced only when feature 1 is calculated again.
		Assert.Equal(expected.Contains(1) ? new long[0] : new long[] { 1 }, Surfaces(Host.Document.Connection, "ID >= 1000"));
		Assert.Equal(expected, ReportedSurfaces());
		Assert.Equal(expected.Length == 0, Output.ToString().Contains(Resources.NoFeaturesSelected));
	}

	[Fact]
	public void SelectSurface_WithFailingReportSections_ShowsTheirErrors_TheFirstFiveAndMoreWhenThereAreOverFive()
	{
		// Report.PreView runs each ";"-separated section on its own, so this report gives six
		// separate errors.
		string sections = string.Join(";", Enumerable.Range(1, 6).Select(i => "select * from NO_TABLE_" + i));
		SurfaceSelectionWeb dialog = OpenDialog("INSERT INTO TB_REPORT VALUES ('ONE', 'One failing', 'SURFACE_DEFINITION', 'select * from NO_TABLE_1')," +
			"('SIX', 'Six failing', 'SURFACE_DEFINITION', '" + sections + "')", "--select", "11");
		// The text after the {0} placeholder marks the message for more than five errors, whatever
		// number is put in.
		string more = Resources.ReportCreationErrorMessagesTooMany.Split(new[] { "{0}" }, System.StringSplitOptions.None)[1];

		foreach (string report in new[] { "One failing", "Six failing" })
		{
			Pick(dialog, "cmbLines", "Road axes");
			Pick(dialog, "cmbReport", report);
			Click(dialog, "btnSelectSurface");
			// The click disposes the dialog, so it has to be reopened before the next report is
			// tried.
			Host.OpenDialog();
			dialog = Host.PlugIn.FormSurfaceSelectionWeb;
		}

		// Each error message starts with the product name, so splitting on it leaves one part per
		// failed report.
		string[] messages = Output.ToString().Split(new[] { ProductName() + ": " }, System.StringSplitOptions.None).Skip(1).ToArray();
		Assert.Equal(2, messages.Length);
		Assert.Contains("NO_TABLE_1", messages[0]);
		Assert.DoesNotContain(more, messages[0]);
		// Only the first five errors are listed, followed by the text for the rest.
		Assert.Contains("NO_TABLE_5", messages[1]);
		Assert.DoesNotContain("NO_TABLE_6", messages[1]);
		Assert.Contains(more, messages[1]);
	}

	private static string ProductName()
	{
		return Autodesk.Map.IM.Config.ProductInfo.CurrentProductName;
	}
}
