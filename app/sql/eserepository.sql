-- The ESERepository database (business object ESERepository of xml/Sample.xml): the profile that is
-- synched to each employee, keyed by the employee.
CREATE TABLE [EmployeeProfiles] (
    [EmployeeID] uniqueidentifier NOT NULL PRIMARY KEY,
    [Skills] nvarchar(4000)
);
