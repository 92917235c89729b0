<%@ Control Language="C#" Inherits="telvatec.SmartEngine.Modules.WebModule" %>
<%@ Import Namespace="System.Collections.Generic" %>
<%@ Import Namespace="viNews.Classes" %>
<%@ Import Namespace="viNews.Controllers" %>
<script runat="server">
    // With the rewriter's NewsId, the published item in full; with its CategoryId (and
    // SubCategoryId), that category's news; else the module's filter.
    protected void Page_Init(object sender, EventArgs e)
    {
        int newsId, categoryId;
        if (int.TryParse(Request.QueryString["NewsId"], out newsId))
        {
            News news = NewsController.GetNews(newsId);
            if (news != null)
                Write("<div class=\"news\"><h3>" + HttpUtility.HtmlEncode(news.Title) + "</h3><div class=\"info\">"
                    + news.Date.ToString("d MMMM yyyy") + ", " + HttpUtility.HtmlEncode(news.Author) + "</div>"
                    + NewsController.GetNewsDescription(newsId) + "</div>");
            return;
        }

        List<News> collNews = null;
        if (int.TryParse(Request.QueryString["SubCategoryId"] ?? Request.QueryString["CategoryId"], out categoryId))
        {
            Category category = CategoryController.GetCategory(categoryId);
            if (category != null)
                collNews = NewsAccessHelper.GetNews(category, NewsAccessHelper.GetNewsCount(category));
        }
        else
            collNews = DataFilterController.GetFilteredData(ModuleId);
        if (collNews == null)
            return;
        Write("<ul class=\"news\">");
        foreach (News news in collNews)
            Write("<li><a href=\"" + news.Url + "\">" + HttpUtility.HtmlEncode(news.Title) + "</a> "
                + news.Date.ToString("d MMMM yyyy") + "<p>" + news.Summary + "</p></li>");
        Write("</ul>");
    }

    private void Write(string html)
    {
        Output.Controls.Add(new LiteralControl(html));
    }
</script>
<asp:PlaceHolder ID="Output" runat="server" />
