-- viBlog: tables, and one function for each procedure that viBlog's SqlDataProvider calls, with its
-- parameters in the same order.

CREATE TABLE viBlogPosts (
    PostId serial PRIMARY KEY,
    Title text,
    Author text,
    Date timestamp,
    Summary text,
    Url text,
    Description text
);

CREATE TABLE viBlogCategories (
    CategoryId serial PRIMARY KEY,
    Name text
);

CREATE TABLE viBlogPostCategories (
    CategoryId int REFERENCES viBlogCategories ON DELETE CASCADE,
    PostId int REFERENCES viBlogPosts ON DELETE CASCADE,
    PRIMARY KEY (CategoryId, PostId)
);

CREATE TABLE viBlogTags (
    TagId serial PRIMARY KEY,
    Name text
);

CREATE TABLE viBlogPostTags (
    TagId int REFERENCES viBlogTags ON DELETE CASCADE,
    PostId int REFERENCES viBlogPosts ON DELETE CASCADE,
    PRIMARY KEY (TagId, PostId)
);

CREATE TABLE viBlogComments (
    CommentId serial PRIMARY KEY,
    PostId int REFERENCES viBlogPosts ON DELETE CASCADE,
    Author text,
    Email text,
    Website text,
    Date timestamp,
    CommentContent text,
    IsApproved boolean
);

CREATE TABLE viBlogFilters (
    FilterId serial PRIMARY KEY,
    FilterType int,
    ModuleId int,
    Data text,
    ItemsCount int
);

CREATE TABLE viBlogSettings (
    SettingName text PRIMARY KEY,
    SettingValue text
);

-- BlogController.ModerateComments needs this row.
INSERT INTO viBlogSettings VALUES ('ModerateComments', 'False');

-- Posts, newest first

CREATE VIEW viBlogPostList AS
    SELECT PostId, Title, Author, Date, Summary, Url FROM viBlogPosts;

CREATE FUNCTION viBlogGetPost(int) RETURNS SETOF viBlogPostList LANGUAGE sql AS $$
    SELECT * FROM viBlogPostList WHERE PostId = $1;
$$;

CREATE FUNCTION viBlogGetPosts() RETURNS SETOF viBlogPostList LANGUAGE sql AS $$
    SELECT * FROM viBlogPostList ORDER BY Date DESC, PostId DESC;
$$;

CREATE FUNCTION viBlogGetPostDescription(int) RETURNS TABLE (Description text) LANGUAGE sql AS $$
    SELECT Description FROM viBlogPosts WHERE PostId = $1;
$$;

CREATE FUNCTION viBlogAddPost(text, text, timestamp, text, text, text) RETURNS TABLE (PostId int) LANGUAGE sql AS $$
    INSERT INTO viBlogPosts (Title, Author, Date, Summary, Url, Description)
    VALUES ($1, $2, $3, $4, $5, $6) RETURNING PostId;
$$;

CREATE FUNCTION viBlogUpdatePost(int, text, text, timestamp, text, text, text) RETURNS void LANGUAGE sql AS $$
    UPDATE viBlogPosts SET Title = $2, Author = $3, Date = $4, Summary = $5, Url = $6, Description = $7
    WHERE PostId = $1;
$$;

CREATE FUNCTION viBlogDeletePost(int) RETURNS void LANGUAGE sql AS $$
    DELETE FROM viBlogPosts WHERE PostId = $1;
$$;

CREATE FUNCTION viBlogGetPostsByCount(int) RETURNS SETOF viBlogPostList LANGUAGE sql AS $$
    SELECT * FROM viBlogPostList ORDER BY Date DESC, PostId DESC LIMIT $1;
$$;

CREATE FUNCTION viBlogGetPostsByCategory(int, int) RETURNS SETOF viBlogPostList LANGUAGE sql AS $$
    SELECT p.* FROM viBlogPostList p JOIN viBlogPostCategories c ON c.PostId = p.PostId
    WHERE c.CategoryId = $1 ORDER BY p.Date DESC, p.PostId DESC LIMIT $2;
$$;

CREATE FUNCTION viBlogGetPostsByTag(int, int) RETURNS SETOF viBlogPostList LANGUAGE sql AS $$
    SELECT p.* FROM viBlogPostList p JOIN viBlogPostTags t ON t.PostId = p.PostId
    WHERE t.TagId = $1 ORDER BY p.Date DESC, p.PostId DESC LIMIT $2;
$$;

