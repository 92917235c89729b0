/*
 * Tests the forum package's static controllers for categories, forums, threads, replies, forum
 * users and the page-id settings, then the forum pages served by the test site. The helpers build
 * a category and forum, a thread or a reply and return what later steps need; because titles can
 * repeat in the shared store, NewForum takes the last match by title. The request tests first
 * build data inside Site.Run, which also hands values out of its delegate, then send requests
 * through the site's address rewriting and check rendered markup, status codes and redirects. A
 * forum's post count is its threads plus their replies, and a forum user's PostsCount grows with
 * each post made through the editor.
 */
using System;
using System.Linq;
using viForum.Classes;
using viForum.Controllers;
using Xunit;

namespace Tests
{
    public class ForumTests
    {
        /// <summary>
        /// Adds a category and a forum in it and returns the forum as read back. AddCategory and
        /// AddForum give no id here, so both are found by title; Last picks the newest match when
        /// the same title exists already, which relies on the lists keeping insertion order.
        /// </summary>
        private static Forum NewForum(string category, string title)
        {
            Category c = new Category();
            c.Title = category;
            CategoryController.AddCategory(c);
            Forum forum = new Forum();
            forum.CategoryId = CategoryController.GetCategories().Last(p => p.Title == category).CategoryId;
            forum.Title = title;
            forum.Description = "About " + title;
            ForumController.AddForum(forum);
            return ForumController.GetForums().Last(f => f.Title == title);
        }

        /// <summary>
        /// Adds a thread by a fixed author and returns the id from AddThread; the content is built
        /// from the title, which the Threads test checks.
        /// </summary>
        private static int NewThread(int forumId, string title, DateTime date)
        {
            Thread thread = new Thread();
            thread.ForumId = forumId;
            thread.UserName = "ann";
            thread.Title = title;
            thread.Date = date;
            thread.Content = "Text of " + title;
            return ThreadController.AddThread(thread);
        }

        /// <summary>
        /// Adds a reply by a fixed second user and returns its id; the date decides which reply
        /// GetLatestReply picks.
        /// </summary>
        private static int NewReply(int threadId, string content, DateTime date)
        {
            Reply reply = new Reply();
            reply.ThreadId = threadId;
            reply.UserName = "bob";
            reply.Date = date;
            reply.Content = content;
            return ReplyController.AddReply(reply);
        }

        [Fact]
        public void SettingsAndPageIds()
        {
            Site.Run(() =>
            {
                // Each forum page id is its own stored setting: all four read back their values,
                // and rewriting one changes only that one.
                BaseController.ForumPageId = 21;
                BaseController.ForumThreadListPageId = 22;
                BaseController.ForumThreadPageId = 23;
                BaseController.ForumEditorPageId = 24;
                Assert.Equal(21, BaseController.ForumPageId);
                Assert.Equal(22, BaseController.ForumThreadListPageId);
                Assert.Equal(23, BaseController.ForumThreadPageId);
                Assert.Equal(24, BaseController.ForumEditorPageId);
                BaseController.ForumPageId = 31;
                Assert.Equal(31, BaseController.ForumPageId);

                BaseController.AddSetting("Motto", "Be kind");
                Assert.Equal("Be kind", BaseController.GetSetting("Motto"));
                // A deleted forum setting reads as an empty string.
                BaseController.DeleteSetting("Motto");
                Assert.Equal("", BaseController.GetSetting("Motto"));
            });
        }

        [Fact]
        public void Categories()
        {
            Site.Run(() =>
            {
                Category category = new Category();
                category.Title = "General";
                CategoryController.AddCategory(category);
                category = CategoryController.GetCategories().Last(c => c.Title == "General");
                // GetCategory returns the same instance as the list, so the title change below is
                // made on that shared object before UpdateCategory stores it.
                Assert.Same(category, CategoryController.GetCategory(category.CategoryId));

                category.Title = "Common";
                CategoryController.UpdateCategory(category);
                Assert.Equal("Common", CategoryController.GetCategory(category.CategoryId).Title);
                CategoryController.DeleteCategory(category);
                Assert.Null(CategoryController.GetCategory(category.CategoryId));
            });
        }

