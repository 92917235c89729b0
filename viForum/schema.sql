-- viForum: tables, and one function for each procedure that viForum's SqlDataProvider calls, with
-- its parameters in the same order.

CREATE TABLE viForumCategories (
    CategoryId serial PRIMARY KEY,
    Title text
);

CREATE TABLE viForumForums (
    ForumId serial PRIMARY KEY,
    CategoryId int REFERENCES viForumCategories ON DELETE CASCADE,
    Title text,
    Description text
);

CREATE TABLE viForumThreads (
    ThreadId serial PRIMARY KEY,
    ForumId int REFERENCES viForumForums ON DELETE CASCADE,
    UserName text,
    Title text,
    Date timestamp,
    ThreadContent text
);

CREATE TABLE viForumReplies (
    ReplyId serial PRIMARY KEY,
    ThreadId int REFERENCES viForumThreads ON DELETE CASCADE,
    UserName text,
    Date timestamp,
    ReplyContent text
);

CREATE TABLE viForumSettings (
    SettingName text PRIMARY KEY,
    SettingValue text
);

CREATE TABLE viForumUsers (
    UserName text PRIMARY KEY,
    PostsCount int
);

-- Forums

CREATE FUNCTION viForumAddForum(int, text, text) RETURNS void LANGUAGE sql AS $$
    INSERT INTO viForumForums (CategoryId, Title, Description) VALUES ($1, $2, $3);
$$;

CREATE FUNCTION viForumUpdateForum(int, int, text, text) RETURNS void LANGUAGE sql AS $$
    UPDATE viForumForums SET CategoryId = $2, Title = $3, Description = $4 WHERE ForumId = $1;
$$;

CREATE FUNCTION viForumDeleteForum(int) RETURNS void LANGUAGE sql AS $$
    DELETE FROM viForumForums WHERE ForumId = $1;
$$;

CREATE FUNCTION viForumGetForums() RETURNS SETOF viForumForums LANGUAGE sql AS $$
    SELECT * FROM viForumForums ORDER BY ForumId;
$$;

-- A forum's posts are its threads and their replies.
CREATE FUNCTION viForumGetPostCount(int) RETURNS TABLE (Count int) LANGUAGE sql AS $$
    SELECT ((SELECT count(*) FROM viForumThreads WHERE ForumId = $1)
          + (SELECT count(*) FROM viForumReplies r JOIN viForumThreads t ON t.ThreadId = r.ThreadId
             WHERE t.ForumId = $1))::int;
$$;

-- Threads

CREATE FUNCTION viForumAddThread(int, text, text, timestamp, text) RETURNS TABLE (ThreadId int) LANGUAGE sql AS $$
    INSERT INTO viForumThreads (ForumId, UserName, Title, Date, ThreadContent)
    VALUES ($1, $2, $3, $4, $5) RETURNING ThreadId;
$$;

CREATE FUNCTION viForumUpdateThread(int, int, text, text, timestamp, text) RETURNS void LANGUAGE sql AS $$
    UPDATE viForumThreads SET ForumId = $2, UserName = $3, Title = $4, Date = $5, ThreadContent = $6
    WHERE ThreadId = $1;
$$;

CREATE FUNCTION viForumDeleteThread(int) RETURNS void LANGUAGE sql AS $$
    DELETE FROM viForumThreads WHERE ThreadId = $1;
$$;

CREATE FUNCTION viForumGetThreads(int) RETURNS SETOF viForumThreads LANGUAGE sql AS $$
    SELECT * FROM viForumThreads WHERE ForumId = $1 ORDER BY Date DESC, ThreadId DESC;
$$;

CREATE FUNCTION viForumGetThread(int) RETURNS SETOF viForumThreads LANGUAGE sql AS $$
    SELECT * FROM viForumThreads WHERE ThreadId = $1;
$$;

CREATE FUNCTION viForumGetThreadCount(int) RETURNS TABLE (Count int) LANGUAGE sql AS $$
    SELECT count(*)::int FROM viForumThreads WHERE ForumId = $1;
$$;

CREATE FUNCTION viForumGetLatestThread(int) RETURNS SETOF viForumThreads LANGUAGE sql AS $$
    SELECT * FROM viForumThreads WHERE ForumId = $1 ORDER BY Date DESC, ThreadId DESC LIMIT 1;
$$;

CREATE FUNCTION viForumGetLatestThreads(int) RETURNS SETOF viForumThreads LANGUAGE sql AS $$
    SELECT * FROM viForumThreads ORDER BY Date DESC, ThreadId DESC LIMIT $1;
