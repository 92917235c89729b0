/*
 * Exercises the core engine through its static controllers and the standard membership and role
 * APIs: users, roles, modules on pages, module private settings, pages, site settings and
 * installed module records. Each test runs its steps through Site.Run and makes its own data under
 * distinct names, because later assertions look things up by name or id in a store other tests
 * also write to. The static fields record the sender of the static UserAdded, UserDeleted and
 * ModuleDeleted events; a handler is attached each time its test runs, and each assertion reads a
 * field right after the call that raises the event.
 */
using System;
using System.Collections;
using System.Linq;
using System.Web.Security;
using telvatec.SmartEngine.Modules;
using telvatec.SmartEngine.Pages;
using telvatec.SmartEngine.Repository;
using telvatec.SmartEngine.Security;
using telvatec.SmartEngine.Site;
using Xunit;

namespace Tests
{
    public class EngineTests
    {
        /// <summary>
        /// Set from the sender of the user events, which carries the user name as a string.
        /// </summary>
        private static string _added, _deleted;
        /// <summary>
        /// Set from the sender of ModuleDeleted, which carries the deleted module's id as an int.
        /// </summary>
        private static int _deletedModule;

        [Fact]
        public void Members()
        {
            Site.Run(() =>
            {
                // The handlers are attached before CreateUser so the add event is caught; the
                // events are static, so the handlers stay attached after this test and later user
                // writes keep updating these fields.
                MembershipController.UserAdded += (s, e) => _added = (string)s;
                MembershipController.UserDeleted += (s, e) => _deleted = (string)s;

                Membership.CreateUser("ann", "secret", "ann@example.org");
                Assert.Equal("ann", _added);
                Assert.Equal("ann@example.org", Membership.GetUser("ann").Email);
                Assert.Contains("ann", Membership.GetAllUsers().Cast<MembershipUser>().Select(u => u.UserName));
                Assert.Equal("ann", Membership.GetUserNameByEmail("ann@example.org"));

                MembershipUser user = Membership.GetUser("ann");
                user.Email = "ann@example.com";
                Membership.UpdateUser(user);
                Assert.Equal("ann@example.com", Membership.GetUser("ann").Email);

                // Validation fails both for a wrong password and for a name with no account.
                Assert.True(Membership.ValidateUser("ann", "secret"));
                Assert.False(Membership.ValidateUser("ann", "wrong"));
                Assert.False(Membership.ValidateUser("nobody", "secret"));

                // Deleting raises UserDeleted with the name as sender, and GetUser then returns
                // null.
                Membership.DeleteUser("ann");
                Assert.Equal("ann", _deleted);
                Assert.Null(Membership.GetUser("ann"));
            });
        }

        [Fact]
        public void Roles()
        {
            Site.Run(() =>
            {
                Membership.CreateUser("bob", "secret", "bob@example.org");
                System.Web.Security.Roles.CreateRole("editor");
                System.Web.Security.Roles.CreateRole("reader");
                Assert.Contains("editor", System.Web.Security.Roles.GetAllRoles());

                System.Web.Security.Roles.AddUsersToRoles(new[] { "bob" }, new[] { "editor", "reader" });
                // The roles come back in the order editor, reader; Assert.Equal on arrays compares
                // order as well as content.
                Assert.Equal(new[] { "editor", "reader" }, System.Web.Security.Roles.GetRolesForUser("bob"));

                System.Web.Security.Roles.RemoveUsersFromRoles(new[] { "bob" }, new[] { "reader" });
                Assert.Equal(new[] { "editor" }, System.Web.Security.Roles.GetRolesForUser("bob"));

                // Deleting a role also takes it from its members, so the user ends with an empty
                // array of roles rather than null.
                System.Web.Security.Roles.DeleteRole("editor");
                Assert.DoesNotContain("editor", System.Web.Security.Roles.GetAllRoles());
                Assert.Empty(System.Web.Security.Roles.GetRolesForUser("bob"));
            });
        }

