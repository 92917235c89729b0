-- viNews: tables, and one function for each procedure that viNews's SqlDataProvider calls, with its
-- parameters in the same order. Lists and counts of published news go newest first and agree.

CREATE TABLE viNewsCategories (
    CategoryId serial PRIMARY KEY,
    Name text,
    ParentId int,
    PageId int,
    ContentPageId int
);

CREATE TABLE viNewsNews (
    NewsId serial PRIMARY KEY,
    Title text,
    Date timestamp,
    Category int,
    ImageUrl text,
    Author text,
    Summary text,
    Publish boolean,
    Url text,
    Description text
);

CREATE TABLE viNewsTags (
    TagId serial PRIMARY KEY,
    Name text
);

CREATE TABLE viNewsNewsTags (
    TagId int REFERENCES viNewsTags ON DELETE CASCADE,
    NewsId int REFERENCES viNewsNews ON DELETE CASCADE,
    PRIMARY KEY (TagId, NewsId)
);

CREATE TABLE viNewsFilters (
    FilterId serial PRIMARY KEY,
    FilterType int,
    ModuleId int,
    Data text,
    ItemsCount int
);

CREATE TABLE viNewsBaseSettings (
    SettingName text PRIMARY KEY,
    SettingValue text
);

CREATE TABLE viNewsComments (
    CommentId serial PRIMARY KEY,
    NewsId int REFERENCES viNewsNews ON DELETE CASCADE,
    Author text,
    Email text,
    Website text,
    Date timestamp,
    CommentContent text,
    IsApproved boolean
);

-- Categories

CREATE FUNCTION viNewsGetCategories() RETURNS SETOF viNewsCategories LANGUAGE sql AS $$
    SELECT * FROM viNewsCategories ORDER BY CategoryId;
$$;

CREATE FUNCTION viNewsAddCategory(text, int, int, int) RETURNS void LANGUAGE sql AS $$
    INSERT INTO viNewsCategories (Name, ParentId, PageId, ContentPageId) VALUES ($1, $2, $3, $4);
$$;

CREATE FUNCTION viNewsUpdateCategory(int, text, int, int, int) RETURNS void LANGUAGE sql AS $$
    UPDATE viNewsCategories SET Name = $2, ParentId = $3, PageId = $4, ContentPageId = $5 WHERE CategoryId = $1;
$$;

CREATE FUNCTION viNewsDeleteCategory(int) RETURNS void LANGUAGE sql AS $$
    DELETE FROM viNewsCategories WHERE CategoryId = $1;
$$;

-- News

CREATE VIEW viNewsList AS
    SELECT NewsId, Title, Date, Category, ImageUrl, Author, Summary, Publish, Url FROM viNewsNews;

CREATE FUNCTION viNewsAddNews(text, timestamp, int, text, text, text, boolean, text, text) RETURNS TABLE (NewsId int) LANGUAGE sql AS $$
    INSERT INTO viNewsNews (Title, Date, Category, ImageUrl, Author, Summary, Publish, Url, Description)
    VALUES ($1, $2, $3, $4, $5, $6, $7, $8, $9) RETURNING NewsId;
$$;

CREATE FUNCTION viNewsDeleteNews(int) RETURNS void LANGUAGE sql AS $$
    DELETE FROM viNewsNews WHERE NewsId = $1;
$$;

CREATE FUNCTION viNewsUpdateNews(int, text, timestamp, int, text, text, text, boolean, text, text) RETURNS void LANGUAGE sql AS $$
    UPDATE viNewsNews SET Title = $2, Date = $3, Category = $4, ImageUrl = $5, Author = $6, Summary = $7,
        Publish = $8, Url = $9, Description = $10
    WHERE NewsId = $1;
$$;

CREATE FUNCTION viNewsGetNews(int) RETURNS SETOF viNewsList LANGUAGE sql AS $$
    SELECT * FROM viNewsList WHERE NewsId = $1;
$$;

