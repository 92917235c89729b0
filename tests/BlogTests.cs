/*
 * Tests the blog's controllers and pages against one shared store. Each test makes its own posts,
 * categories, tags, comments and data filters inside Site.Run, then checks lookups, counts,
 * newest-first order and paging. The last two tests send requests through Site.Request and
 * Site.Submit to check rewritten blog addresses and the comment form. Because the store is shared,
 * counts are taken relative to a starting value. Some assertions rely on other tests' data, such
 * as the 2190 posts being the newest and comment moderation being off when Settings starts.
 */
using System;
using System.Linq;
using telvatec.SmartEngine.Modules;
using viBlog.Classes;
using viBlog.Controllers;
using Xunit;

namespace Tests
{
    public class BlogTests
    {
        /// <summary>
        /// Returns the id AddPost gives. Later assertions look for the "About &lt;title&gt;"
        /// summary, the "&lt;p&gt;&lt;title&gt;&lt;/p&gt;" body and the lower-cased title as the
        /// slug in "/Blog/Post/&lt;id&gt;/&lt;slug&gt;.aspx".
        /// </summary>
        internal static int NewPost(string title, DateTime date, string author = "ann")
        {
            Post post = new Post();
            post.Title = title;
            post.Author = author;
            post.Date = date;
            post.Summary = "About " + title;
            post.Url = title.ToLower();
            return PostController.AddPost(post, "<p>" + title + "</p>");
        }

        /// <summary>
        /// Reads the category back by name after AddCategory and uses that copy's CategoryId to
        /// link each post, so the id comes from the store.
        /// </summary>
        private static Category NewCategory(string name, params int[] posts)
        {
            Category category = new Category();
            category.Name = name;
            CategoryController.AddCategory(category);
            category = CategoryController.GetCategory(name);
            foreach (int post in posts)
                CategoryController.InsertCategory(category.CategoryId, post);
            return category;
        }

        /// <summary>
        /// Returns the filter read back by module id, so FilterId is filled in and the values
        /// checked are the stored ones.
        /// </summary>
        private static viBlogDataFilter NewFilter(int moduleId, DataFilterController.FILTER type, string data, int items)
        {
            viBlogDataFilter filter = new viBlogDataFilter();
            filter.ModuleId = moduleId;
            filter.FilterType = type;
            filter.Data = data;
            filter.ItemsCount = items;
            DataFilterController.AddFilter(filter);
            return DataFilterController.GetFilter(moduleId);
        }

        /// <summary>
        /// Keeps the list's order, so the array comparisons below check ordering as well as
        /// membership.
        /// </summary>
        private static int[] Ids(System.Collections.Generic.List<Post> posts)
        {
            return posts.Select(p => p.PostId).ToArray();
        }

        [Fact]
        public void Settings()
        {
            Site.Run(() =>
            {
                BlogController.BlogName = "Notes";
                BlogController.BlogTagLine = "Short notes";
                BlogController.BlogPageId = 12;
                BlogController.PostsCountPerPage = 4;
                Assert.Equal("Notes", BlogController.BlogName);
                Assert.Equal("Short notes", BlogController.GetSetting("BlogTagLine"));
                Assert.Equal(12, BlogController.BlogPageId);
                Assert.Equal(4, BlogController.PostsCountPerPage);

                // Expects moderation to be off at the start; ModuleShowsPostsAndTakesComments
                // turns it off again after switching it on.
                Assert.False(BlogController.ModerateComments);
                BlogController.ModerateComments = true;
                Assert.True(BlogController.ModerateComments);
                BlogController.ModerateComments = false;
                BlogController.DeleteSetting("BlogTagLine");
                // A deleted setting reads back as an empty string, not null.
                Assert.Equal("", BlogController.GetSetting("BlogTagLine"));
            });
        }

