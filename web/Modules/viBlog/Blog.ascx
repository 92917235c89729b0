<%@ Control Language="C#" Inherits="telvatec.SmartEngine.Modules.WebModule" %>
<%@ Import Namespace="System.Collections.Generic" %>
<%@ Import Namespace="viBlog.Classes" %>
<%@ Import Namespace="viBlog.Controllers" %>
<script runat="server">
    private Post _Post;

    // The rewriter gives PostId, Category, Tag, Author, or Year and Month; without them the module
    // shows its filter's posts.
    protected void Page_Init(object sender, EventArgs e)
    {
        int postId, year, month;
        if (int.TryParse(Request.QueryString["PostId"], out postId))
            _Post = PostController.GetPost(postId);
        if (_Post != null)
        {
            ShowPost(_Post, true);
            foreach (Comment comment in CommentController.GetComments(_Post.PostId))
            {
                CommentView view = (CommentView)LoadControl("CommentView.ascx");
                view.Comment = comment;
                Posts.Controls.Add(view);
            }
            CommentForm.Visible = true;
            // Post back to the friendly address, which carries the PostId.
            Page.Form.Action = Request.RawUrl;
            return;
        }

        List<Post> posts = null;
        if (Request.QueryString["Category"] != null)
        {
            Category category = CategoryController.GetCategory(Request.QueryString["Category"]);
            if (category != null)
                posts = PostController.GetPosts(category, PostController.GetPostsCount(category));
        }
        else if (Request.QueryString["Tag"] != null)
        {
            Tag tag = TagController.GetTag(Request.QueryString["Tag"]);
            if (tag != null)
                posts = PostController.GetPosts(tag, PostController.GetPostsCount(tag));
        }
        else if (Request.QueryString["Author"] != null)
            // The rewriter lowercases the name, so it is matched without case.
            posts = PostController.GetPosts().FindAll(p => string.Equals(p.Author, Request.QueryString["Author"], StringComparison.OrdinalIgnoreCase));
        else if (int.TryParse(Request.QueryString["Year"], out year) && int.TryParse(Request.QueryString["Month"], out month))
            posts = PostController.GetPosts(new DateTime(year, month, 1));
        else
            posts = DataFilterController.GetFilteredData(ModuleId);

        if (posts != null)
            foreach (Post post in posts)
                ShowPost(post, false);
    }

    private void ShowPost(Post post, bool full)
    {
        PostView view = (PostView)LoadControl("PostView.ascx");
        view.Post = post;
        view.ShowFullPost = full;
        Posts.Controls.Add(view);
    }

    protected void AddComment_Click(object sender, EventArgs e)
    {
        Comment comment = new Comment();
        comment.PostId = _Post.PostId;
        comment.Author = CommentAuthor.Text;
        comment.Email = CommentEmail.Text;
        comment.Website = CommentWebsite.Text;
        comment.Content = CommentContent.Text;
        comment.Date = DateTime.Now;
        comment.IsApproved = !BlogController.ModerateComments;
        CommentController.AddComment(comment);
        Response.Redirect(Request.RawUrl);
    }
</script>
<asp:PlaceHolder ID="Posts" runat="server" />
<asp:Panel ID="CommentForm" runat="server" Visible="false" CssClass="CommentForm">
    <label>Name <asp:TextBox ID="CommentAuthor" runat="server" /></label>
    <label>E-mail <asp:TextBox ID="CommentEmail" runat="server" /></label>
    <label>Website <asp:TextBox ID="CommentWebsite" runat="server" /></label>
    <asp:TextBox ID="CommentContent" runat="server" TextMode="MultiLine" />
    <asp:Button ID="AddComment" runat="server" Text="Add comment" OnClick="AddComment_Click" />
</asp:Panel>
