-- The sample solution's database (OleDB domain "Sample" of SilverApplication.xml): one table a base
-- entity of xml/Sample.xml outside the repositories.
CREATE TABLE [CustomerStatuses] (
    [Code] nvarchar(20) NOT NULL PRIMARY KEY,
    [Description] nvarchar(255)
);

CREATE TABLE [Customers] (
    [CustomerID] uniqueidentifier NOT NULL PRIMARY KEY,
    [Name] nvarchar(255),
    [Email] nvarchar(255),
    [Status] nvarchar(20),
    [Welcomed] int,
    [Blocked] int,
    [Exported] int
);

CREATE TABLE [Orders] (
    [OrderID] uniqueidentifier NOT NULL PRIMARY KEY,
    [OrderNumber] nvarchar(50),
    [OrderDate] datetime,
    [CustomerID] uniqueidentifier,
    [Amount] float
);

-- The link of an order to its address, keyed by the order.
CREATE TABLE [OrderAddresses] (
    [OrderID] uniqueidentifier NOT NULL PRIMARY KEY,
    [AddressID] int
);

-- The store numbers addresses.
CREATE TABLE [Addresses] (
    [AddressID] INTEGER PRIMARY KEY,
    [Street] nvarchar(255),
    [City] nvarchar(255)
);

-- An order that is deleted takes its link with it.
CREATE TRIGGER [Orders_Delete] AFTER DELETE ON [Orders]
BEGIN
    DELETE FROM [OrderAddresses] WHERE [OrderID] = OLD.[OrderID];
END;

CREATE TABLE [Employees] (
    [EmployeeID] uniqueidentifier NOT NULL PRIMARY KEY,
    [Name] nvarchar(255),
    [Email] nvarchar(255)
);

CREATE TABLE [Documents] (
    [DocumentID] uniqueidentifier NOT NULL PRIMARY KEY,
    [CustomerID] uniqueidentifier,
    [FileName] nvarchar(255),
    [FileData] varbinary
);

INSERT INTO [CustomerStatuses] ([Code], [Description]) VALUES ('NEW', 'New'), ('ACTIVE', 'Active'), ('CLOSED', 'Closed');