        [Fact]
        public void Modules()
        {
            Site.Run(() =>
            {
                // The delete handler is attached first, and a new page gives the modules a page id
                // of their own.
                ModuleController.ModuleDeleted += (s, e) => _deletedModule = (int)s;
                int pageId = PageController.AddPage(new PageInfo("modules", "Modules"));
                // Built from an installed-module id, page and pane, the module gets the default
                // title checked below; the long overload sets title and pane directly, and its
                // other numbers play no part in the assertions.
                int first = ModuleController.AddModule(new ModuleInfo(1, pageId, "left"));
                int second = ModuleController.AddModule(0, "Second", "box", 100, 50, pageId, "right", 1, 0);

                Assert.Equal("New Module", ModuleController.GetModule(first).Title);
                // The test expects a page's modules in the order they were added, and the pane
                // overload to keep only that pane's modules.
                Assert.Equal(new[] { first, second }, ModuleController.GetModules(pageId).Select(m => m.ModuleId));
                Assert.Equal(new[] { second }, ModuleController.GetModules(pageId, "right").Select(m => m.ModuleId));
                Assert.Contains(ModuleController.GetModules(), m => m.ModuleId == second);

                ModuleInfo module = ModuleController.GetModule(first);
                module.Title = "First";
                module.Pane = "right";
                // Moving the first module to the right pane gives two modules there; the
                // positional overload then moves the second to the left pane, where it is alone.
                ModuleController.UpdateModule(module);
                Assert.Equal("First", ModuleController.GetModule(first).Title);
                Assert.Equal(2, ModuleController.GetModules(pageId, "right").Count);
                ModuleController.UpdateModule(second, 0, "Moved", "box", 0, 0, pageId, "left", 0, 0);
                Assert.Equal("Moved", ModuleController.GetModules(pageId, "left").Single().Title);

                // Settings written through a BaseModule land in the private settings
                // ModuleController reads; a new control is made for each step, and a second
                // AddSetting on the same key replaces the value instead of adding another.
                BaseModule control = new BaseModule();
                control.ModuleId = first;
                control.AddSetting("color", "red");
                Assert.Equal("red", ModuleController.GetModulePrivateSettings(first)["color"]);
                control = new BaseModule();
                control.ModuleId = first;
                control.AddSetting("color", "blue");
                ModuleController.AddModulePrivateSetting(first, "size", "2");
                Assert.Equal("blue", ModuleController.GetModulePrivateSettings(first)["color"]);
                control = new BaseModule();
                control.ModuleId = first;
                // DeleteSetting removes only its key and leaves the size setting added through the
                // controller; DeleteModulePrivateSettings then clears every key and leaves an
                // empty table, not null.
                control.DeleteSetting("color");
                Assert.Equal(new[] { "size" }, ModuleController.GetModulePrivateSettings(first).Keys.Cast<string>());
                ModuleController.DeleteModulePrivateSettings(first);
                Assert.Empty(ModuleController.GetModulePrivateSettings(first));

                // Deleting raises ModuleDeleted with the id and removes the module from the page
                // list and the site-wide list, while the other module stays.
                ModuleController.DeleteModule(first);
                Assert.Equal(first, _deletedModule);
                Assert.Null(ModuleController.GetModule(first));
                Assert.Equal(new[] { second }, ModuleController.GetModules(pageId).Select(m => m.ModuleId));
                Assert.DoesNotContain(ModuleController.GetModules(), m => m.ModuleId == first);
            });
        }

        [Fact]
        public void PrivateSettingWithoutValueReadsEmpty()
        {
            Site.Run(() =>
            {
                // Page id 0 is enough, since only the setting is checked: a null value is stored
                // and reads back as an empty string.
                int id = ModuleController.AddModule(new ModuleInfo(1, 0, "left"));
                ModuleController.AddModulePrivateSetting(id, "empty", null);
                Hashtable settings = ModuleController.GetModulePrivateSettings(id);
                Assert.Equal("", settings["empty"]);
            });
        }

        [Fact]
        public void Pages()
        {
            Site.Run(() =>
            {
                int id = PageController.AddPage(new PageInfo("About", "About us"));
                Assert.Equal("About us", PageController.GetPage(id).Title);
                // Lookup by page name ignores case: the page added as About is found as aBoUt.
                Assert.Equal(id, PageController.GetPage("aBoUt").PageId);

                PageInfo page = PageController.GetPage(id);
                page.Title = "Who we are";
                PageController.UpdatePage(page);
                Assert.Equal("Who we are", PageController.GetPage(id).Title);
                Assert.Contains(PageController.GetPages(), p => p.PageId == id);

                // DeletePage takes the page object, not its id.
                PageController.DeletePage(page);
                Assert.Null(PageController.GetPage(id));
            });
        }

        [Fact]
        public void SiteSettingsJob()
        {
            Site.Run(() =>
            {
                // The typed properties round-trip, and a second write to FrontPage replaces the
                // first without touching Theme.
                SiteSettings.FrontPage = 3;
                SiteSettings.Theme = "Blue";
                Assert.Equal(3, SiteSettings.FrontPage);
                SiteSettings.FrontPage = 4;
                Assert.Equal(4, SiteSettings.FrontPage);
                Assert.Equal("Blue", SiteSettings.Theme);

                SiteSettings.AddSetting("Footer", "hello");
                Assert.Equal("hello", SiteSettings.GetSetting("Footer"));
                // A deleted setting reads as an empty string, not null.
                SiteSettings.DeleteSetting("Footer");
                Assert.Equal("", SiteSettings.GetSetting("Footer"));
            });
        }

        [Fact]
        public void InstalledModules()
        {
            Site.Run(() =>
            {
                // Single requires exactly one installed record for the package; the record then
                // supplies the id used below.
                ModuleInstalled installed = ModulesInstalledController.GetInstalledModules().Single(m => m.Package == "viBlog");
                Assert.Equal("viBlog/Blog.ascx", installed.ModuleUrl);
                // GetInstalledModule returns the very object found in the list, and an unknown id
                // gives null.
                Assert.Same(installed, ModulesInstalledController.GetInstalledModule(installed.ModuleInstalledId));
                Assert.Null(ModulesInstalledController.GetInstalledModule(999999));

                int pageId = PageController.AddPage(new PageInfo("installed", "Installed"));
                // A module created from an installed record takes its ModuleUrl from that record.
                int id = ModuleController.AddModule(new ModuleInfo(installed.ModuleInstalledId, pageId, "left"));
                Assert.Equal("viBlog/Blog.ascx", ModuleController.GetModule(id).ModuleUrl);
            });
        }
    }
}