        [Fact]
        public void Forums()
        {
            Site.Run(() =>
            {
                Forum forum = NewForum("Hobbies", "Gardening");
                // A forum's Url ends with its id and title under /Forum/; the category overload of
                // GetForums returns only that category's forums.
                Assert.EndsWith("/Forum/" + forum.ForumId + "/Gardening.aspx", forum.Url);
                Assert.Same(forum, ForumController.GetForum(forum.ForumId));
                Assert.Equal(new[] { forum.ForumId }, ForumController.GetForums(CategoryController.GetCategory(forum.CategoryId)).Select(f => f.ForumId));

                // A forum added without a description still counts as the category's second forum.
                Forum second = new Forum();
                second.CategoryId = forum.CategoryId;
                second.Title = "Cooking";
                ForumController.AddForum(second);
                Assert.Equal(2, ForumController.GetForums(CategoryController.GetCategory(forum.CategoryId)).Count);

                int thread = NewThread(forum.ForumId, "Roses", new DateTime(2100, 1, 1));
                NewReply(thread, "Prune them", new DateTime(2100, 1, 2));
                NewReply(thread, "In spring", new DateTime(2100, 1, 3));
                // The post count adds threads and replies: one thread and two replies give 3, and
                // the forum with no threads gives 0.
                Assert.Equal(3, ForumController.GetPostCount(forum.ForumId));
                Assert.Equal(0, ForumController.GetPostCount(ForumController.GetForums().Last(f => f.Title == "Cooking").ForumId));

                forum.Title = "Garden";
                ForumController.UpdateForum(forum);
                Assert.Equal("Garden", ForumController.GetForum(forum.ForumId).Title);
                // Once updated, the Url follows the new title.
                Assert.EndsWith("/Garden.aspx", ForumController.GetForum(forum.ForumId).Url);
                ForumController.DeleteForum(forum);
                Assert.Null(ForumController.GetForum(forum.ForumId));
            });
        }

        [Fact]
        public void Threads()
        {
            Site.Run(() =>
            {
                Forum forum = NewForum("Threads", "Talk");
                int older = NewThread(forum.ForumId, "Older", new DateTime(2100, 2, 1));
                int newer = NewThread(forum.ForumId, "Newer", new DateTime(2100, 2, 2));

                Thread thread = ThreadController.GetThread(older);
                Assert.Equal("Text of Older", thread.Content);
                Assert.EndsWith("/Forum/Thread/" + older + "/Older.aspx", thread.Url);
                // A forum's threads are listed newest first by date, and GetLatestThread returns
                // the one with the latest date.
                Assert.Equal(new[] { newer, older }, ThreadController.GetThreads(forum.ForumId).Select(t => t.ThreadId));
                Assert.Equal(2, ThreadController.GetThreadCount(forum.ForumId));
                Assert.Equal(newer, ThreadController.GetLatestThread(forum.ForumId).ThreadId);

                // The title holds a question mark, space, hash and slash, which the Url
                // percent-encodes so they stay inside the last path segment; moving the date past
                // the other thread makes this one the latest.
                thread.Title = "Oldest? #1/2";
                thread.Date = new DateTime(2100, 2, 3);
                ThreadController.UpdateThread(thread);
                Assert.Equal("Oldest? #1/2", ThreadController.GetThread(older).Title);
                Assert.EndsWith("/Forum/Thread/" + older + "/Oldest%3F%20%231%2F2.aspx", ThreadController.GetThread(older).Url);
                Assert.Equal(older, ThreadController.GetLatestThread(forum.ForumId).ThreadId);

                // Deleting a thread by id lowers the forum's thread count from 2 to 1.
                ThreadController.DeleteThread(newer);
                Assert.Null(ThreadController.GetThread(newer));
                Assert.Equal(1, ThreadController.GetThreadCount(forum.ForumId));
            });
        }

        [Fact]
        public void LatestThreadsAreNewestFirst()
        {
            Site.Run(() =>
            {
                Forum forum = NewForum("Latest", "News");
                // These dates lie after those of the other tests, so the three threads lead the
                // site-wide list: the newest two are B then C, and A is left out.
                int a = NewThread(forum.ForumId, "A", new DateTime(2190, 1, 1));
                int b = NewThread(forum.ForumId, "B", new DateTime(2190, 1, 3));
                int c = NewThread(forum.ForumId, "C", new DateTime(2190, 1, 2));
                Assert.Equal(new[] { b, c }, ThreadController.GetLatestForumThreads(2).Select(t => t.ThreadId));
                // A forum with no threads has no latest thread, so null comes back.
                Assert.Null(ThreadController.GetLatestThread(NewForum("Latest", "Empty").ForumId));
            });
        }

