<%@ Control Language="C#" Inherits="telvatec.SmartEngine.Modules.AdminBar" %>
<%@ Import Namespace="System.Collections.Generic" %>
<%@ Import Namespace="telvatec.SmartEngine.Modules" %>
<script runat="server">
    private List<ModuleInfo> _OrphanModules = new List<ModuleInfo>();

    // Modules whose pane the master page lacks.
    public override void DataBindOrphanModules(List<ModuleInfo> modules)
    {
        _OrphanModules = modules;
    }
</script>
<div class="AdminBar">
    <ul class="OrphanModules">
    <% foreach (ModuleInfo module in _OrphanModules) { %>
        <li><%= HttpUtility.HtmlEncode(module.Title) %></li>
    <% } %>
    </ul>
</div>
