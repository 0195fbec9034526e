-- The ESCRepository database (business object ESCRepository of xml/Sample.xml).
CREATE TABLE [Products] (
    [ProductID] uniqueidentifier NOT NULL PRIMARY KEY,
    [Code] nvarchar(50),
    [Name] nvarchar(255),
    [Price] float
);
