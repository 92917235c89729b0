-- telvatec.SmartEngine: tables, and one function for each procedure that SqlDataProvider,
-- telvatecMembershipProvider and telvatecRoleProvider call, with their parameters in the same order.

CREATE TABLE Pages (
    PageId serial PRIMARY KEY,
    Name text,
    Title text
);

CREATE TABLE ModulesInstalled (
    ModuleInstalledId serial PRIMARY KEY,
    Package text,
    Name text,
    ModuleUrl text,
    ModuleSettingsUrl text
);

CREATE TABLE Modules (
    ModuleId serial PRIMARY KEY,
    ModuleInstalledId int,
    Title text,
    CssClass text,
    Width int,
    Height int,
    PageId int,
    Pane text,
    PaneOrder int,
    CacheTime int
);

CREATE TABLE ModulePrivateSettings (
    ModuleId int REFERENCES Modules ON DELETE CASCADE,
    Key text,
    Value text,
    PRIMARY KEY (ModuleId, Key)
);

CREATE TABLE SiteSettings (
    SettingName text PRIMARY KEY,
    SettingValue text
);

CREATE TABLE Users (
    Name text PRIMARY KEY,
    Password text,
    Email text
);

CREATE TABLE Roles (
    RoleName text PRIMARY KEY
);

CREATE TABLE UserRoles (
    Name text REFERENCES Users ON DELETE CASCADE,
    RoleName text REFERENCES Roles ON DELETE CASCADE,
    PRIMARY KEY (Name, RoleName)
);

-- Modules

CREATE FUNCTION ModulesAddModule(int, text, text, int, int, int, text, int, int)
RETURNS TABLE (ModuleId int) LANGUAGE sql AS $$
    INSERT INTO Modules (ModuleInstalledId, Title, CssClass, Width, Height, PageId, Pane, PaneOrder, CacheTime)
    VALUES ($1, $2, $3, $4, $5, $6, $7, $8, $9) RETURNING ModuleId;
$$;

CREATE FUNCTION ModulesDeleteModule(int) RETURNS void LANGUAGE sql AS $$
    DELETE FROM Modules WHERE ModuleId = $1;
$$;

CREATE FUNCTION ModulesUpdateModule(int, int, text, text, int, int, int, text, int, int) RETURNS void LANGUAGE sql AS $$
    UPDATE Modules SET ModuleInstalledId = $2, Title = $3, CssClass = $4, Width = $5, Height = $6,
        PageId = $7, Pane = $8, PaneOrder = $9, CacheTime = $10
    WHERE ModuleId = $1;
$$;

CREATE VIEW ModulesWithUrls AS
    SELECT m.ModuleId, m.ModuleInstalledId, i.ModuleUrl, i.ModuleSettingsUrl, m.Title, m.CssClass,
           m.Width, m.Height, m.PageId, m.Pane, m.PaneOrder, m.CacheTime
    FROM Modules m LEFT JOIN ModulesInstalled i ON i.ModuleInstalledId = m.ModuleInstalledId;

CREATE FUNCTION ModulesGetModule(int) RETURNS SETOF ModulesWithUrls LANGUAGE sql AS $$
    SELECT * FROM ModulesWithUrls WHERE ModuleId = $1;
$$;

-- -1 gives the modules of all pages.
CREATE FUNCTION ModulesGetModules(int) RETURNS SETOF ModulesWithUrls LANGUAGE sql AS $$
    SELECT * FROM ModulesWithUrls WHERE $1 = -1 OR PageId = $1 ORDER BY PaneOrder, ModuleId;
$$;

CREATE FUNCTION ModulesGetModulePrivateSettings(int) RETURNS TABLE (Key text, Value text) LANGUAGE sql AS $$
    SELECT Key, Value FROM ModulePrivateSettings WHERE ModuleId = $1;
$$;

CREATE FUNCTION ModulesAddModulePrivateSetting(int, text, text) RETURNS void LANGUAGE sql AS $$
    INSERT INTO ModulePrivateSettings (ModuleId, Key, Value) VALUES ($1, $2, $3);
$$;

CREATE FUNCTION ModulesUpdateModulePrivateSetting(int, text, text) RETURNS void LANGUAGE sql AS $$
    UPDATE ModulePrivateSettings SET Value = $3 WHERE ModuleId = $1 AND Key = $2;
$$;

CREATE FUNCTION ModulesDeleteModulePrivateSettings(int) RETURNS void LANGUAGE sql AS $$
    DELETE FROM ModulePrivateSettings WHERE ModuleId = $1;
$$;