-- count items from offset start, published ones only when publishOnly is set.
CREATE FUNCTION viNewsGetNewsList(int, int, boolean) RETURNS SETOF viNewsList LANGUAGE sql AS $$
    SELECT * FROM viNewsList WHERE Publish OR NOT $3
    ORDER BY Date DESC, NewsId DESC OFFSET $1 LIMIT $2;
$$;

CREATE FUNCTION viNewsGetNewsCount() RETURNS TABLE (Count int) LANGUAGE sql AS $$
    SELECT count(*)::int FROM viNewsNews WHERE Publish;
$$;

CREATE FUNCTION viNewsGetNewsDescription(int) RETURNS TABLE (Description text) LANGUAGE sql AS $$
    SELECT Description FROM viNewsNews WHERE NewsId = $1;
$$;

CREATE FUNCTION viNewsGetNewsByCategory(int, int) RETURNS SETOF viNewsList LANGUAGE sql AS $$
    SELECT * FROM viNewsList WHERE Publish AND Category = $1 ORDER BY Date DESC, NewsId DESC LIMIT $2;
$$;

CREATE FUNCTION viNewsGetNewsByTag(int, int) RETURNS SETOF viNewsList LANGUAGE sql AS $$
    SELECT n.* FROM viNewsList n JOIN viNewsNewsTags t ON t.NewsId = n.NewsId
    WHERE n.Publish AND t.TagId = $1 ORDER BY n.Date DESC, n.NewsId DESC LIMIT $2;
$$;

CREATE FUNCTION viNewsGetNewsCountByCategory(int) RETURNS TABLE (Count int) LANGUAGE sql AS $$
    SELECT count(*)::int FROM viNewsNews WHERE Publish AND Category = $1;
$$;

CREATE FUNCTION viNewsGetNewsCountByTag(int) RETURNS TABLE (Count int) LANGUAGE sql AS $$
    SELECT count(*)::int FROM viNewsNews n JOIN viNewsNewsTags t ON t.NewsId = n.NewsId
    WHERE n.Publish AND t.TagId = $1;
$$;

-- Tags

CREATE FUNCTION viNewsGetTags() RETURNS SETOF viNewsTags LANGUAGE sql AS $$
    SELECT * FROM viNewsTags ORDER BY Name;
$$;

CREATE FUNCTION viNewsGetTagsByNewsId(int) RETURNS SETOF viNewsTags LANGUAGE sql AS $$
    SELECT t.* FROM viNewsTags t JOIN viNewsNewsTags n ON n.TagId = t.TagId WHERE n.NewsId = $1 ORDER BY t.Name;
$$;

CREATE FUNCTION viNewsInsertTag(int, int) RETURNS void LANGUAGE sql AS $$
    INSERT INTO viNewsNewsTags (TagId, NewsId) VALUES ($1, $2);
$$;

CREATE FUNCTION viNewsRemoveTag(int, int) RETURNS void LANGUAGE sql AS $$
    DELETE FROM viNewsNewsTags WHERE TagId = $1 AND NewsId = $2;
$$;

CREATE FUNCTION viNewsAddTag(text) RETURNS void LANGUAGE sql AS $$
    INSERT INTO viNewsTags (Name) VALUES ($1);
$$;

CREATE FUNCTION viNewsDeleteTag(int) RETURNS void LANGUAGE sql AS $$
    DELETE FROM viNewsTags WHERE TagId = $1;
$$;

-- Module filters

CREATE FUNCTION viNewsGetFilters() RETURNS SETOF viNewsFilters LANGUAGE sql AS $$
    SELECT * FROM viNewsFilters ORDER BY FilterId;
$$;

CREATE FUNCTION viNewsAddFilter(int, int, text, int) RETURNS void LANGUAGE sql AS $$
    INSERT INTO viNewsFilters (FilterType, ModuleId, Data, ItemsCount) VALUES ($1, $2, $3, $4);
$$;

