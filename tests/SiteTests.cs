/*
 * Tests that build pages, modules and members inside the site's application domain through
 * Site.Run, then request the hosted site and check its HTML, status codes and cookies. The helpers
 * NewPage, AddModule and NewMember call the site's controllers and the Membership and Roles
 * providers, so they only work inside Site.Run. Each Site.Run lambda hands back plain ints instead
 * of capturing locals, because the call crosses domains. The data stays in the shared test
 * database, so each test uses its own member names.
 */
using System;
using System.IO;
using System.Linq;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using SiteServer;
using telvatec.SmartEngine.Modules;
using telvatec.SmartEngine.Pages;
using telvatec.SmartEngine.Repository;
using telvatec.SmartEngine.Site;
using telvatec.SmartEngine.Utility;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Requests to the hosted site, with the data set up in the same application domain.
    /// </summary>
    public class SiteTests
    {
        internal static int NewPage(string title)
        {
            // The page name is the title without spaces, so "Two panes" becomes "Twopanes".
            return PageController.AddPage(new PageInfo(title.Replace(" ", ""), title));
        }

        internal static int AddModule(string package, int pageId, string pane, string title)
        {
            // Single throws unless exactly one installed module has this package name.
            int installed = ModulesInstalledController.GetInstalledModules().Single(m => m.Package == package).ModuleInstalledId;
            return ModuleController.AddModule(installed, title, "", 0, 0, pageId, pane, 0, 0);
        }

        internal static void NewMember(string name, string role)
        {
            Membership.CreateUser(name, "secret", name + "@example.org");
            if (role != null)
            {
                // The role is created only when it is missing, because Roles.CreateRole throws on
                // a role that already exists.
                if (!Roles.GetAllRoles().Contains(role))
                    Roles.CreateRole(role);
                Roles.AddUsersToRoles(new[] { name }, new[] { role });
            }
        }

        [Fact]
        public void PageRendersItsModulesInTheirPanes()
        {
            // The three ids come back as one array, because the lambda may return values but may
            // not capture anything.
            int[] ids = Site.Run(() =>
            {
                int page = NewPage("Two panes");
                int blog = AddModule("viBlog", page, "ContentPane", "Blog here");
                int news = AddModule("viNews", page, "LeftPane", "News here");
                // With this page as the front page, default.aspx with no PageId shows the news
                // module, as a later request checks.
                SiteSettings.FrontPage = page;
                return new[] { page, blog, news };
            });

            string html = Site.Request("Default.aspx?PageId=" + ids[0]).Text;
            Assert.Contains("Two panes", html.Substring(0, html.IndexOf("</title>")));
            // IndexOf gives -1 when the markup is missing, so left > 0 also proves the left-pane
            // module rendered, and content > left proves it came first.
            int left = html.IndexOf("id=\"" + ids[2] + "\" style=\"\" ><h2>News here</h2>");
            int content = html.IndexOf("id=\"" + ids[1] + "\" style=\"\" ><h2>Blog here</h2>");
            Assert.True(left > 0 && content > left, html);

            Assert.Contains("<h2>News here</h2>", Site.Request("default.aspx").Text);
            // The post is made in the site's domain, and its id is put in the PostId query of the
            // same page.
            Assert.Contains("<p>Kept</p>", Site.Request("Default.aspx?PageId=" + ids[0] + "&PostId=" + Site.Run(() => BlogTests.NewPost("Kept", DateTime.Now))).Text);
        }

        [Fact]
        public void DesignerShowsPanesAndModulesToDesignersOnly()
        {
            int[] ids = Site.Run(() =>
            {
                NewMember("dana", "designer");
                int page = NewPage("Design me");
                int module = AddModule("viForum", page, "ContentPane", "Placed");
                AddModule("viNews", page, "NoSuchPane", "Orphan module");
                return new[] { page, module };
            });
            string cookie = Site.SignIn("dana", "secret");

            string html = Site.Request("Designer.aspx?PageId=" + ids[0], cookie).Text;
            // A designer gets each pane as a column with a title, and each module as a draggable
            // box showing its package name.
            Assert.Contains("<div class=\"column\" id=\"ContentPane\" ><div class=\"PaneTitle\" >ContentPane</div><div class=\"dragbox\" id=\"" + ids[1] + "\"><div class=\"TitleBar\">viForum<span", html);
            Assert.Contains("href=\"#Configure" + ids[1] + "\" >Configure</a>", html);
            Assert.Contains("href=\"#Delete" + ids[1] + "\" >Delete</a>", html);
            // A module placed in a pane the page lacks still appears, listed by its title.
            Assert.Contains("<li>Orphan module</li>", html);
            Assert.True(html.IndexOf("AdminBar") < html.IndexOf("PaneTitle"));
            Assert.Contains("AdminBarMini", Site.Request("Default.aspx?PageId=" + ids[0], cookie).Text);
            // 100 concurrent requests alternate between Designer.aspx (even i) and Default.aspx
            // (odd i), with the same designer cookie.
            System.Threading.Tasks.Task<string>[] visits = Enumerable.Range(0, 100).Select(i => System.Threading.Tasks.Task.Run(() =>
                Site.Request((i % 2 == 0 ? "Designer" : "Default") + ".aspx?PageId=" + ids[0], cookie).Text)).ToArray();
            // Default.aspx responses must never carry designer boxes, even when they run at the
            // same time as Designer.aspx requests.
            Assert.All(visits.Where((visit, i) => i % 2 == 1), visit => Assert.DoesNotContain("dragbox", visit.Result));

            // Without a cookie, Designer.aspx shows neither the panes nor the module titles.
            string anonymous = Site.Request("Designer.aspx?PageId=" + ids[0]).Text;
            Assert.DoesNotContain("PaneTitle", anonymous);
            Assert.DoesNotContain("Placed", anonymous);
            Assert.DoesNotContain("AdminBarMini", Site.Request("Default.aspx?PageId=" + ids[0]).Text);
            // A signed-in member with no role also gets no panes.
            Site.Run(() => NewMember("erin", null));
            Assert.DoesNotContain("PaneTitle", Site.Request("Designer.aspx?PageId=" + ids[0], Site.SignIn("erin", "secret")).Text);
        }

        [Fact]
        public void RewritersLeaveThePathOfTheSiteFolderAlone()
        {
            // A second host serves its own copy of the site under the virtual path /site.
            TestSiteHost folder = Site.StartCopy("folder-site", "/site");
            Assert.Equal(200, folder.Process("GET", "site/Login.aspx", "", new string[0][], null, 80).Status);
            // The bare folder path "site" must not make the rewriters fail with a 500, whatever
            // else they answer.
            Assert.NotEqual(500, folder.Process("GET", "site", "", new string[0][], null, 80).Status);
        }

        [Fact]
        public void SignInChecksThePassword()
        {
            Site.Run(() => NewMember("finn", null));
            // The encoded ReturnUrl decodes to /Default.aspx, which the successful sign-in must
            // redirect to.
            SiteResponse login = Site.Request("Login.aspx?ReturnUrl=%2fDefault.aspx");
            // The same login page is submitted twice, so both posts reuse its hidden fields.
            SiteResponse wrong = Site.Submit(login, null, "UserName", "finn", "Password", "wrong", "LoginButton", "Log In");
            Assert.Null(Site.AuthCookie(wrong));
            Assert.Equal(200, wrong.Status);

            SiteResponse right = Site.Submit(login, null, "UserName", "finn", "Password", "secret", "LoginButton", "Log In");
            Assert.Equal(302, right.Status);
            Assert.Equal("/Default.aspx", right.Header("Location"));
            Assert.NotNull(Site.AuthCookie(right));
        }

        [Fact]
        public void ImageHandlerServesResourcesOnly()
        {
            SiteResponse image = Site.Request("image.axd?picture=logo.png");
            Assert.Equal("image/png", image.Header("Content-Type"));
            Assert.Equal(File.ReadAllBytes(Path.Combine(Site.SiteDirectory, "Resources", "logo.png")), image.Body);

            // A path that climbs out of the folder with ../ gets an empty body, like a missing
            // file.
            Assert.Empty(Site.Request("image.axd?picture=../web.config").Body);
            Assert.Empty(Site.Request("image.axd?picture=missing.jpg").Body);
            Assert.Equal(404, Site.Request("image.axd?picture=missing.jpg").Status);
        }

        /// <summary>
        /// A bare Page with a head added in OnInit, so the SEO and client-file helpers have a
        /// header to write into.
        /// </summary>
        public class HeadPage : Page
        {
            protected override void OnInit(EventArgs e)
            {
                Controls.Add(new HtmlHead());
                base.OnInit(e);
            }

            protected override void OnLoad(EventArgs e)
            {
                SeoController.AddPageTitle(this, "Seo title");
                SeoController.AddMetaTag(this, SeoController.MetaTags.keywords, "engine, modules");
                SeoController.AddMetaTag(this, "robots", "index");
                SeoController.AddMetaTag(this, "empty", "");
                WebHelpers.AddClientCss(this, "site.css");
                // The same script is added twice, and both results are kept in Items so the test
                // can compare the two calls.
                Items["first"] = WebHelpers.AddClientScript(this, "designer.js");
                Items["second"] = WebHelpers.AddClientScript(this, "designer.js");
            }
        }

        [Fact]
        public void SeoAndWebHelpers()
        {
            Site.Run(() =>
            {
                HeadPage page = new HeadPage();
                // ProcessRequest runs the page's full life cycle on the request context that
                // Site.Run sets up.
                page.ProcessRequest(System.Web.HttpContext.Current);
                StringWriter head = new StringWriter();
                page.Header.RenderControl(new HtmlTextWriter(head));
                Assert.Contains("Seo title", head.ToString());
                Assert.Contains("name=\"keywords\" content=\"engine, modules\"", head.ToString());
                Assert.Contains("name=\"robots\" content=\"index\"", head.ToString());
                // A meta tag with empty content must not be written.
                Assert.DoesNotContain("empty", head.ToString());
                Assert.Contains("href=\"" + WebRoots.GetClientScriptsRoot() + "site.css\"", head.ToString());
                // Only the first AddClientScript call for a script reports true; the repeat
                // reports false.
                Assert.True((bool)page.Items["first"]);
                Assert.False((bool)page.Items["second"]);

                // With no current address, no list item gets id="current".
                Assert.Equal("<ul class=\"menu\"><li><a href=\"/a\">A</a></li><li><a href=\"/b\">B</a></li></ul>",
                    WebHelpers.GenerateBulletedListHyperLinks("menu", new[] { "A", "B" }, new[] { "/a", "/b" }));
                string root = WebRoots.GetWebRoot();
                // The current address root + "blog/post/1" marks the Blog item as current, while
                // Forum stays unmarked.
                Assert.Equal("<ul class=\"menu\"><li id=\"current\"><a href=\"" + root + "Blog.aspx\">Blog</a></li><li><a href=\"" + root + "Forum.aspx\">Forum</a></li></ul>",
                    WebHelpers.GenerateBulletedListHyperLinks("menu", new[] { "Blog", "Forum" }, new[] { root + "Blog.aspx", root + "Forum.aspx" }, root + "blog/post/1"));
            });
        }
    }
}