        [Fact]
        public void Posts()
        {
            Site.Run(() =>
            {
                // Other tests add posts to the same store, so only the change from this count is
                // asserted.
                int before = PostController.GetPostsCount();
                int first = NewPost("First", new DateTime(2190, 3, 5));
                int second = NewPost("Second", new DateTime(2190, 3, 6));
                Assert.Equal(before + 2, PostController.GetPostsCount());

                Post post = PostController.GetPost(first);
                Assert.Equal("First", post.Title);
                Assert.EndsWith("/Blog/Post/" + first + "/first.aspx", post.Url);
                Assert.Equal("<p>First</p>", PostController.GetPostDescription(first));

                post.Title = "Renamed";
                post.Url = "renamed";
                PostController.UpdatePost(post, "<p>Changed</p>");
                Assert.Equal("Renamed", PostController.GetPost(first).Title);
                Assert.Equal("<p>Changed</p>", PostController.GetPostDescription(first));

                // GetPosts(2) gives the two newest posts, newest first. This holds only while
                // these 2190 posts are dated later than any others in the store.
                Assert.Equal(new[] { second, first }, Ids(PostController.GetPosts(2)));
                Assert.Contains(PostController.GetPosts(), p => p.PostId == first);
                // A date in March 2190 gives both posts dated 5 and 6 March 2190, newest first.
                Assert.Equal(new[] { second, first }, Ids(PostController.GetPosts(new DateTime(2190, 3, 1))));
                Assert.Equal(2, PostController.GetPostsCount(new DateTime(2190, 3, 1)));
                // In the id list "second,999999,first" with a count of 1, the unknown 999999 is
                // skipped and only second comes back. GetPostsCount with such a list counts only
                // the 2 posts that exist.
                Assert.Equal(new[] { second }, Ids(PostController.GetPosts(second + ",999999," + first, 1)));
                Assert.Equal(2, PostController.GetPostsCount(first + ",999999," + second));

                Category category = NewCategory("Posts category", first);
                Assert.Equal(new[] { first }, Ids(PostController.GetPosts(category, 5)));
                Assert.Equal(1, PostController.GetPostsCount(category));
                TagController.AddTag(new Tag("posts-tag"));
                Tag tag = TagController.GetTag("posts-tag");
                TagController.InsertTag(tag.TagId, second);
                Assert.Equal(new[] { second }, Ids(PostController.GetPosts(tag, 5)));
                Assert.Equal(1, PostController.GetPostsCount(tag));

                // The first archive entry is the latest month that has posts, here March 2190,
                // with its year, month number and month name.
                ArchiveData month = PostController.GetArchives().First();
                Assert.Equal(2190, month.Year);
                Assert.Equal(3, month.Month);
                Assert.Equal("March", month.MonthName);

                PostController.DeletePost(first);
                // A deleted post's id gives null rather than throwing.
                Assert.Null(PostController.GetPost(first));
                Assert.Equal(before + 1, PostController.GetPostsCount());
            });
        }

        [Fact]
        public void CategoriesAndTags()
        {
            Site.Run(() =>
            {
                int post = NewPost("Tagged", new DateTime(2100, 1, 1));
                Category category = NewCategory("Travel");
                Assert.True(CategoryController.CategoryNameExist("Travel"));
                category.Name = "Trips";
                CategoryController.UpdateCategory(category);
                Assert.Equal("Trips", CategoryController.GetCategory(category.CategoryId).Name);

                CategoryController.InsertCategory(category.CategoryId, post);
                Assert.Equal("Trips", CategoryController.GetCategories(post).Single().Name);
                Assert.Equal(1, CategoryController.GetCategoryPostsCount(category.CategoryId));
                CategoryController.RemoveCategory(category.CategoryId, post);
                Assert.Empty(CategoryController.GetCategories(post));
                Assert.Equal(0, CategoryController.GetCategoryPostsCount(category.CategoryId));
                CategoryController.DeleteCategory(category);
                // After DeleteCategory, a lookup by the new name, in any case, finds nothing.
                Assert.Null(CategoryController.GetCategory("trips"));
                Assert.DoesNotContain(CategoryController.GetCategories(), c => c.Name == "Trips");

                TagController.AddTag(new Tag("Sun"));
                // The tag was added as "Sun" and is found as "sun", so tag lookup by name ignores
                // case.
                Tag tag = TagController.GetTag("sun");
                // Lookup by id hands back the very object the lookup by name gave, not an equal
                // copy.
                Assert.Same(tag, TagController.GetTag(tag.TagId));
                TagController.InsertTag(tag.TagId, post);
                Assert.Equal("Sun", TagController.GetTags(post).Single().Name);
                // GetTagCount gives one entry per tag, keyed by DataId, with the number of posts
                // linked to it.
                Assert.Equal(1, TagController.GetTagCount().Single(c => c.DataId == tag.TagId).Count);
                TagController.RemoveTag(tag.TagId, post);
                Assert.Empty(TagController.GetTags(post));
                TagController.DeleteTag(tag.TagId);
                Assert.Null(TagController.GetTag("sun"));
            });
        }

