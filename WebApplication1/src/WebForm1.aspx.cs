/*
 * Builds a map page that plots three fixed points in metre coordinates. On the first request,
 * Page_Load sets up a styled in-memory point layer inside an overlay and seeds it with three keyed
 * features. It then fills lstPoint with the same points as flat x,y pairs and calls
 * ConvertLatLong. ConvertLatLong reads the layer back through that overlay, adds one labelled
 * feature per pair and redraws, so the overlay must already be registered when it runs.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DalreNia.CalteTo.WebEdition;
using System.Data;
using System.Data.OleDb;
using DalreNia.CalteTo;
using DalreNia.CalteTo.Core;


namespace WebApplication1
{
    public partial class WebForm1 : System.Web.UI.Page
    {
        DalreNia.CalteTo.Core.GdiPlusRasterLayer gdiPlusImageLayer = null;
        private DataSet ds = null;
        private readonly PointShape NDA = new PointShape(371129.650, 2042928.100, 0);
        private readonly PointShape Lohagaon = new PointShape(385999.588, 2055079.475, 0);
        /// <summary>
        /// Flat list of coordinates: each even index holds an x and the next index its y, so an odd
        /// count would make lstPoint[i + 1] go out of range.
        /// </summary>
        List<double> lstPoint = new List<double>();

        protected void Page_Load(object sender, EventArgs e)
        {
            // Setup runs only on the initial request, not on postbacks.
            if (!IsPostBack)
            {
                Map1.MapUnit = GeographyUnit.Meter;
                Map1.MapBackground.BackgroundBrush = new GeoSolidBrush(GeoColor.StandardColors.White);

                InMemoryFeatureLayer dynamicLayer = new InMemoryFeatureLayer();
                dynamicLayer.ZoomLevelSet.ZoomLevel01.DefaultPointStyle = new PointStyle(PointSymbolType.Circle, new GeoSolidBrush(GeoColor.StandardColors.Black), 5);
                TextStyle nameTextStyle = new TextStyle("label", new GeoFont("Arial", 8, DrawingFontStyles.Italic), new GeoSolidBrush(GeoColor.FromArgb(255, 0, 0, 0)));
                nameTextStyle.XOffsetInPixel = 10;
                nameTextStyle.DuplicateRule = LabelDuplicateRule.NoDuplicateLabels;
                nameTextStyle.BestPlacement = true;
                dynamicLayer.ZoomLevelSet.ZoomLevel01.DefaultTextStyle = nameTextStyle;
                dynamicLayer.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;

                // These keys differ from the "LT" keys added later, so the later additions do not
                // collide with them.
                dynamicLayer.InternalFeatures.Add("NDA", new Feature(NDA));
                dynamicLayer.InternalFeatures.Add("P1", new Feature(new PointShape(373470.5376, 2.0415669265E+06, 0)));
                dynamicLayer.InternalFeatures.Add("P2", new Feature(new PointShape(373478.0547, 2.0415060105E+06, 0)));

                LayerOverlay dynamicOverlay = new LayerOverlay("DynamicOverlay");
                dynamicOverlay.IsBaseOverlay = false;
                dynamicOverlay.Layers.Add("InMemoryFeatureLayer", dynamicLayer);
                Map1.CustomOverlays.Add(dynamicOverlay);

                

                // The pairs repeat the three points added as features above, this time to be
                // labelled.
                lstPoint.Add(371129.650000);
                lstPoint.Add(2042928.100000);

                lstPoint.Add(373470.5376000000);
                lstPoint.Add(2041566.9265000);

                lstPoint.Add(373478.0547000000);
                lstPoint.Add(2041506.1050000);

                ConvertLatLong();
            }
        }


        protected void ConvertLatLong()
        {
            try
            {
                InMemoryFeatureLayer inMemoryFeatureLayer = null;
                // Depends on dynamicOverlay being the first custom overlay and on the layer key
                // matching the one used when the layer was added.
                inMemoryFeatureLayer = (InMemoryFeatureLayer)((LayerOverlay)Map1.CustomOverlays[0]).Layers["InMemoryFeatureLayer"];
                ds = new DataSet();
                for (int i = 0; i < lstPoint.Count; i = i + 2)
                {
                    // The label number comes from the x index plus one, so i = 0, 2, 4 gives P1,
                    // P3, P5.
                    int index = i + 1;
                    string colLabelName = "P" + index;

                    // Every pass sets the same fixed view rectangle, in metres.
                    Map1.CurrentExtent = new RectangleShape(367138.5341, 2046614.4122, 394907.8105, 2017561.3125);

                    Feature newColumnFeature = new Feature(new PointShape(lstPoint[i], lstPoint[i + 1], 0));
                    newColumnFeature.ColumnValues.Add("label", colLabelName);
                    // Keys become LT0, LT2, LT4, one per pair.
                    inMemoryFeatureLayer.InternalFeatures.Add("LT" + i, newColumnFeature);
                }

                ((LayerOverlay)Map1.CustomOverlays[0]).Redraw();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
