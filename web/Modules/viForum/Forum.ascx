<%@ Control Language="C#" Inherits="telvatec.SmartEngine.Modules.WebModule" %>
<%@ Import Namespace="viForum.Classes" %>
<%@ Import Namespace="viForum.Controllers" %>
<script runat="server">
    private int _ForumId, _ThreadId;
    private bool _AddThread;

    // The rewriter gives ThreadId, ForumId, or AddThread or AddReply for the editor; without them
    // the module lists the categories and their forums.
    protected void Page_Init(object sender, EventArgs e)
    {
        int.TryParse(Request.QueryString["ForumId"], out _ForumId);
        int.TryParse(Request.QueryString["ThreadId"], out _ThreadId);
        _AddThread = Request.QueryString["AddThread"] == "True";

        if (_AddThread || Request.QueryString["AddReply"] == "True")
        {
            if (!Request.IsAuthenticated)
            {
                Write("<a href=\"" + ResolveUrl("~/Login.aspx") + "?ReturnUrl=" + HttpUtility.UrlEncode(Request.RawUrl) + "\">Sign in</a> to write.");
                return;
            }
            Editor.Visible = true;
            EditorTitle.Visible = _AddThread;
            Page.Form.Action = Request.RawUrl;
        }
        else if (_ThreadId > 0)
        {
            viForum.Classes.Thread thread = ThreadController.GetThread(_ThreadId);
            if (thread == null)
                return;
            Write("<h3>" + HttpUtility.HtmlEncode(thread.Title) + "</h3>");
            WritePost(thread.UserName, thread.Date, thread.Content);
            foreach (Reply reply in ReplyController.GetReplies(_ThreadId))
                WritePost(reply.UserName, reply.Date, reply.Content);
            Write("<a href=\"" + EditorUrl("AddReply/" + thread.ForumId + "/" + thread.ThreadId) + "\">Reply</a>");
        }
        else if (_ForumId > 0)
        {
            Forum forum = ForumController.GetForum(_ForumId);
            if (forum == null)
                return;
            Write("<h3>" + HttpUtility.HtmlEncode(forum.Title) + "</h3><ul class=\"threads\">");
            foreach (viForum.Classes.Thread thread in ThreadController.GetThreads(_ForumId))
                Write("<li><a href=\"" + thread.Url + "\">" + HttpUtility.HtmlEncode(thread.Title) + "</a> "
                    + HttpUtility.HtmlEncode(thread.UserName) + ", " + ReplyController.GetRepliesCount(thread.ThreadId) + " replies</li>");
            Write("</ul><a href=\"" + EditorUrl("AddThread/" + _ForumId) + "\">New thread</a>");
        }
        else
        {
            foreach (Category category in CategoryController.GetCategories())
            {
                Write("<h3>" + HttpUtility.HtmlEncode(category.Title) + "</h3><ul class=\"forums\">");
                foreach (Forum forum in ForumController.GetForums(category))
                    Write("<li><a href=\"" + forum.Url + "\">" + HttpUtility.HtmlEncode(forum.Title) + "</a> "
                        + ThreadController.GetThreadCount(forum.ForumId) + " threads, "
                        + ForumController.GetPostCount(forum.ForumId) + " posts</li>");
                Write("</ul>");
            }
        }
    }

    private void Write(string html)
    {
        Output.Controls.Add(new LiteralControl(html));
    }

    // The poster's name, with their post count when they have a forum user.
    private void WritePost(string userName, DateTime date, string content)
    {
        viForum.Classes.User user = UserController.GetUser(userName);
        Write("<div class=\"post\"><div class=\"info\">" + HttpUtility.HtmlEncode(userName)
            + (user == null ? "" : " (" + user.PostsCount + " posts)") + ", " + date.ToString("d MMMM yyyy HH:mm")
            + "</div><p>" + HttpUtility.HtmlEncode(content) + "</p></div>");
    }

    private string EditorUrl(string action)
    {
        return telvatec.SmartEngine.Utility.WebRoots.GetWebRoot() + BaseController.viForumUrlSeparator + "/Editor/" + action + BaseController.viForumExtension;
    }

    // Adds the thread or reply under the member's name and counts it on their forum user.
    protected void Submit_Click(object sender, EventArgs e)
    {
        string userName = Page.User.Identity.Name;
        int threadId = _ThreadId;
        if (_AddThread)
        {
            viForum.Classes.Thread thread = new viForum.Classes.Thread();
            thread.ForumId = _ForumId;
            thread.UserName = userName;
            thread.Title = EditorTitle.Text;
            thread.Date = DateTime.Now;
            thread.Content = EditorContent.Text;
            threadId = ThreadController.AddThread(thread);
        }
        else
        {
            Reply reply = new Reply();
            reply.ThreadId = _ThreadId;
            reply.UserName = userName;
            reply.Date = DateTime.Now;
            reply.Content = EditorContent.Text;
            ReplyController.AddReply(reply);
        }

        viForum.Classes.User user = UserController.GetUser(userName);
        if (user == null)
            UserController.AddUser(new viForum.Classes.User(userName, 1));
        else
            UserController.UpdateUser(new viForum.Classes.User(userName, user.PostsCount + 1));
        Response.Redirect(ThreadController.GetThread(threadId).Url);
    }
</script>
<asp:PlaceHolder ID="Output" runat="server" />
<asp:Panel ID="Editor" runat="server" Visible="false" CssClass="Editor">
    <asp:TextBox ID="EditorTitle" runat="server" />
    <asp:TextBox ID="EditorContent" runat="server" TextMode="MultiLine" />
    <asp:Button ID="Submit" runat="server" Text="Post" OnClick="Submit_Click" />
</asp:Panel>