        private static int NewComment(int post, string author, bool approved)
        {
            Comment comment = new Comment();
            comment.PostId = post;
            comment.Author = author;
            comment.Email = author + "@example.org";
            comment.Website = "example.org";
            comment.Date = new DateTime(2190, 1, 1);
            comment.Content = "Hello from " + author;
            comment.IsApproved = approved;
            return CommentController.AddComment(comment);
        }

        [Fact]
        public void Comments()
        {
            Site.Run(() =>
            {
                int post = NewPost("Commented", new DateTime(2100, 1, 2));
                // The first comment is approved exactly when moderation is off, which Settings
                // expects. GetApprovedComment(first) below needs it approved.
                int first = NewComment(post, "bo", !BlogController.ModerateComments);
                Comment comment = CommentController.GetComments(post).Single();
                Assert.Equal("Hello from bo", comment.Content);
                Assert.Equal("http://example.org", comment.Website);
                Assert.Equal(1, CommentController.GetCommentsCount(post));
                Assert.NotNull(CommentController.GetApprovedComment(first));
                Assert.Contains(CommentController.GetRecentComments(5), c => c.CommentId == first);

                int second = NewComment(post, "cy", false);
                Assert.Contains(CommentController.GetUnapprovedComments(), c => c.CommentId == second);
                // GetComments lists only approved comments, in id order. Before approval it gives
                // {first}; after ApproveComment(second) it gives {first, second}.
                Assert.Equal(new[] { first }, CommentController.GetComments(post).Select(c => c.CommentId));
                CommentController.ApproveComment(second);
                Assert.Equal(new[] { first, second }, CommentController.GetComments(post).Select(c => c.CommentId));
                Assert.Contains(CommentController.GetApprovedComments(), c => c.CommentId == second);
                Assert.Equal(2, CommentController.GetCommentsCount(post));

                CommentController.DeleteComment(first);
                Assert.Equal(new[] { second }, CommentController.GetComments(post).Select(c => c.CommentId));
                // DeleteComments clears every comment of the post, and the count then drops to 0.
                CommentController.DeleteComments(post);
                Assert.Empty(CommentController.GetComments(post));
                Assert.Equal(0, CommentController.GetCommentsCount(post));
            });
        }