$$;

-- Replies

CREATE FUNCTION viForumAddReply(int, text, timestamp, text) RETURNS TABLE (ReplyId int) LANGUAGE sql AS $$
    INSERT INTO viForumReplies (ThreadId, UserName, Date, ReplyContent) VALUES ($1, $2, $3, $4) RETURNING ReplyId;
$$;

CREATE FUNCTION viForumUpdateReply(int, int, text, timestamp, text) RETURNS void LANGUAGE sql AS $$
    UPDATE viForumReplies SET ThreadId = $2, UserName = $3, Date = $4, ReplyContent = $5 WHERE ReplyId = $1;
$$;

CREATE FUNCTION viForumDeleteReply(int) RETURNS void LANGUAGE sql AS $$
    DELETE FROM viForumReplies WHERE ReplyId = $1;
$$;

CREATE FUNCTION viForumGetReplies(int) RETURNS SETOF viForumReplies LANGUAGE sql AS $$
    SELECT * FROM viForumReplies WHERE ThreadId = $1 ORDER BY Date, ReplyId;
$$;

CREATE FUNCTION viForumGetReply(int) RETURNS SETOF viForumReplies LANGUAGE sql AS $$
    SELECT * FROM viForumReplies WHERE ReplyId = $1;
$$;

CREATE FUNCTION viForumGetRepliesCount(int) RETURNS TABLE (Count int) LANGUAGE sql AS $$
    SELECT count(*)::int FROM viForumReplies WHERE ThreadId = $1;
$$;

CREATE FUNCTION viForumGetLatestReply(int) RETURNS SETOF viForumReplies LANGUAGE sql AS $$
    SELECT * FROM viForumReplies WHERE ThreadId = $1 ORDER BY Date DESC, ReplyId DESC LIMIT 1;
$$;

-- Settings

CREATE FUNCTION viForumGetForumSettings() RETURNS SETOF viForumSettings LANGUAGE sql AS $$
    SELECT * FROM viForumSettings;
$$;

CREATE FUNCTION viForumAddForumSetting(text, text) RETURNS void LANGUAGE sql AS $$
    INSERT INTO viForumSettings (SettingName, SettingValue) VALUES ($1, $2);
$$;

CREATE FUNCTION viForumUpdateForumSetting(text, text) RETURNS void LANGUAGE sql AS $$
    UPDATE viForumSettings SET SettingValue = $2 WHERE SettingName = $1;
$$;

CREATE FUNCTION viForumDeleteForumSetting(text) RETURNS void LANGUAGE sql AS $$
    DELETE FROM viForumSettings WHERE SettingName = $1;
$$;

-- Categories

CREATE FUNCTION viForumAddCategory(text) RETURNS void LANGUAGE sql AS $$
    INSERT INTO viForumCategories (Title) VALUES ($1);
$$;

CREATE FUNCTION viForumUpdateCategory(int, text) RETURNS void LANGUAGE sql AS $$
    UPDATE viForumCategories SET Title = $2 WHERE CategoryId = $1;
$$;

CREATE FUNCTION viForumDeleteCategory(int) RETURNS void LANGUAGE sql AS $$
    DELETE FROM viForumCategories WHERE CategoryId = $1;
$$;

CREATE FUNCTION viForumGetCategories() RETURNS SETOF viForumCategories LANGUAGE sql AS $$
    SELECT * FROM viForumCategories ORDER BY CategoryId;
$$;

-- Forum users

CREATE FUNCTION viForumAddUser(text, int) RETURNS void LANGUAGE sql AS $$
    INSERT INTO viForumUsers (UserName, PostsCount) VALUES ($1, $2);
$$;

CREATE FUNCTION viForumDeleteUser(text) RETURNS void LANGUAGE sql AS $$
    DELETE FROM viForumUsers WHERE UserName = $1;
$$;

CREATE FUNCTION viForumUpdateUser(text, int) RETURNS void LANGUAGE sql AS $$
    UPDATE viForumUsers SET PostsCount = $2 WHERE UserName = $1;
$$;

CREATE FUNCTION viForumGetUser(text) RETURNS SETOF viForumUsers LANGUAGE sql AS $$
    SELECT * FROM viForumUsers WHERE UserName = $1;
$$;

-- The module control that the engine loads for this product.
INSERT INTO ModulesInstalled (Package, Name, ModuleUrl, ModuleSettingsUrl) VALUES ('viForum', 'viForum', 'viForum/Forum.ascx', NULL);