CREATE FUNCTION viNewsUpdateFilter(int, int, int, text, int) RETURNS void LANGUAGE sql AS $$
    UPDATE viNewsFilters SET FilterType = $2, ModuleId = $3, Data = $4, ItemsCount = $5 WHERE FilterId = $1;
$$;

CREATE FUNCTION viNewsDeleteFilter(int) RETURNS void LANGUAGE sql AS $$
    DELETE FROM viNewsFilters WHERE FilterId = $1;
$$;

-- Base settings

CREATE FUNCTION viNewsAddBaseSetting(text, text) RETURNS void LANGUAGE sql AS $$
    INSERT INTO viNewsBaseSettings (SettingName, SettingValue) VALUES ($1, $2);
$$;

CREATE FUNCTION viNewsDeleteBaseSetting(text) RETURNS void LANGUAGE sql AS $$
    DELETE FROM viNewsBaseSettings WHERE SettingName = $1;
$$;

CREATE FUNCTION viNewsUpdateBaseSetting(text, text) RETURNS void LANGUAGE sql AS $$
    UPDATE viNewsBaseSettings SET SettingValue = $2 WHERE SettingName = $1;
$$;

CREATE FUNCTION viNewsGetBaseSettings() RETURNS SETOF viNewsBaseSettings LANGUAGE sql AS $$
    SELECT * FROM viNewsBaseSettings;
$$;

-- Comments; a news item's list and counts hold its approved comments only.

CREATE FUNCTION viNewsGetComments(int) RETURNS SETOF viNewsComments LANGUAGE sql AS $$
    SELECT * FROM viNewsComments WHERE NewsId = $1 AND IsApproved ORDER BY Date, CommentId;
$$;

CREATE FUNCTION viNewsGetRecentComments(int) RETURNS SETOF viNewsComments LANGUAGE sql AS $$
    SELECT * FROM viNewsComments WHERE IsApproved ORDER BY Date DESC, CommentId DESC LIMIT $1;
$$;

CREATE FUNCTION viNewsGetUnapprovedComments() RETURNS SETOF viNewsComments LANGUAGE sql AS $$
    SELECT * FROM viNewsComments WHERE NOT IsApproved ORDER BY Date DESC, CommentId DESC;
$$;

CREATE FUNCTION viNewsGetApprovedComments() RETURNS SETOF viNewsComments LANGUAGE sql AS $$
    SELECT * FROM viNewsComments WHERE IsApproved ORDER BY Date DESC, CommentId DESC;
$$;

CREATE FUNCTION viNewsGetCommentsCount() RETURNS TABLE (DataId int, Count int) LANGUAGE sql AS $$
    SELECT NewsId, count(*)::int FROM viNewsComments WHERE IsApproved GROUP BY NewsId;
$$;

CREATE FUNCTION viNewsApproveComment(int) RETURNS void LANGUAGE sql AS $$
    UPDATE viNewsComments SET IsApproved = true WHERE CommentId = $1;
$$;

CREATE FUNCTION viNewsAddComment(int, text, text, text, timestamp, text, boolean) RETURNS TABLE (CommentId int) LANGUAGE sql AS $$
    INSERT INTO viNewsComments (NewsId, Author, Email, Website, Date, CommentContent, IsApproved)
    VALUES ($1, $2, $3, $4, $5, $6, $7) RETURNING CommentId;
$$;

CREATE FUNCTION viNewsDeleteComment(int) RETURNS void LANGUAGE sql AS $$
    DELETE FROM viNewsComments WHERE CommentId = $1;
$$;

CREATE FUNCTION viNewsDeleteComments(int) RETURNS void LANGUAGE sql AS $$
    DELETE FROM viNewsComments WHERE NewsId = $1;
$$;

-- The module control that the engine loads for this product.
INSERT INTO ModulesInstalled (Package, Name, ModuleUrl, ModuleSettingsUrl) VALUES ('viNews', 'viNews', 'viNews/News.ascx', NULL);