        [Fact]
        public void Filters()
        {
            Site.Run(() =>
            {
                int a = NewPost("Fa", new DateTime(2100, 2, 1));
                int b = NewPost("Fb", new DateTime(2100, 2, 2));
                int c = NewPost("Fc", new DateTime(2100, 2, 3));
                Category category = NewCategory("Filtered", a, b, c);

                viBlogDataFilter filter = NewFilter(70001, DataFilterController.FILTER.LATEST_BY_CATEGORY, category.CategoryId.ToString(), 2);
                Assert.Equal(DataFilterController.FILTER.LATEST_BY_CATEGORY, filter.FilterType);
                // With ItemsCount 2 over posts a, b and c (1 to 3 February 2100), the default call
                // gives page 0, the two newest {c, b}, and page 1 holds {a}.
                // GetFilteredDataPagesCount gives 1, the index of that last page, not the number
                // of pages.
                Assert.Equal(new[] { c, b }, Ids(DataFilterController.GetFilteredData(70001)));
                Assert.Equal(1, DataFilterController.GetFilteredDataPagesCount(70001));
                Assert.Equal(new[] { c, b }, Ids(DataFilterController.GetFilteredData(70001, 0)));
                Assert.Equal(new[] { a }, Ids(DataFilterController.GetFilteredData(70001, 1)));

                filter.ItemsCount = 3;
                DataFilterController.UpdateFilter(filter);
                // After UpdateFilter raises ItemsCount to 3, one page holds all three posts, still
                // newest first.
                Assert.Equal(new[] { c, b, a }, Ids(DataFilterController.GetFilteredData(70001)));
                Assert.Contains(DataFilterController.GetFilters(), f => f.ModuleId == 70001);

                DataFilterController.DeleteFilter(filter.FilterId);
                Assert.Null(DataFilterController.GetFilter(70001));
                // With no filter for the module, GetFilteredData gives null rather than an empty
                // list.
                Assert.Null(DataFilterController.GetFilteredData(70001));
            });
        }

        [Fact]
        public void LatestByDateServesItsLastPage()
        {
            Site.Run(() =>
            {
                for (int day = 1; day <= 3; day++)
                    NewPost("Late", new DateTime(2100, 5, day));
                int total = PostController.GetPostsCount();
                // These steps make total % items nonzero, so the last page is partial. An odd
                // total with items 2 never divides evenly. An even total uses items 3, and if it
                // divides by 3 one more post makes the remainder 1. For example, total 6 becomes 7
                // with items 3: last = (7-1)/3 = 2, pages 0 and 1 hold 3 posts each, page 2 holds
                // 7 % 3 = 1, and page 3 is null.
                int items = total % 2 == 0 ? 3 : 2;
                if (total % items == 0)
                    NewPost("Later", new DateTime(2100, 5, 4));
                total = PostController.GetPostsCount();
                NewFilter(70002, DataFilterController.FILTER.LATEST_BY_DATE, null, items);

                int last = DataFilterController.GetFilteredDataPagesCount(70002);
                Assert.Equal((total - 1) / items, last);
                Assert.Equal(items, DataFilterController.GetFilteredData(70002).Count);
                Assert.Equal(total % items, DataFilterController.GetFilteredData(70002, last).Count);
                Assert.Null(DataFilterController.GetFilteredData(70002, last + 1));
            });
        }

        [Fact]
        public void TagAndPostListFiltersPage()
        {
            Site.Run(() =>
            {
                int a = NewPost("Ta", new DateTime(2100, 3, 1));
                int b = NewPost("Tb", new DateTime(2100, 3, 2));
                int c = NewPost("Tc", new DateTime(2100, 3, 3));
                TagController.AddTag(new Tag("paged"));
                Tag tag = TagController.GetTag("paged");
                TagController.InsertTag(tag.TagId, a);
                TagController.InsertTag(tag.TagId, b);
                TagController.InsertTag(tag.TagId, c);

                NewFilter(70003, DataFilterController.FILTER.LATEST_BY_TAG, tag.TagId.ToString(), 2);
                // Tagged posts page like category ones: {c, b}, then {a}. Page 3 lies past the
                // last page (1) and gives null.
                Assert.Equal(new[] { c, b }, Ids(DataFilterController.GetFilteredData(70003)));
                Assert.Equal(new[] { a }, Ids(DataFilterController.GetFilteredData(70003, 1)));
                Assert.Null(DataFilterController.GetFilteredData(70003, 3));

                // The list "a,c,999999,b" keeps its listed order rather than date order, even
                // though c is newer than a, and skips the unknown 999999. Two per page gives {a,
                // c}, then {b}, with last page index 1.
                NewFilter(70004, DataFilterController.FILTER.POSTS_LIST, a + "," + c + ",999999," + b, 2);
                Assert.Equal(new[] { a, c }, Ids(DataFilterController.GetFilteredData(70004)));
                Assert.Equal(1, DataFilterController.GetFilteredDataPagesCount(70004));
                Assert.Equal(new[] { b }, Ids(DataFilterController.GetFilteredData(70004, 1)));
                Assert.Null(DataFilterController.GetFilteredData(70004, 3));
            });
        }

