<%@ Page Language="C#" MasterPageFile="~/Site.master" %>
<%@ Import Namespace="telvatec.SmartEngine.Modules" %>
<%@ Import Namespace="telvatec.SmartEngine.Pages" %>
<%@ Import Namespace="telvatec.SmartEngine.Utility" %>
<script runat="server">
    protected void Page_Init(object sender, EventArgs e)
    {
        int pageId = Convert.ToInt32(Request.QueryString["PageId"]);
        WebPageController.LoadDesignerModeModules(pageId, this);
        PageInfo page = PageController.GetPage(pageId);
        if (page != null)
            SeoController.AddPageTitle(this, page.Title);
    }
</script>