CREATE FUNCTION ModulesDeleteModulePrivateSetting(int, text) RETURNS void LANGUAGE sql AS $$
    DELETE FROM ModulePrivateSettings WHERE ModuleId = $1 AND Key = $2;
$$;

-- Pages

CREATE FUNCTION PagesAddPage(text, text) RETURNS TABLE (PageId int) LANGUAGE sql AS $$
    INSERT INTO Pages (Name, Title) VALUES ($1, $2) RETURNING PageId;
$$;

CREATE FUNCTION PagesDeletePage(int) RETURNS void LANGUAGE sql AS $$
    DELETE FROM Pages WHERE PageId = $1;
$$;

CREATE FUNCTION PagesUpdatePage(int, text, text) RETURNS void LANGUAGE sql AS $$
    UPDATE Pages SET Name = $2, Title = $3 WHERE PageId = $1;
$$;

CREATE FUNCTION PagesGetPages() RETURNS SETOF Pages LANGUAGE sql AS $$
    SELECT * FROM Pages ORDER BY PageId;
$$;

CREATE FUNCTION RepositoryGetInstalledModules() RETURNS SETOF ModulesInstalled LANGUAGE sql AS $$
    SELECT * FROM ModulesInstalled ORDER BY ModuleInstalledId;
$$;

-- Site settings

CREATE FUNCTION SiteGetSiteSettings() RETURNS SETOF SiteSettings LANGUAGE sql AS $$
    SELECT * FROM SiteSettings;
$$;

CREATE FUNCTION SiteAddSiteSetting(text, text) RETURNS void LANGUAGE sql AS $$
    INSERT INTO SiteSettings (SettingName, SettingValue) VALUES ($1, $2);
$$;

CREATE FUNCTION SiteUpdateSiteSetting(text, text) RETURNS void LANGUAGE sql AS $$
    UPDATE SiteSettings SET SettingValue = $2 WHERE SettingName = $1;
$$;

CREATE FUNCTION SiteDeleteSiteSetting(text) RETURNS void LANGUAGE sql AS $$
    DELETE FROM SiteSettings WHERE SettingName = $1;
$$;

-- Members

CREATE FUNCTION SecurityCreateUser(text, text, text) RETURNS void LANGUAGE sql AS $$
    INSERT INTO Users (Name, Password, Email) VALUES ($1, $2, $3);
$$;

CREATE FUNCTION SecurityDeleteUser(text) RETURNS void LANGUAGE sql AS $$
    DELETE FROM Users WHERE Name = $1;
$$;

CREATE FUNCTION SecurityGetAllUsers() RETURNS TABLE (Name text, Email text) LANGUAGE sql AS $$
    SELECT Name, Email FROM Users ORDER BY Name;
$$;

CREATE FUNCTION SecurityGetUser(text) RETURNS TABLE (Name text, Email text) LANGUAGE sql AS $$
    SELECT Name, Email FROM Users WHERE Name = $1;
$$;

CREATE FUNCTION SecurityGetUserNameByEmail(text) RETURNS TABLE (Name text) LANGUAGE sql AS $$
    SELECT Name FROM Users WHERE Email = $1;
$$;

CREATE FUNCTION SecurityUpdateUser(text, text) RETURNS void LANGUAGE sql AS $$
    UPDATE Users SET Email = $2 WHERE Name = $1;
$$;

CREATE FUNCTION SecurityValidateUser(text) RETURNS TABLE (Password text) LANGUAGE sql AS $$
    SELECT Password FROM Users WHERE Name = $1;
$$;

-- Roles

CREATE FUNCTION SecurityCreateRole(text) RETURNS void LANGUAGE sql AS $$
    INSERT INTO Roles (RoleName) VALUES ($1);
$$;

CREATE FUNCTION SecurityDeleteRole(text) RETURNS void LANGUAGE sql AS $$
    DELETE FROM Roles WHERE RoleName = $1;
$$;

CREATE FUNCTION SecurityAddUserToRole(text, text) RETURNS void LANGUAGE sql AS $$
    INSERT INTO UserRoles (Name, RoleName) VALUES ($1, $2);
$$;

CREATE FUNCTION SecurityRemoveUserFromRole(text, text) RETURNS void LANGUAGE sql AS $$
    DELETE FROM UserRoles WHERE Name = $1 AND RoleName = $2;
$$;

CREATE FUNCTION SecurityGetAllRoles() RETURNS SETOF Roles LANGUAGE sql AS $$
    SELECT * FROM Roles ORDER BY RoleName;
$$;

CREATE FUNCTION SecurityGetRolesForUser(text) RETURNS TABLE (RoleName text) LANGUAGE sql AS $$
    SELECT RoleName FROM UserRoles WHERE Name = $1 ORDER BY RoleName;
$$;
