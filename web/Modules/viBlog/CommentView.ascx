<%@ Control Language="C#" Inherits="viBlog.Classes.CommentView" %>
<div class="comment">
    <div class="author">
    <% if (Comment.Website != null) { %>
        <a href="<%= HttpUtility.HtmlAttributeEncode(Comment.Website) %>" rel="nofollow"><%= HttpUtility.HtmlEncode(Comment.Author) %></a>
    <% } else { %>
        <%= HttpUtility.HtmlEncode(Comment.Author) %>
    <% } %>
    </div>
    <div class="date"><%= Comment.Date.ToString("d MMMM yyyy HH:mm") %></div>
    <p><%= HttpUtility.HtmlEncode(Comment.Content) %></p>
</div>