        [Fact]
        public void Replies()
        {
            Site.Run(() =>
            {
                Forum forum = NewForum("Replies", "Ask");
                int thread = NewThread(forum.ForumId, "Question", new DateTime(2100, 3, 1));
                int first = NewReply(thread, "First answer", new DateTime(2100, 3, 2));
                int second = NewReply(thread, "Second answer", new DateTime(2100, 3, 3));

                Assert.Equal("First answer", ReplyController.GetReply(first).Content);
                // Replies come back in the order first, second, and the later date makes the
                // second the latest.
                Assert.Equal(new[] { first, second }, ReplyController.GetReplies(thread).Select(r => r.ReplyId));
                Assert.Equal(2, ReplyController.GetRepliesCount(thread));
                Assert.Equal(second, ReplyController.GetLatestReply(thread).ReplyId);

                Reply reply = ReplyController.GetReply(first);
                reply.Content = "Better answer";
                // A later date makes the first reply the latest, while its id stays the same.
                reply.Date = new DateTime(2100, 3, 4);
                ReplyController.UpdateReply(reply);
                Assert.Equal("Better answer", ReplyController.GetReply(first).Content);
                Assert.Equal(first, ReplyController.GetLatestReply(thread).ReplyId);

                ReplyController.DeleteReply(first);
                Assert.Null(ReplyController.GetReply(first));
                Assert.Equal(new[] { second }, ReplyController.GetReplies(thread).Select(r => r.ReplyId));
                Assert.Equal(1, ReplyController.GetRepliesCount(thread));
                // With one thread and one reply left, the forum's post count is 2.
                Assert.Equal(2, ForumController.GetPostCount(forum.ForumId));
            });
        }

        [Fact]
        public void Users()
        {
            Site.Run(() =>
            {
                // UpdateUser with a new User object replaces the stored PostsCount of 1 with 5.
                UserController.AddUser(new User("carol", 1));
                Assert.Equal(1, UserController.GetUser("carol").PostsCount);
                UserController.UpdateUser(new User("carol", 5));
                Assert.Equal(5, UserController.GetUser("carol").PostsCount);
                // Both DeleteUser overloads are used: one takes a name as sender plus EventArgs,
                // the shape of an event handler, the other a User object.
                UserController.DeleteUser("carol", EventArgs.Empty);
                Assert.Null(UserController.GetUser("carol"));
                UserController.AddUser(new User("dave", 2));
                UserController.DeleteUser(UserController.GetUser("dave"));
                Assert.Null(UserController.GetUser("dave"));
            });
        }

        [Fact]
        public void ForumUsersFollowMemberDeletionFromTheStart()
        {
            Site.Run(() =>
            {
                // A member and a matching forum user are made in the shared site.
                SiteTests.NewMember("hugo", null);
                UserController.AddUser(new User("hugo", 1));
            });
            // A second start of the site, where no forum page has been shown yet.
            TestSiteHost fresh = Site.StartCopy("fresh-site", "/");
            // The copy is started by a Login.aspx request, not a forum page; deleting the member
            // there must still remove the forum user, so the tie from member deletion to forum
            // users has to be in place from site start.
            Assert.Equal(200, fresh.Process("GET", "Login.aspx", "", new string[0][], null, 80).Status);
            fresh.Run(() => System.Web.Security.Membership.DeleteUser("hugo"));
            Assert.True(fresh.Call(() => UserController.GetUser("hugo") == null));
        }

        [Fact]
        public void DeletingAnUnknownUserDoesNothing()
        {
            Site.Run(() =>
            {
                Assert.Null(UserController.GetUser("nobody"));
                // Deleting a name with no forum user neither throws nor creates one.
                UserController.DeleteUser("nobody", EventArgs.Empty);
                Assert.Null(UserController.GetUser("nobody"));
            });
        }
    
        /// <summary>
        /// The four forum pages, each with the forum module, and a forum with a thread and a reply:
        /// page ids, then the forum and thread ids.
        /// </summary>
        private static int[] ForumSite(string prefix)
        {
            // Each of the four pages gets the forum module in ContentPane, and the four page-id
            // settings point the forum at these pages so later requests render them.
            int front = SiteTests.NewPage(prefix + " forums");
            int list = SiteTests.NewPage(prefix + " threads");
            int threadPage = SiteTests.NewPage(prefix + " thread");
            int editor = SiteTests.NewPage(prefix + " editor");
            foreach (int page in new[] { front, list, threadPage, editor })
                SiteTests.AddModule("viForum", page, "ContentPane", "Forum");
            BaseController.ForumPageId = front;
            BaseController.ForumThreadListPageId = list;
            BaseController.ForumThreadPageId = threadPage;
            BaseController.ForumEditorPageId = editor;

            Forum forum = NewForum(prefix + " category", prefix + " forum");
            int thread = NewThread(forum.ForumId, prefix + " question", new DateTime(2100, 5, 1));
            NewReply(thread, prefix + " answer", new DateTime(2100, 5, 2));
            // The layout is fixed: indexes 0 to 3 are the front, list, thread and editor pages, 4
            // the forum id and 5 the thread id.
            return new[] { front, list, threadPage, editor, forum.ForumId, thread };
        }

