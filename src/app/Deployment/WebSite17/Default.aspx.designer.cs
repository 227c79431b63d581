namespace Test
{
    public partial class _Default
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.Table Table1;

        protected global::System.Web.UI.WebControls.Table Table2;

        protected global::BK.Util.GridControlCometAjax GridControlCometAjax1;

        protected global::BK.Util.GridControlCometAjax GridControlCometAjax2;
    }
}
