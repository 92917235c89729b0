<%@ Control Language="C#" %>
<div class="AdminBarMini">
    <a href="<%= ResolveUrl("~/Designer.aspx") %>?PageId=<%= HttpUtility.UrlEncode(Request.QueryString["PageId"]) %>">Designer</a>
</div>
