namespace WebApplication1
{
    public partial class WebForm1
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.ScriptManager Script1;

        protected global::System.Web.UI.UpdatePanel up1;

        protected global::DalreNia.CalteTo.WebEdition.Map Map1;
    }
}