CREATE FUNCTION viBlogArchives() RETURNS TABLE (YearNumber int, MonthNumber int, MonthName text) LANGUAGE sql AS $$
    SELECT DISTINCT extract(year FROM Date)::int, extract(month FROM Date)::int, to_char(Date, 'FMMonth')
    FROM viBlogPosts ORDER BY 1 DESC, 2 DESC;
$$;

CREATE FUNCTION viBlogGetPostsByDate(int, int) RETURNS SETOF viBlogPostList LANGUAGE sql AS $$
    SELECT * FROM viBlogPostList
    WHERE extract(year FROM Date) = $1 AND extract(month FROM Date) = $2
    ORDER BY Date DESC, PostId DESC;
$$;

CREATE FUNCTION viBlogGetPostsCount() RETURNS TABLE (Count int) LANGUAGE sql AS $$
    SELECT count(*)::int FROM viBlogPosts;
$$;

CREATE FUNCTION viBlogGetPostsCountByCategory(int) RETURNS TABLE (Count int) LANGUAGE sql AS $$
    SELECT count(*)::int FROM viBlogPostCategories WHERE CategoryId = $1;
$$;

CREATE FUNCTION viBlogGetPostsCountByTag(int) RETURNS TABLE (Count int) LANGUAGE sql AS $$
    SELECT count(*)::int FROM viBlogPostTags WHERE TagId = $1;
$$;

-- Categories

CREATE FUNCTION viBlogGetCategoriesByPost(int) RETURNS SETOF viBlogCategories LANGUAGE sql AS $$
    SELECT c.* FROM viBlogCategories c JOIN viBlogPostCategories p ON p.CategoryId = c.CategoryId
    WHERE p.PostId = $1 ORDER BY c.Name;
$$;

CREATE FUNCTION viBlogGetCategories() RETURNS SETOF viBlogCategories LANGUAGE sql AS $$
    SELECT * FROM viBlogCategories ORDER BY Name;
$$;

CREATE FUNCTION viBlogGetCategoryPostsCount() RETURNS TABLE (DataId int, Count int) LANGUAGE sql AS $$
    SELECT CategoryId, count(*)::int FROM viBlogPostCategories GROUP BY CategoryId;
$$;

CREATE FUNCTION viBlogInsertCategory(int, int) RETURNS void LANGUAGE sql AS $$
    INSERT INTO viBlogPostCategories (CategoryId, PostId) VALUES ($1, $2);
$$;

CREATE FUNCTION viBlogRemoveCategory(int, int) RETURNS void LANGUAGE sql AS $$
    DELETE FROM viBlogPostCategories WHERE CategoryId = $1 AND PostId = $2;
$$;

CREATE FUNCTION viBlogAddCategory(text) RETURNS void LANGUAGE sql AS $$
    INSERT INTO viBlogCategories (Name) VALUES ($1);
$$;

CREATE FUNCTION viBlogUpdateCategory(int, text) RETURNS void LANGUAGE sql AS $$
    UPDATE viBlogCategories SET Name = $2 WHERE CategoryId = $1;
$$;

CREATE FUNCTION viBlogDeleteCategory(int) RETURNS void LANGUAGE sql AS $$
    DELETE FROM viBlogCategories WHERE CategoryId = $1;
$$;

-- Tags

CREATE FUNCTION viBlogGetTags() RETURNS SETOF viBlogTags LANGUAGE sql AS $$
    SELECT * FROM viBlogTags ORDER BY Name;
$$;

CREATE FUNCTION viBlogGetTagsByPostId(int) RETURNS SETOF viBlogTags LANGUAGE sql AS $$
    SELECT t.* FROM viBlogTags t JOIN viBlogPostTags p ON p.TagId = t.TagId
    WHERE p.PostId = $1 ORDER BY t.Name;
$$;

CREATE FUNCTION viBlogGetTagCount() RETURNS TABLE (DataId int, Count int) LANGUAGE sql AS $$
    SELECT TagId, count(*)::int FROM viBlogPostTags GROUP BY TagId;
$$;

CREATE FUNCTION viBlogInsertTag(int, int) RETURNS void LANGUAGE sql AS $$
    INSERT INTO viBlogPostTags (TagId, PostId) VALUES ($1, $2);
$$;

CREATE FUNCTION viBlogRemoveTag(int, int) RETURNS void LANGUAGE sql AS $$
    DELETE FROM viBlogPostTags WHERE TagId = $1 AND PostId = $2;
$$;

CREATE FUNCTION viBlogAddTag(text) RETURNS void LANGUAGE sql AS $$
    INSERT INTO viBlogTags (Name) VALUES ($1);
$$;