        [Fact]
        public void RewriterAddresses()
        {
            // Site.Run returns its delegate's result, here the ids built inside it.
            int[] ids = Site.Run(() => ForumSite("Rewrite"));

            // The page title shows which of the four pages an address reached. The paths mix
            // letter case and the thread slug differs from the thread title, so matching goes by
            // the ids and not the slug text.
            Assert.Equal("Rewrite forums", Site.Title(Site.Request("forum")));
            SiteServer.SiteResponse list = Site.Request("Forum/" + ids[4] + "/Rewrite forum.aspx");
            Assert.Equal("Rewrite threads", Site.Title(list));
            Assert.Contains(">Rewrite question</a>", list.Text);
            SiteServer.SiteResponse thread = Site.Request("forum/thread/" + ids[5] + "/question.aspx");
            Assert.Equal("Rewrite thread", Site.Title(thread));
            Assert.Contains("<p>Rewrite answer</p>", thread.Text);
            // The editor takes a forum id to add a thread, and a forum id and thread id to add a
            // reply.
            Assert.Equal("Rewrite editor", Site.Title(Site.Request("forum/editor/addthread/" + ids[4] + ".aspx")));
            Assert.Equal("Rewrite editor", Site.Title(Site.Request("forum/editor/addreply/" + ids[4] + "/" + ids[5] + ".aspx")));
            // A thread id with no thread gives a 404 status.
            Assert.Equal(404, Site.Request("forum/thread/999999/none.aspx").Status);
        }

        [Fact]
        public void ModuleListsForumsAndTakesPostsFromMembers()
        {
            int[] ids = Site.Run(() =>
            {
                // The member is made in the same Site.Run as the forum pages, before the sign-in
                // below.
                SiteTests.NewMember("gwen", null);
                return ForumSite("Module");
            });

            string front = Site.Request("forum").Text;
            // The front page lists the forum with 1 thread and 2 posts, the thread plus its reply.
            Assert.Contains(">Module forum</a> 1 threads, 2 posts", front);
            // Without a sign-in cookie the editor shows a sign-in prompt instead of the form.
            Assert.Contains("Sign in", Site.Request("forum/editor/addthread/" + ids[4] + ".aspx").Text);

            string cookie = Site.SignIn("gwen", "secret");
            SiteServer.SiteResponse editor = Site.Request("forum/editor/addthread/" + ids[4] + ".aspx", cookie);
            // Submit posts the editor form with the named fields; a successful post answers 302
            // with the new thread's address in Location and raises the member's PostsCount to 1.
            SiteServer.SiteResponse added = Site.Submit(editor, cookie, "EditorTitle", "New topic", "EditorContent", "Topic text", "Submit", "Post");
            Assert.Equal(302, added.Status);
            string threadUrl = added.Header("Location");
            Assert.Contains("/Forum/Thread/", threadUrl);
            Assert.Equal(1, Site.Run(() => UserController.GetUser("gwen").PostsCount));

            int threadId = int.Parse(threadUrl.Split('/')[5]);
            editor = Site.Request("forum/editor/addreply/" + ids[4] + "/" + threadId + ".aspx", cookie);
            Site.Submit(editor, cookie, "EditorContent", "My own answer", "Submit", "Post");
            string thread = Site.Request("forum/thread/" + threadId + "/topic.aspx").Text;
            // The editor links on a thread page are absolute and take their host from the
            // request's Host header, so a request naming another host gets links to that host and
            // a plain request gets links to the default test address.
            SiteServer.SiteResponse otherHost = Site.Host.Process("GET", "forum/thread/" + threadId + "/topic.aspx", "", new[] { new[] { "Host", "other.example" } }, null, 80);
            Assert.Contains("http://other.example/Forum/Editor/", otherHost.Text);
            Assert.Contains("http://127.0.0.1/Forum/Editor/", Site.Request("forum/thread/" + threadId + "/topic.aspx").Text);
            Assert.Contains("<h3>New topic</h3>", thread);
            // The thread shows its author with the current post count, 2 after the thread and the
            // reply.
            Assert.Contains("gwen (2 posts), ", thread);
            Assert.Contains("<p>My own answer</p>", thread);
            Assert.Equal(2, Site.Run(() => UserController.GetUser("gwen").PostsCount));

            // Deleting the member through the membership API also removes the forum user.
            Site.Run(() => System.Web.Security.Membership.DeleteUser("gwen"));
            Assert.True(Site.Run(() => UserController.GetUser("gwen") == null));
        }
    }
}