        [Fact]
        public void FilterOfNoItemsGivesNothing()
        {
            Site.Run(() =>
            {
                // With ItemsCount 0, both the default page and page 0 give null, and the page
                // count is 0.
                NewFilter(70005, DataFilterController.FILTER.LATEST_BY_DATE, null, 0);
                Assert.Null(DataFilterController.GetFilteredData(70005));
                Assert.Null(DataFilterController.GetFilteredData(70005, 0));
                Assert.Equal(0, DataFilterController.GetFilteredDataPagesCount(70005));
                // A module id that has no filter also gives null.
                Assert.Null(DataFilterController.GetFilteredData(70099));
            });
        }

        [Fact]
        public void FilteredPostsFollowPostWrites()
        {
            Site.Run(() =>
            {
                int a = NewPost("Wa", new DateTime(2100, 4, 1));
                NewFilter(70006, DataFilterController.FILTER.POSTS_LIST, a.ToString(), 2);
                // POSTS_LIST results reflect later writes to the posts: the new title shows after
                // UpdatePost, and after DeletePost the list is empty rather than null.
                Assert.Equal("Wa", DataFilterController.GetFilteredData(70006).Single().Title);

                Post post = PostController.GetPost(a);
                post.Title = "Wa2";
                post.Url = "wa2";
                PostController.UpdatePost(post, "");
                Assert.Equal("Wa2", DataFilterController.GetFilteredData(70006).Single().Title);
                PostController.DeletePost(a);
                Assert.Empty(DataFilterController.GetFilteredData(70006));
            });
        }

        [Fact]
        public void CommentWebsiteGetsAScheme()
        {
            Comment comment = new Comment();
            comment.Website = "";
            Assert.Null(comment.Website);
            comment.Website = "HTTPS://example.org";
            Assert.Equal("HTTPS://example.org", comment.Website);
            comment.Website = "example.org";
            Assert.Equal("http://example.org", comment.Website);
        }
    
        /// <summary>
        /// Adds a page holding the viBlog module in ContentPane and points BlogPageId at it. Each
        /// call moves BlogPageId to the newest such page, so each test that requests blog addresses
        /// calls this first.
        /// </summary>
        private static int BlogPage(string title)
        {
            int page = SiteTests.NewPage(title);
            SiteTests.AddModule("viBlog", page, "ContentPane", "Blog");
            BlogController.BlogPageId = page;
            return page;
        }

