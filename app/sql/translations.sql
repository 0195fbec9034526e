-- The translations database (silverTranslationsConnectionString): one row a term and language
-- (SilverTranslationsCache). TermID ties the languages of one term together; the store makes Id.
CREATE TABLE [Terms] (
    [Id] uniqueidentifier NOT NULL PRIMARY KEY DEFAULT (lower(hex(randomblob(4)) || '-' || hex(randomblob(2)) || '-4' || substr(hex(randomblob(2)), 2) || '-' || substr('89ab', 1 + (abs(random()) % 4), 1) || substr(hex(randomblob(2)), 2) || '-' || hex(randomblob(6)))),
    [TermID] int,
    [LanguageCode] nvarchar(10),
    [DefaultLabel] nvarchar(4000),
    [CustomLabel] nvarchar(4000)
);