CREATE FUNCTION viBlogDeleteTag(int) RETURNS void LANGUAGE sql AS $$
    DELETE FROM viBlogTags WHERE TagId = $1;
$$;

-- Module filters

CREATE FUNCTION viBlogGetFilters() RETURNS SETOF viBlogFilters LANGUAGE sql AS $$
    SELECT * FROM viBlogFilters ORDER BY FilterId;
$$;

CREATE FUNCTION viBlogAddFilter(int, int, text, int) RETURNS void LANGUAGE sql AS $$
    INSERT INTO viBlogFilters (FilterType, ModuleId, Data, ItemsCount) VALUES ($1, $2, $3, $4);
$$;

CREATE FUNCTION viBlogUpdateFilter(int, int, int, text, int) RETURNS void LANGUAGE sql AS $$
    UPDATE viBlogFilters SET FilterType = $2, ModuleId = $3, Data = $4, ItemsCount = $5 WHERE FilterId = $1;
$$;

CREATE FUNCTION viBlogDeleteFilter(int) RETURNS void LANGUAGE sql AS $$
    DELETE FROM viBlogFilters WHERE FilterId = $1;
$$;

-- Settings

CREATE FUNCTION viBlogGetBlogSettings() RETURNS SETOF viBlogSettings LANGUAGE sql AS $$
    SELECT * FROM viBlogSettings;
$$;

CREATE FUNCTION viBlogAddBlogSetting(text, text) RETURNS void LANGUAGE sql AS $$
    INSERT INTO viBlogSettings (SettingName, SettingValue) VALUES ($1, $2);
$$;

CREATE FUNCTION viBlogUpdateBlogSetting(text, text) RETURNS void LANGUAGE sql AS $$
    UPDATE viBlogSettings SET SettingValue = $2 WHERE SettingName = $1;
$$;

CREATE FUNCTION viBlogDeleteBlogSetting(text) RETURNS void LANGUAGE sql AS $$
    DELETE FROM viBlogSettings WHERE SettingName = $1;
$$;

-- Comments; a post's list and counts hold its approved comments only.

CREATE FUNCTION viBlogGetComments(int) RETURNS SETOF viBlogComments LANGUAGE sql AS $$
    SELECT * FROM viBlogComments WHERE PostId = $1 AND IsApproved ORDER BY Date, CommentId;
$$;

CREATE FUNCTION viBlogGetRecentComments(int) RETURNS SETOF viBlogComments LANGUAGE sql AS $$
    SELECT * FROM viBlogComments WHERE IsApproved ORDER BY Date DESC, CommentId DESC LIMIT $1;
$$;

CREATE FUNCTION viBlogGetUnapprovedComments() RETURNS SETOF viBlogComments LANGUAGE sql AS $$
    SELECT * FROM viBlogComments WHERE NOT IsApproved ORDER BY Date DESC, CommentId DESC;
$$;

CREATE FUNCTION viBlogGetApprovedComments() RETURNS SETOF viBlogComments LANGUAGE sql AS $$
    SELECT * FROM viBlogComments WHERE IsApproved ORDER BY Date DESC, CommentId DESC;
$$;

CREATE FUNCTION viBlogGetCommentsCount() RETURNS TABLE (DataId int, Count int) LANGUAGE sql AS $$
    SELECT PostId, count(*)::int FROM viBlogComments WHERE IsApproved GROUP BY PostId;
$$;

CREATE FUNCTION viBlogApproveComment(int) RETURNS void LANGUAGE sql AS $$
    UPDATE viBlogComments SET IsApproved = true WHERE CommentId = $1;
$$;

CREATE FUNCTION viBlogAddComment(int, text, text, text, timestamp, text, boolean) RETURNS TABLE (CommentId int) LANGUAGE sql AS $$
    INSERT INTO viBlogComments (PostId, Author, Email, Website, Date, CommentContent, IsApproved)
    VALUES ($1, $2, $3, $4, $5, $6, $7) RETURNING CommentId;
$$;

CREATE FUNCTION viBlogDeleteComment(int) RETURNS void LANGUAGE sql AS $$
    DELETE FROM viBlogComments WHERE CommentId = $1;
$$;

CREATE FUNCTION viBlogDeleteComments(int) RETURNS void LANGUAGE sql AS $$
    DELETE FROM viBlogComments WHERE PostId = $1;
$$;

-- The module control that the engine loads for this product.
INSERT INTO ModulesInstalled (Package, Name, ModuleUrl, ModuleSettingsUrl) VALUES ('viBlog', 'viBlog', 'viBlog/Blog.ascx', NULL);