        [Fact]
        public void RewriterAddresses()
        {
            // Data is created inside Site.Run, which hands back the new ids; the requests below
            // are then sent outside it.
            int[] ids = Site.Run(() =>
            {
                BlogPage("Blog page");
                int a = NewPost("Addressed", new DateTime(2150, 7, 1));
                int b = NewPost("Tagged", new DateTime(2150, 8, 1), "Bea");
                NewPost("Linked later", new DateTime(2150, 6, 1));
                NewCategory("Rewrites", a);
                NewCategory("Q&A", a);
                TagController.AddTag(new Tag("Sunny"));
                TagController.InsertTag(TagController.GetTag("sunny").TagId, b);
                TagController.AddTag(new Tag("R&D"));
                TagController.InsertTag(TagController.GetTag("R&D").TagId, a);
                return new[] { a, b };
            });

            Assert.Equal("Blog page", Site.Title(Site.Request("blog")));
            // "Bea" wrote only the post "Tagged", so the author page lists it and leaves out
            // "Addressed".
            SiteServer.SiteResponse author = Site.Request("Blog/Author/Bea.aspx");
            Assert.Equal("Blog page", Site.Title(author));
            Assert.Contains(">Tagged</a></h3>", author.Text);
            Assert.DoesNotContain(">Addressed</a></h3>", author.Text);
            string full = Site.Request("blog/post/" + ids[0] + "/addressed.aspx").Text;
            Assert.Contains("<p>Addressed</p>", full);
            // The "&" in category and tag names is written as "%26" in the address and as "&amp;"
            // in the link text.
            Assert.Contains("/Blog/Category/Q%26A.aspx\" rel=\"category\">Q&amp;A</a>", full);
            Assert.Contains("/Blog/Tag/R%26D.aspx\" rel=\"tag\">R&amp;D</a>", full);
            string category = Site.Request("Blog/Category/Rewrites.aspx").Text;
            Assert.Contains(">Addressed</a></h3>", category);
            Assert.DoesNotContain(">Tagged</a></h3>", category);
            Assert.DoesNotContain(">Linked later</a></h3>", category);
            // The post is linked to the category only after the first request; the second request
            // then lists it too, so the category page is not served as first built.
            Site.Run(() => CategoryController.InsertCategory(CategoryController.GetCategory("Rewrites").CategoryId,
                PostController.GetPosts().Single(p => p.Title == "Linked later").PostId));
            category = Site.Request("Blog/Category/Rewrites.aspx").Text;
            Assert.Contains(">Addressed</a></h3>", category);
            Assert.Contains(">Linked later</a></h3>", category);
            string tag = Site.Request("blog/tag/sunny.aspx").Text;
            Assert.Contains(">Tagged</a></h3>", tag);
            Assert.DoesNotContain(">Addressed</a></h3>", tag);
            // The archive address "2150/8" lists only the August 2150 post.
            string month = Site.Request("blog/archive/2150/8.aspx").Text;
            Assert.Contains(">Tagged</a></h3>", month);
            Assert.DoesNotContain(">Addressed</a></h3>", month);
        }

        [Fact]
        public void ModuleShowsPostsAndTakesComments()
        {
            int[] ids = Site.Run(() =>
            {
                int page = BlogPage("Blog module");
                int a = NewPost("Listed", new DateTime(2150, 9, 1));
                // BlogPage added exactly one module to the page, and that module's id is what the
                // POSTS_LIST filter is keyed by.
                NewFilter(ModuleController.GetModules(page).Single().ModuleId, DataFilterController.FILTER.POSTS_LIST, a.ToString(), 5);
                // With moderation off, the submitted comment shows on the next request.
                BlogController.ModerateComments = false;
                return new[] { page, a };
            });

            string list = Site.Request("Default.aspx?PageId=" + ids[0]).Text;
            Assert.Contains(">Listed</a></h3>", list);
            Assert.Contains("About Listed", list);

            string address = "blog/post/" + ids[1] + "/listed.aspx";
            SiteServer.SiteResponse post = Site.Request(address);
            Assert.Contains("<p>Listed</p>", post.Text);
            // Site.Submit sends the form from the post page with these field values. The site
            // answers with a 302 whose Location is the same post address.
            SiteServer.SiteResponse added = Site.Submit(post, null, "CommentAuthor", "Gus", "CommentWebsite", "gus.example.org",
                "CommentContent", "Nice post", "AddComment", "Add comment");
            Assert.Equal(302, added.Status);
            Assert.Equal("/" + address, added.Header("Location"));
            post = Site.Request(address);
            Assert.Contains("<a href=\"http://gus.example.org\" rel=\"nofollow\">Gus</a>", post.Text);
            Assert.Contains("<p>Nice post</p>", post.Text);
            Assert.Contains("1 comments", post.Text);

            // Moderation is on only for this one submission and is turned off again before the
            // assertions. The held comment is then missing from the page but listed among the
            // post's unapproved comments.
            Site.Run(() => BlogController.ModerateComments = true);
            Site.Submit(post, null, "CommentAuthor", "Hal", "CommentContent", "Held back", "AddComment", "Add comment");
            Site.Run(() => BlogController.ModerateComments = false);
            Assert.DoesNotContain("Held back", Site.Request(address).Text);
            Assert.Contains(ids[1], Site.Run(() => CommentController.GetUnapprovedComments().Select(c => c.PostId).ToArray()));
        }
    }
}
