<%@ Control Language="C#" Inherits="viBlog.Classes.PostView" %>
<div class="post">
    <h3><a href="<%= Post.Url %>"><%= HttpUtility.HtmlEncode(Post.Title) %></a></h3>
    <div class="info"><%= Post.Date.ToString("d MMMM yyyy") %>, <%= HttpUtility.HtmlEncode(Post.Author) %></div>
    <div class="text"><%= ShowFullPost ? Description() : Post.Summary %></div>
    <div class="links">
        <span class="categories"><%= GetCategories() %></span>
        <span class="tags"><%= GetTags() %></span>
        <span class="comments"><%= GetCommentsCount() %> comments</span>
    </div>
</div>
