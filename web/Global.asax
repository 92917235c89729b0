<%@ Application Language="C#" %>
<script runat="server">
    // The forum's BaseController hooks forum users to the deletion of members; it is created
    // once, when the application starts.
    protected void Application_Start(object sender, EventArgs e)
    {
        new viForum.Controllers.BaseController();
    }
</script>
