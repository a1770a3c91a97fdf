-- Seed of the SQL Server stand-in. Every catalogue (Dispach, Northwind, AdventureWorks) shares this
-- one database; sys, dbo and SalesLT are attached schemas.

-- The catalogue: procedures, their parameters (SQL Server's column order) and their bodies.
CREATE TABLE sys.all_objects (object_id INT PRIMARY KEY, name NVARCHAR(128), type CHAR(2), is_ms_shipped BIT, modify_date DATETIME);
CREATE TABLE sys.all_parameters (object_id INT, name NVARCHAR(128), parameter_id INT, system_type_id TINYINT, max_length SMALLINT, is_output BIT);
CREATE TABLE sys.sql_modules (object_id INT PRIMARY KEY, definition NVARCHAR(4000));

-- Dispach
CREATE TABLE dbo.routes (RouteId INTEGER PRIMARY KEY, SoapActionUri NVARCHAR(200), SoapToFile NVARCHAR(200), Destination NVARCHAR(200));
CREATE TABLE dbo.groups (GroupId INTEGER PRIMARY KEY, Sistema NVARCHAR(50), SoapActionUri NVARCHAR(200), SoapToFile NVARCHAR(200), GroupName NVARCHAR(50));
CREATE TABLE dbo.messages (MessageId INTEGER PRIMARY KEY, ReportedFrom NVARCHAR(100), Message NVARCHAR(4000), SourceUri NVARCHAR(200),
    SourceAction NVARCHAR(200), System NVARCHAR(50), Entity NVARCHAR(50), AuthMethod NVARCHAR(50), Uid NVARCHAR(50), Date DATETIME,
    DirectorAction NVARCHAR(200), ServiceExecutionTime TIME);
CREATE TABLE dbo.parameters (UltActualizacion DATETIME, FActualizacion DATETIME, TiempoActualizacion INT);
CREATE TABLE dbo.sysdiagrams (name NVARCHAR(128), principal_id INT, diagram_id INTEGER PRIMARY KEY, version INT, definition VARBINARY);

INSERT INTO dbo.routes (SoapActionUri, SoapToFile, Destination) VALUES
    ('urn:oblaria:ventas/Alta', 'ventas.xml', 'http://localhost:8081/ventas'),
    ('urn:oblaria:ventas/Baja', 'ventas.xml', 'http://localhost:8081/ventas'),
    ('urn:oblaria:stock/Consulta', 'stock.xml', 'http://localhost:8082/stock');
INSERT INTO dbo.groups (Sistema, SoapActionUri, SoapToFile, GroupName) VALUES
    ('Ventas', 'urn:oblaria:ventas/Alta', 'ventas.xml', 'Vendedores'),
    ('Ventas', 'urn:oblaria:ventas/Alta', 'ventas.xml', 'Supervisores'),
    ('Stock', 'urn:oblaria:stock/Consulta', 'stock.xml', 'Deposito');
INSERT INTO dbo.parameters VALUES ('2026-01-01 00:00:00', '2026-01-02 00:00:00', 60);

INSERT INTO sys.all_objects VALUES
    (101, 'CreateMessage', 'P', 0, '2026-01-01'), (102, 'GetAllRoutes', 'P', 0, '2026-01-01'),
    (103, 'GetGroupsForMessage', 'P', 0, '2026-01-01'), (104, 'GetRouteForMessage', 'P', 0, '2026-01-01'),
    (105, 'Nop', 'P', 0, '2026-01-01'), (106, 'sp_alterdiagram', 'P', 0, '2026-01-01'),
    (107, 'sp_creatediagram', 'P', 0, '2026-01-01'), (108, 'sp_dropdiagram', 'P', 0, '2026-01-01'),
    (109, 'sp_helpdiagramdefinition', 'P', 0, '2026-01-01'), (110, 'sp_helpdiagrams', 'P', 0, '2026-01-01'),
    (111, 'sp_renamediagram', 'P', 0, '2026-01-01'), (112, 'sp_upgraddiagrams', 'P', 0, '2026-01-01'),
    (113, 'TraeParam', 'P', 0, '2026-01-01');
INSERT INTO sys.all_parameters VALUES
    (101, '@ReportedFrom', 1, 231, 200, 0), (101, '@Message', 2, 231, 8000, 0), (101, '@SourceUri', 3, 231, 400, 0),
    (101, '@SourceAction', 4, 231, 400, 0), (101, '@System', 5, 231, 100, 0), (101, '@Entity', 6, 231, 100, 0),
    (101, '@AuthMethod', 7, 231, 100, 0), (101, '@Uid', 8, 231, 100, 0), (101, '@Date', 9, 61, 8, 0),
    (101, '@DirectorAction', 10, 231, 400, 0), (101, '@ServiceExecutionTime', 11, 41, 5, 0),
    (103, '@Sistema', 1, 231, 100, 0), (103, '@SoapActionUri', 2, 231, 400, 0), (103, '@SoapToFile', 3, 231, 400, 0),
    (104, '@SoapActionUri', 1, 231, 400, 0), (104, '@SoapToFile', 2, 231, 400, 0),
    (105, '@s', 1, 231, 200, 0),
    (106, '@diagramname', 1, 231, 256, 0), (106, '@owner_id', 2, 56, 4, 0), (106, '@version', 3, 56, 4, 0), (106, '@definition', 4, 165, -1, 0),
    (107, '@diagramname', 1, 231, 256, 0), (107, '@owner_id', 2, 56, 4, 0), (107, '@version', 3, 56, 4, 0), (107, '@definition', 4, 165, -1, 0),
    (108, '@diagramname', 1, 231, 256, 0), (108, '@owner_id', 2, 56, 4, 0),
    (109, '@diagramname', 1, 231, 256, 0), (109, '@owner_id', 2, 56, 4, 0),
    (110, '@diagramname', 1, 231, 256, 0), (110, '@owner_id', 2, 56, 4, 0),
    (111, '@diagramname', 1, 231, 256, 0), (111, '@owner_id', 2, 56, 4, 0), (111, '@new_diagramname', 3, 231, 256, 0),
    (113, '@UltActualizacion', 1, 61, 8, 0), (113, '@FActualizacion', 2, 61, 8, 0), (113, '@TiempoActualización', 3, 56, 4, 0);
INSERT INTO sys.sql_modules VALUES
    (101, 'INSERT INTO messages (ReportedFrom, Message, SourceUri, SourceAction, System, Entity, AuthMethod, Uid, Date, DirectorAction, ServiceExecutionTime)
           VALUES (@ReportedFrom, @Message, @SourceUri, @SourceAction, @System, @Entity, @AuthMethod, @Uid, @Date, @DirectorAction, @ServiceExecutionTime);'),
    (102, 'SELECT RouteId, SoapActionUri, SoapToFile, Destination FROM routes ORDER BY RouteId;'),
    (103, 'SELECT GroupId, GroupName FROM groups WHERE Sistema = @Sistema AND SoapActionUri = @SoapActionUri AND SoapToFile = @SoapToFile ORDER BY GroupId;'),
    (104, 'SELECT RouteId, Destination FROM routes WHERE SoapActionUri = @SoapActionUri AND SoapToFile = @SoapToFile;'),
    (105, ''),
    (106, 'UPDATE sysdiagrams SET version = @version, definition = @definition WHERE name = @diagramname AND principal_id = @owner_id;'),
    (107, 'INSERT INTO sysdiagrams (name, principal_id, version, definition) VALUES (@diagramname, @owner_id, @version, @definition);'),
    (108, 'DELETE FROM sysdiagrams WHERE name = @diagramname AND principal_id = @owner_id;'),
    (109, 'SELECT version, definition FROM sysdiagrams WHERE name = @diagramname AND principal_id = @owner_id;'),
    (110, 'SELECT name AS Name, diagram_id AS ID, principal_id AS OwnerID FROM sysdiagrams
           WHERE (@diagramname IS NULL OR name = @diagramname) AND (@owner_id IS NULL OR principal_id = @owner_id);'),
    (111, 'UPDATE sysdiagrams SET name = @new_diagramname WHERE name = @diagramname AND principal_id = @owner_id;'),
    (112, 'CREATE TABLE IF NOT EXISTS dbo.sysdiagrams (name NVARCHAR(128), principal_id INT, diagram_id INTEGER PRIMARY KEY, version INT, definition VARBINARY);'),
    (113, 'SELECT UltActualizacion, FActualizacion, TiempoActualizacion FROM parameters;');

-- Northwind: timestamp is a rowversion that the store sets on insert and update.
CREATE TABLE dbo.Region (RegionID INT PRIMARY KEY NOT NULL, RegionDescription NCHAR(50) NOT NULL, timestamp ROWVERSION);
CREATE TABLE dbo.Territories (TerritoryID NVARCHAR(20) PRIMARY KEY NOT NULL, TerritoryDescription NCHAR(50) NOT NULL, RegionID INT NOT NULL,
    timestamp ROWVERSION);
CREATE TRIGGER dbo.Region_inserted AFTER INSERT ON Region BEGIN UPDATE Region SET timestamp = randomblob(8) WHERE RegionID = NEW.RegionID; END;
CREATE TRIGGER dbo.Region_updated AFTER UPDATE OF RegionID, RegionDescription ON Region
    BEGIN UPDATE Region SET timestamp = randomblob(8) WHERE RegionID = NEW.RegionID; END;
CREATE TRIGGER dbo.Territories_inserted AFTER INSERT ON Territories
    BEGIN UPDATE Territories SET timestamp = randomblob(8) WHERE TerritoryID = NEW.TerritoryID; END;
CREATE TRIGGER dbo.Territories_updated AFTER UPDATE OF TerritoryID, TerritoryDescription, RegionID ON Territories
    BEGIN UPDATE Territories SET timestamp = randomblob(8) WHERE TerritoryID = NEW.TerritoryID; END;
INSERT INTO dbo.Region (RegionID, RegionDescription) VALUES (1, 'Eastern'), (2, 'Western'), (3, 'Northern'), (4, 'Southern');
INSERT INTO dbo.Territories (TerritoryID, TerritoryDescription, RegionID) VALUES
    ('01581', 'Westboro', 1), ('02116', 'Boston', 1), ('85014', 'Phoenix', 2), ('98004', 'Bellevue', 2),
    ('55113', 'Roseville', 3), ('29202', 'Columbia', 4);

-- AdventureWorks
CREATE TABLE SalesLT.ProductCategory (ProductCategoryID INTEGER PRIMARY KEY, ParentProductCategoryID INT, Name NVARCHAR(50) NOT NULL);
CREATE TABLE SalesLT.Product (ProductID INTEGER PRIMARY KEY, Name NVARCHAR(50) NOT NULL, ProductNumber NVARCHAR(25) NOT NULL,
    StandardCost MONEY NOT NULL, ListPrice MONEY NOT NULL, ProductCategoryID INT, SellStartDate DATETIME NOT NULL);
INSERT INTO SalesLT.ProductCategory VALUES (1, NULL, 'Bikes'), (2, NULL, 'Components'), (3, 1, 'Mountain Bikes'), (4, 2, 'Handlebars');
INSERT INTO SalesLT.Product VALUES
    (1, 'Mountain-100 Silver, 38', 'BK-M82S-38', 1912.15, 3399.99, 3, '2005-07-01 00:00:00'),
    (2, 'Mountain-200 Black, 42', 'BK-M68B-42', 1251.98, 2294.99, 3, '2006-07-01 00:00:00'),
    (3, 'HL Mountain Handlebars', 'HB-M918', 53.39, 120.27, 4, '2006-07-01 00:00:00');
