<%@ Page Language="C#" MasterPageFile="~/Site.master" %>
<%@ Import Namespace="telvatec.SmartEngine.Modules" %>
<%@ Import Namespace="telvatec.SmartEngine.Pages" %>
<%@ Import Namespace="telvatec.SmartEngine.Utility" %>
<script runat="server">
    // The engine's rewriter always gives a PageId, the front page's when the address has none.
    protected void Page_Init(object sender, EventArgs e)
    {
        int pageId = Convert.ToInt32(Request.QueryString["PageId"]);
        WebPageController.LoadModules(pageId, this);
        PageInfo page = PageController.GetPage(pageId);
        if (page != null)
            SeoController.AddPageTitle(this, page.Title);
    }
</script>
