/*
 * Tests the news package: news items, nested categories, tags, the access helper lists, the
 * per-module data filters with their paging, and the news pages served by the test site. The
 * helpers write categories and tags straight through the data provider and then clear the cached
 * entries under news so the controllers read the new rows; news items go through NewsController,
 * which returns the new id. Only published items are counted and listed by default, and the
 * overloads passing false include drafts. Filters are keyed by module id and page through their
 * items, with page 0 first and GetFilteredDataPagesCount giving the index of the last page.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using telvatec.SmartEngine.Cache;
using telvatec.SmartEngine.Modules;
using viNews.Classes;
using viNews.Controllers;
using viNews.Providers;
using Xunit;

namespace Tests
{
    public class NewsTests
    {
        /// <summary>
        /// The provider's result is not used; after the news cache is cleared, the category is read
        /// back by its lower-cased name and parent id, the form every lookup in these tests uses.
        /// </summary>
        private static Category NewCategory(string name, int parentId)
        {
            viNewsDataProvider.Provider.AddCategory(name, parentId, 0, 0);
            DataCache.DeleteCacheMultiple("news");
            return CategoryController.GetCategory(name.ToLower(), parentId);
        }

        /// <summary>
        /// Adds an item with a summary and Url slug built from the title and a body of the title in
        /// a paragraph, and returns the id from AddNews; publish decides whether default reads see
        /// it.
        /// </summary>
        private static int NewNews(string title, DateTime date, int category, bool publish)
        {
            News news = new News();
            news.Title = title;
            news.Date = date;
            news.Category = category;
            news.Author = "ann";
            news.Summary = "About " + title;
            news.Publish = publish;
            news.Url = title.ToLower();
            return NewsController.AddNews(news, "<p>" + title + "</p>");
        }

        /// <summary>
        /// Adds a tag and links it to the given news ids; Single throws if two tags share the name.
        /// </summary>
        private static Tag NewTag(string name, params int[] news)
        {
            viNewsDataProvider.Provider.AddTag(name);
            DataCache.DeleteCacheMultiple("news");
            Tag tag = TagController.GetTags().Single(t => t.Name == name);
            foreach (int id in news)
                viNewsDataProvider.Provider.InsertTag(tag.TagId, id);
            return tag;
        }

        /// <summary>
        /// Adds a filter for a module and returns it as read back by module id.
        /// </summary>
        private static DataFilter NewFilter(int moduleId, DataFilterController.FILTER type, string data, int items)
        {
            DataFilter filter = new DataFilter();
            filter.ModuleId = moduleId;
            filter.FilterType = type;
            filter.Data = data;
            filter.ItemsCount = items;
            DataFilterController.AddFilter(filter);
            return DataFilterController.GetFilter(moduleId);
        }

        /// <summary>
        /// Reduces a list to its ids so order can be compared with Assert.Equal.
        /// </summary>
        private static int[] Ids(List<News> news)
        {
            return news.Select(n => n.NewsId).ToArray();
        }

        [Fact]
        public void NewsItems()
        {
            Site.Run(() =>
            {
                Category sports = NewCategory("Sports", 0);
                // GetNewsCount counts published items only: after one published item and one draft
                // it has grown by 1.
                int before = NewsController.GetNewsCount();
                int id = NewNews("Final-Score", new DateTime(2190, 6, 1), sports.CategoryId, true);
                int draft = NewNews("Draft", new DateTime(2190, 6, 2), sports.CategoryId, false);
                Assert.Equal(before + 1, NewsController.GetNewsCount());

                News news = NewsController.GetNews(id);
                Assert.Equal("Final-Score", news.Title);
                // The Url joins the category name as stored, the id and the item's lower-case
                // slug.
                Assert.EndsWith("/news/Sports/" + id + "/final-score.aspx", news.Url);
                Assert.Equal("<p>Final-Score</p>", NewsController.GetNewsDescription(id));
                // The draft is hidden from the default reads, which give null, and shown by the
                // overloads passing false.
                Assert.Null(NewsController.GetNews(draft));
                Assert.Null(NewsController.GetNewsDescription(draft));
                Assert.Equal("Draft", NewsController.GetNews(draft, false).Title);
                Assert.Equal("<p>Draft</p>", NewsController.GetNewsDescription(draft, false));

                // GetNews(0, n) lists the newest n published items; these dates are later than the
                // other tests', so this item comes first, and with drafts included the later draft
                // leads. The DataTable holds the same rows in the same order.
                Assert.Equal(new[] { id }, Ids(NewsController.GetNews(0, 1)));
                Assert.Equal(new[] { draft, id }, Ids(NewsController.GetNews(0, 2, false)));
                DataTable table = NewsController.GetNewsDataTable(0, 2);
                Assert.Equal(draft.ToString(), table.Rows[0]["NewsId"].ToString());
                Assert.Equal("Final-Score", table.Rows[1]["Title"]);

                news.Title = "Full time";
                news.Url = "full-time";
                // UpdateNews stores the new slug and body together, and the Url now ends with the
                // new slug.
                NewsController.UpdateNews(news, "<p>Changed</p>");
                Assert.EndsWith("/full-time.aspx", NewsController.GetNews(id).Url);
                Assert.Equal("<p>Changed</p>", NewsController.GetNewsDescription(id));

                // After DeleteNews not even the draft-including read finds the item, and the count
                // is back where it began.
                NewsController.DeleteNews(id);
                Assert.Null(NewsController.GetNews(id, false));
                Assert.Equal(before, NewsController.GetNewsCount());
            });
        }

        [Fact]
        public void ChildCategoryLinksNameBothCategories()
        {
            Site.Run(() =>
            {
                Category world = NewCategory("World", 0);
                Category europe = NewCategory("Europe", world.CategoryId);
                // A top-level category reports parent 0.
                Assert.Equal(world.CategoryId, CategoryController.GetParentCategoryId(europe.CategoryId));
                Assert.Equal(0, CategoryController.GetParentCategoryId(world.CategoryId));
                // A category is found only together with its parent id, so the child asked for
                // under parent 0 gives null.
                Assert.Null(CategoryController.GetCategory("europe", 0));

                int id = NewNews("Summit", new DateTime(2100, 1, 1), europe.CategoryId, true);
                // A child category's item Url names the parent category, then the child, before
                // the id.
                Assert.EndsWith("/news/World/Europe/" + id + "/summit.aspx", NewsController.GetNews(id).Url);
            });
        }

        [Fact]
        public void AccessHelperLists()
        {
            Site.Run(() =>
            {
                Category category = NewCategory("Helper", 0);
                int a = NewNews("Ha", new DateTime(2100, 2, 1), category.CategoryId, true);
                int b = NewNews("Hb", new DateTime(2100, 2, 2), category.CategoryId, true);
                int hidden = NewNews("Hc", new DateTime(2100, 2, 3), category.CategoryId, false);
                Tag tag = NewTag("helper-tag", a, hidden);

                // The helper's counts and lists match the controller's. Per category it gives the
                // two published items newest first, and the tag linked to one published and one
                // hidden item yields only the published one.
                Assert.Equal(NewsController.GetNewsCount(), NewsAccessHelper.GetNewsCount());
                Assert.Equal(Ids(NewsController.GetNews(0, 3)), Ids(NewsAccessHelper.GetNews(3)));
                Assert.Equal(new[] { b, a }, Ids(NewsAccessHelper.GetNews(category, 5)));
                Assert.Equal(2, NewsAccessHelper.GetNewsCount(category));
                Assert.Equal(new[] { a }, Ids(NewsAccessHelper.GetNews(tag, 5)));
                Assert.Equal(1, NewsAccessHelper.GetNewsCount(tag));
            });
        }

        [Fact]
        public void IdListsSkipMissingAndUnpublishedNews()
        {
            Site.Run(() =>
            {
                Category category = NewCategory("Lists", 0);
                int a = NewNews("La", new DateTime(2100, 3, 1), category.CategoryId, true);
                int b = NewNews("Lb", new DateTime(2100, 3, 2), category.CategoryId, true);
                int hidden = NewNews("Lc", new DateTime(2100, 3, 3), category.CategoryId, false);
                // The list holds an empty entry, a draft and an id with no item between two real
                // ids; all three are skipped, the rest keep list order, and the second argument
                // caps how many come back.
                string list = b + ",," + hidden + ",999999," + a;

                Assert.Equal(new[] { b, a }, Ids(NewsAccessHelper.GetNews(list, 8)));
                Assert.Equal(new[] { b }, Ids(NewsAccessHelper.GetNews(list, 1)));
                Assert.Equal(2, NewsAccessHelper.GetNewsCount(list));
                // An empty list gives null and a count of 0.
                Assert.Null(NewsAccessHelper.GetNews("", 3));
                Assert.Equal(0, NewsAccessHelper.GetNewsCount(""));
            });
        }

        [Fact]
        public void FiltersGoWithTheirModule()
        {
            Site.Run(() =>
            {
                Category category = NewCategory("Filtered", 0);
                int a = NewNews("Fa", new DateTime(2100, 4, 1), category.CategoryId, true);
                int b = NewNews("Fb", new DateTime(2100, 4, 2), category.CategoryId, true);
                int c = NewNews("Fc", new DateTime(2100, 4, 3), category.CategoryId, true);
                int moduleId = ModuleController.AddModule(new ModuleInfo(0, 0, "left"));

                // With two items per page, page 0 holds the newest two, c then b, and page 1 holds
                // a; being the last page, its index 1 is what the pages count returns.
                DataFilter filter = NewFilter(moduleId, DataFilterController.FILTER.LATEST_BY_CATEGORY, category.CategoryId.ToString(), 2);
                Assert.Equal(new[] { c, b }, Ids(DataFilterController.GetFilteredData(moduleId)));
                Assert.Equal(1, DataFilterController.GetFilteredDataPagesCount(moduleId));
                Assert.Equal(new[] { a }, Ids(DataFilterController.GetFilteredData(moduleId, 1)));

                // Raising the item count through UpdateFilter puts all three on the first page.
                filter.ItemsCount = 3;
                DataFilterController.UpdateFilter(filter);
                Assert.Equal(new[] { c, b, a }, Ids(DataFilterController.GetFilteredData(moduleId)));
                Assert.Contains(DataFilterController.GetFilters(), f => f.ModuleId == moduleId);

                // Deleting the module deletes its filter, after which the filtered data is null.
                ModuleController.DeleteModule(moduleId);
                Assert.Null(DataFilterController.GetFilter(moduleId));
                Assert.Null(DataFilterController.GetFilteredData(moduleId));

                NewFilter(moduleId, DataFilterController.FILTER.LATEST_BY_CATEGORY, category.CategoryId.ToString(), 2);
                // DeleteFilter works by filter id, not module id.
                DataFilterController.DeleteFilter(DataFilterController.GetFilter(moduleId).FilterId);
                Assert.Null(DataFilterController.GetFilter(moduleId));
            });
        }

        [Fact]
        public void LatestByDateServesItsLastPage()
        {
            Site.Run(() =>
            {
                Category category = NewCategory("Latest", 0);
                for (int day = 1; day <= 3; day++)
                    NewNews("Late", new DateTime(2100, 5, day), category.CategoryId, true);
                NewNews("Hidden", new DateTime(2100, 5, 9), category.CategoryId, false);
                int total = NewsController.GetNewsCount();
                // The page size keeps the total from dividing evenly: an even total gets 3 plus
                // one more item if divisible by 3, an odd total gets 2 and never divides. For a
                // total of 6, items is 3, one item is added, and the 7 items fill pages 0 and 1
                // and leave 1 on last page 2.
                int items = total % 2 == 0 ? 3 : 2;
                if (total % items == 0)
                    NewNews("Later", new DateTime(2100, 5, 4), category.CategoryId, true);
                total = NewsController.GetNewsCount();
                // Latest-by-date takes no filter data and covers all published news in the store,
                // hence the counts above.
                NewFilter(80001, DataFilterController.FILTER.LATEST_BY_DATE, null, items);

                int last = DataFilterController.GetFilteredDataPagesCount(80001);
                // The pages count is the zero-based last page index, (total - 1) / items; the last
                // page holds the remainder, and the page after it gives null.
                Assert.Equal((total - 1) / items, last);
                Assert.Equal(items, DataFilterController.GetFilteredData(80001).Count);
                Assert.Equal(total % items, DataFilterController.GetFilteredData(80001, last).Count);
                Assert.Null(DataFilterController.GetFilteredData(80001, last + 1));
            });
        }

        [Fact]
        public void TagAndNewsListFiltersPage()
        {
            Site.Run(() =>
            {
                Category category = NewCategory("Paged", 0);
                int a = NewNews("Pa", new DateTime(2100, 6, 1), category.CategoryId, true);
                int b = NewNews("Pb", new DateTime(2100, 6, 2), category.CategoryId, true);
                int c = NewNews("Pc", new DateTime(2100, 6, 3), category.CategoryId, true);
                Tag tag = NewTag("paged-tag", a, b, c);

                // The tag filter pages its three items newest first; page 3, past the end, gives
                // null.
                NewFilter(80002, DataFilterController.FILTER.LATEST_BY_TAG, tag.TagId.ToString(), 2);
                Assert.Equal(new[] { c, b }, Ids(DataFilterController.GetFilteredData(80002)));
                Assert.Equal(new[] { a }, Ids(DataFilterController.GetFilteredData(80002, 1)));
                Assert.Null(DataFilterController.GetFilteredData(80002, 3));

                // A news-list filter keeps the order of its id list, a, c, b, not date order.
                NewFilter(80003, DataFilterController.FILTER.NEWS_LIST, a + "," + c + "," + b, 2);
                Assert.Equal(new[] { a, c }, Ids(DataFilterController.GetFilteredData(80003)));
                Assert.Equal(1, DataFilterController.GetFilteredDataPagesCount(80003));
                Assert.Equal(new[] { b }, Ids(DataFilterController.GetFilteredData(80003, 1)));
                Assert.Null(DataFilterController.GetFilteredData(80003, 3));

                // With an item count of 0 the filter yields no data and a pages count of 0.
                NewFilter(80004, DataFilterController.FILTER.NEWS_LIST, a.ToString(), 0);
                Assert.Null(DataFilterController.GetFilteredData(80004));
                Assert.Equal(0, DataFilterController.GetFilteredDataPagesCount(80004));
            });
        }

        [Fact]
        public void CachedNewsFollowsWrites()
        {
            Site.Run(() =>
            {
                Category category = NewCategory("Cached", 0);
                int a = NewNews("Ca", new DateTime(2100, 7, 1), category.CategoryId, true);
                NewFilter(80005, DataFilterController.FILTER.NEWS_LIST, a.ToString(), 2);
                // The news-list filter first returns the item under its first title.
                Assert.Equal("Ca", DataFilterController.GetFilteredData(80005).Single().Title);

                News news = NewsController.GetNews(a);
                news.Title = "Cb";
                news.Url = "cb";
                news.Publish = false;
                // Unpublishing through UpdateNews shows in the filter's result at once: an empty
                // list, not null, since the filter still exists.
                NewsController.UpdateNews(news, "");
                Assert.Null(NewsController.GetNews(a));
                Assert.Empty(DataFilterController.GetFilteredData(80005));
            });
        }
    
        /// <summary>
        /// A news front page whose module lists a category, a page for the category and for its
        /// child, a content page, each with the news module, and news in both categories: page
        /// ids, then news ids.
        /// </summary>
        private static int[] NewsSite(string prefix)
        {
            // Four pages each get a news module in ContentPane: a list module on the front page
            // and an item module on the others.
            int front = SiteTests.NewPage(prefix + " news");
            int categoryPage = SiteTests.NewPage(prefix + " category");
            int childPage = SiteTests.NewPage(prefix + " child");
            int content = SiteTests.NewPage(prefix + " content");
            int module = SiteTests.AddModule("viNews", front, "ContentPane", "News");
            foreach (int page in new[] { categoryPage, childPage, content })
                SiteTests.AddModule("viNews", page, "ContentPane", "Item");
            // Each base setting is deleted before being added, so after the call it names this
            // helper's pages: front for FrontPageId, content for ContentPageId.
            foreach (string key in new[] { "FrontPageId", "ContentPageId" })
            {
                viNewsDataProvider.Provider.DeleteBaseSetting(key);
                viNewsDataProvider.Provider.AddBaseSetting(key, (key == "FrontPageId" ? front : content).ToString());
            }

            // The category and its child are tied to their own pages, which serve their addresses;
            // the child is read back under the parent's id.
            viNewsDataProvider.Provider.AddCategory(prefix + "Sport", 0, categoryPage, 0);
            DataCache.DeleteCacheMultiple("news");
            Category sport = CategoryController.GetCategory(prefix + "sport", 0);
            viNewsDataProvider.Provider.AddCategory(prefix + "Tennis", sport.CategoryId, childPage, 0);
            DataCache.DeleteCacheMultiple("news");
            Category tennis = CategoryController.GetCategory(prefix + "tennis", sport.CategoryId);

            int a = NewNews(prefix + " match", new DateTime(2100, 8, 1), sport.CategoryId, true);
            int b = NewNews(prefix + " final", new DateTime(2100, 8, 2), tennis.CategoryId, true);
            int hidden = NewNews(prefix + " draft", new DateTime(2100, 8, 3), sport.CategoryId, false);
            // The front module lists the sport category, up to 5 items; the result holds pages 0
            // to 3, then the match, final and draft ids.
            NewFilter(module, DataFilterController.FILTER.LATEST_BY_CATEGORY, sport.CategoryId.ToString(), 5);
            return new[] { front, categoryPage, childPage, content, a, b, hidden };
        }

        [Fact]
        public void RewriterAddresses()
        {
            int[] ids = Site.Run(() => NewsSite("rw"));

            // The titles show where each address went: the bare news address reaches the front
            // page, a category name its page regardless of case, and an address with an item id
            // the content page.
            Assert.Equal("rw news", Site.Title(Site.Request("news")));
            Assert.Equal("rw category", Site.Title(Site.Request("news/rwsport.aspx")));
            Assert.Equal("rw child", Site.Title(Site.Request("News/rwSport/rwTennis.aspx")));
            SiteServer.SiteResponse item = Site.Request("news/rwsport/" + ids[4] + "/rw match.aspx");
            Assert.Equal("rw content", Site.Title(item));
            Assert.Contains("<p>rw match</p>", item.Text);
            item = Site.Request("news/rwsport/rwtennis/" + ids[5] + "/rw final.aspx");
            Assert.Equal("rw content", Site.Title(item));
            Assert.Contains("<p>rw final</p>", item.Text);
            // An unpublished item and an unknown category both give a 404 status.
            Assert.Equal(404, Site.Request("news/rwsport/" + ids[6] + "/rw draft.aspx").Status);
            Assert.Equal(404, Site.Request("news/nosuchcategory.aspx").Status);
        }

        [Fact]
        public void ModuleListsItsFilterAndShowsAnItem()
        {
            // Only the Url of the published sport item leaves Site.Run.
            string url = Site.Run(() => NewsController.GetNews(NewsSite("mod")[4]).Url);

            string list = Site.Request("news").Text;
            // The front list links the item under its Url with its summary and leaves out the
            // draft.
            Assert.Contains("<a href=\"" + url + "\">mod match</a>", list);
            Assert.Contains("<p>About mod match</p>", list);
            Assert.DoesNotContain("mod draft", list);

            // The Url is absolute; cutting at the slash before news turns it into the path
            // Site.Request takes.
            string item = Site.Request(url.Substring(url.IndexOf("/news/") + 1)).Text;
            Assert.Contains("<h3>mod match</h3>", item);
            // The item page shows the title, then the author, then the body.
            Assert.Contains(", ann</div><p>mod match</p>", item);

            // A category page lists only its own items: the parent page leaves out the child's
            // final, and the child page leaves out the parent's match.
            string category = Site.Request("news/modsport.aspx").Text;
            Assert.Contains(">mod match</a>", category);
            Assert.DoesNotContain("mod final", category);
            string child = Site.Request("news/modsport/modtennis.aspx").Text;
            Assert.Contains(">mod final</a>", child);
            Assert.DoesNotContain("mod match", child);
        }
    }
}
