/*
 * Loads the point feature classes linked to a named surface configuration into one static list, in
 * priority order. It tells the user and returns false when a linked class is missing or is not a
 * node class, or when no class is linked.
 */
using System;
using Autodesk.Map.IM.Config;
using Autodesk.Map.IM.Data;
using Autodesk.Map.IM.Data.Provider;
using Autodesk.Map.IM.Data.Spatial_Mask;
using Autodesk.Map.IM.Forms;
using Autodesk.Map.IM.ImageResources;
using Autodesk.Map.IM.PlaneGeometry;
using System.Collections;
using Autodesk.Map.IM.Reports.SurfaceDefinition.Properties;


namespace Autodesk.Map.IM.Reports.SurfaceDefinition
{
	abstract class CommonSurfaceSelection
	{
		/// <summary>
		/// Shared by every caller. Each GetPointFeatureClasses call clears it first, so after a
		/// false result it may hold only the classes read before the failure.
		/// </summary>
		internal static ArrayList mArrayPointFeatureClasses = new ArrayList();

		internal static bool GetPointFeatureClasses(string configFCName,Document doc)
		{
			mArrayPointFeatureClasses.Clear();
			// Both sides of the name comparison are upper-cased, so matching ignores case.
			// Ordering by priority sets the order of the list.
			string strSQL = "select point_f_class_id from tb_surface_point " + 
				"where surface_config_id = (select id from " + DocumentPlugIn.TB_SURFACE_CONFIG_TABLE + " where upper(name) =  ?) order by priority";

			using(Autodesk.Map.IM.Data.Provider.Command cmd = new Autodesk.Map.IM.Data.Provider.Command(strSQL,doc.Connection))
			{
				cmd.Parameters.Add(new Autodesk.Map.IM.Data.Provider.Parameter(configFCName.ToUpper()));
				using(Autodesk.Map.IM.Data.Provider.DataReader reader = cmd.ExecuteReader())
				{			
					while(reader.Read())
					{
						Autodesk.Map.IM.Data.FeatureClass pointFeatureClass = doc.Connection.FeatureClasses[Convert.ToInt64(reader["POINT_F_CLASS_ID"])];
						// One missing or non-node class stops the whole load.
						if(pointFeatureClass == null || pointFeatureClass.Type != Autodesk.Map.IM.Data.FeatureClassType.Node)
						{
							doc.ApplicationObject.MessageBox(Resources.WrongPointFeatureClassType, ProductInfo.CurrentProductName);						
							return false;
						}
						mArrayPointFeatureClasses.Add(pointFeatureClass);				
					}			
				}
			}		

			// An unknown configuration name, or one with no linked points, ends up here as a
			// failure.
			if(mArrayPointFeatureClasses.Count == 0)
			{
				doc.ApplicationObject.MessageBox(string.Format(Resources.MsgNoPointFC, configFCName), ProductInfo.CurrentProductName);
				return false;
			}
			return true;

		}

	}




}
