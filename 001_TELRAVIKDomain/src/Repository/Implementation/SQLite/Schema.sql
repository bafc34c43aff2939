-- Local database of the formulation programs, created by SQLiteRepository.InitializeDatabase.
-- System.Data.SQLite returns each value as the .NET type of its column's declared type, so the declared
-- types matter: Id INTEGER PRIMARY KEY is the rowid (ids read with last_insert_rowid()), INT comes back as
-- Int32 (Nutrient.UnitId is unboxed straight into UnitEnum), BOOLEAN as Boolean (flags read with
-- Convert.ToBoolean(value.ToString())), DATETIME as DateTime.
-- No foreign key is declared where the code writes 0 into the key (Farm.CustomerId, Restriction.RestrictionDefaultId),
-- deletes the parent while rows still point at it (FoodUserDefault.FoodDefaultId) or may keep an id from elsewhere
-- (Food.MixerId: FoodRepository.CreateCmd keeps a mixer whose order the formulation does not hold).
-- Language and FormulationnFoodCategory get their rows from MigrateToV3, which runs right after this script.

BEGIN TRANSACTION;

CREATE TABLE Language
(
    Id INTEGER PRIMARY KEY,
    CultureName TEXT
);

CREATE TABLE User
(
    Id INTEGER PRIMARY KEY,
    Username TEXT,
    Password TEXT,
    FirstName TEXT,
    LastName TEXT,
    Email TEXT,
    PhoneNumber TEXT,
    Enterprise TEXT,
    ProfileId INTEGER,
    Status INTEGER,
    AttemptAccessQuantity INTEGER,
    IsDeleted BOOLEAN,
    IsBlockedByPassword BOOLEAN,
    IsSystemPassword BOOLEAN,
    LanguageId INTEGER REFERENCES Language(Id)
);

CREATE TABLE License
(
    Id INTEGER PRIMARY KEY,
    UserId INTEGER REFERENCES User(Id),
    UserCreatedId INTEGER,
    StartDate DATETIME,
    FinishDate DATETIME,
    LastLogin DATETIME,
    LoginSerialNumber TEXT,
    BlockedSerialNumber TEXT,
    BlockedDate DATETIME,
    IPLastLogin TEXT,
    BlockedIP TEXT,
    LicenseStatusId INTEGER,
    CreatedDate DATETIME,
    LifeTime TEXT,
    LifeTimeClock TEXT
);

CREATE TABLE HistoryUserAuthenticated
(
    UserId INTEGER REFERENCES User(Id),
    AuthenticatedDate DATETIME
);

CREATE TABLE CryptographyKey
(
    Key TEXT,
    IV TEXT,
    Salt TEXT
);

CREATE TABLE Customer
(
    Id INTEGER PRIMARY KEY,
    Name TEXT,
    Code TEXT,
    Representative TEXT,
    Observation TEXT,
    Active BOOLEAN,
    UserId INTEGER REFERENCES User(Id),
    LastUpdate DATETIME
);

CREATE TABLE Contact
(
    Id INTEGER PRIMARY KEY,
    Name TEXT,
    PhoneNumber TEXT,
    Email TEXT,
    Orderr INTEGER
);

CREATE TABLE CustomerContact
(
    CustomerId INTEGER REFERENCES Customer(Id),
    ContactId INTEGER REFERENCES Contact(Id)
);

CREATE TABLE Address
(
    Id INTEGER PRIMARY KEY,
    Street TEXT,
    Neighborhood TEXT,
    Complement TEXT,
    City TEXT,
    State TEXT,
    Country TEXT,
    Orderr INTEGER
);

CREATE TABLE CustomerAddress
(
    CustomerId INTEGER REFERENCES Customer(Id),
    AddressId INTEGER REFERENCES Address(Id)
);

CREATE TABLE Farm
(
    Id INTEGER PRIMARY KEY,
    Name TEXT,
    CustomerId INTEGER,
    LastUpdate DATETIME,
    IsDefault BOOLEAN
);

CREATE TABLE FarmAddress
(
    FarmId INTEGER REFERENCES Farm(Id),
    AddressId INTEGER REFERENCES Address(Id)
);

CREATE TABLE Formulationn
(
    Id INTEGER PRIMARY KEY,
    Name TEXT,
    FarmId INTEGER REFERENCES Farm(Id),
    FormulationnStatusTypeId INTEGER,
    MixerIsOnReport BOOLEAN
);

CREATE TABLE DietFormulationn
(
    Id INTEGER PRIMARY KEY,
    FormulationnId INTEGER REFERENCES Formulationn(Id),
    PhaseEnum INTEGER,
    BreedTypeId INTEGER,
    GenderEnum INTEGER,
    StartWeight REAL,
    EndWeight REAL,
    AverageDailyGain REAL,
    DryMatterConsumption REAL,
    Result REAL,
    AnimalQuantity INTEGER,
    InputYield REAL,
    OutYield REAL,
    Purchase REAL,
    Sale REAL,
    OperationalCost REAL,
    OtherCost REAL,
    Observation TEXT
);

CREATE TABLE RationFormulationn
(
    Id INTEGER PRIMARY KEY,
    FormulationnId INTEGER REFERENCES Formulationn(Id),
    RationCategoryEnum INTEGER,
    Consumption REAL,
    StartWeight REAL,
    EndWeight REAL,
    ConfinementDay INTEGER,
    AnimalQuantity INTEGER,
    MixTotal INTEGER,
    BagTotal REAL,
    ExpirationDate DATETIME,
    Observation TEXT
);

CREATE TABLE SupplementFormulationn
(
    Id INTEGER PRIMARY KEY,
    FormulationnId INTEGER REFERENCES Formulationn(Id),
    SupplementCategoryId INTEGER,
    PeriodFormulationnId INTEGER,
    Consumption REAL,
    StartWeight REAL,
    EndWeight REAL,
    ConfinementDay INTEGER,
    AnimalQuantity INTEGER,
    MixTotal INTEGER,
    BagTotal REAL,
    ExpirationDate DATETIME,
    Observation TEXT
);

CREATE TABLE Mixer
(
    Id INTEGER PRIMARY KEY,
    FormulationnId INTEGER REFERENCES Formulationn(Id),
    Orderr INTEGER
);

CREATE TABLE MixerAttribute
(
    MixerId INTEGER REFERENCES Mixer(Id),
    MixerAttributeTypeId INTEGER,
    Quantity REAL
);

CREATE TABLE Nutrient
(
    Id INTEGER PRIMARY KEY,
    Name TEXT,
    ColumnName TEXT,
    ColumnOrder INTEGER,
    ViewerOrder INTEGER,
    UnitId INT,
    MultiplicationFactor REAL,
    TypeNutrientId INTEGER,
    DisplayDefault BOOLEAN,
    IsDietFormulationn BOOLEAN,
    IsRationFormulationn BOOLEAN,
    IsSupplementFormulationn BOOLEAN,
    IsEditable BOOLEAN,
    IsDietReport BOOLEAN,
    IsRationReport BOOLEAN,
    IsSupplementReport BOOLEAN
);

CREATE TABLE Food
(
    Id INTEGER PRIMARY KEY,
    Name TEXT,
    Number TEXT,
    MixerId INTEGER,
    FoodCategoryTypeId INTEGER,
    FoodCategoryDefaultTypeId INTEGER,
    IsSelected BOOLEAN,
    FormulationnId INTEGER REFERENCES Formulationn(Id),
    ViewerName TEXT
);

CREATE TABLE FoodAttribute
(
    FoodId INTEGER REFERENCES Food(Id),
    FoodAttributeTypeId INTEGER,
    Quantity REAL
);

CREATE TABLE FoodNutrient
(
    FoodId INTEGER REFERENCES Food(Id),
    NutrientId INTEGER REFERENCES Nutrient(Id),
    Quantity REAL
);

CREATE TABLE FoodBlend
(
    FoodBlendId INTEGER REFERENCES Food(Id),
    FoodAssociateId INTEGER REFERENCES Food(Id)
);

CREATE TABLE FoodDefault
(
    Id INTEGER PRIMARY KEY,
    Name TEXT,
    Number TEXT,
    FoodCategoryTypeId INTEGER
);

CREATE TABLE FoodDefaultAttribute
(
    FoodDefaultId INTEGER REFERENCES FoodDefault(Id),
    FoodDefaultAttributeTypeId INTEGER,
    Quantity REAL
);

CREATE TABLE FoodDefaultNutrient
(
    FoodDefaultId INTEGER REFERENCES FoodDefault(Id),
    NutrientId INTEGER REFERENCES Nutrient(Id),
    Quantity REAL
);

CREATE TABLE FoodUserDefault
(
    UserId INTEGER REFERENCES User(Id),
    FormulationnId INTEGER REFERENCES Formulationn(Id),
    FoodDefaultId INTEGER
);

CREATE TABLE FoodUpdate
(
    Id INTEGER PRIMARY KEY,
    NutrientVersion INTEGER,
    MatrizVersion INTEGER,
    DownloadDate DATETIME,
    LastUpdate DATETIME
);

CREATE TABLE FormulationnFoodCategory
(
    FormulationnEnum INTEGER,
    FoodCategoryTypeId INTEGER
);

CREATE TABLE RestrictionDefault
(
    Id INTEGER PRIMARY KEY,
    ProfileId INTEGER,
    Name TEXT,
    Expression TEXT,
    Minn REAL,
    Maxx REAL,
    NonLinearityPointId INTEGER,
    RestrictionTypeId INTEGER
);

CREATE TABLE Restriction
(
    Id INTEGER PRIMARY KEY,
    FormulationnId INTEGER REFERENCES Formulationn(Id),
    RestrictionDefaultId INTEGER,
    RestrictionValueTypeId INTEGER,
    Value REAL
);

CREATE TABLE RestrictionDietDefault
(
    Id INTEGER PRIMARY KEY,
    RestrictionDefaultId INTEGER REFERENCES RestrictionDefault(Id),
    PhaseId INTEGER
);

CREATE TABLE RestrictionDietDefaultNutrient
(
    RestrictionDietDefaultId INTEGER REFERENCES RestrictionDietDefault(Id),
    NutrientId INTEGER REFERENCES Nutrient(Id),
    Orderr INTEGER
);

CREATE TABLE RestrictionRationDefault
(
    Id INTEGER PRIMARY KEY,
    RestrictionDefaultId INTEGER REFERENCES RestrictionDefault(Id),
    RationCategoryId INTEGER,
    Consumption REAL
);

CREATE TABLE RestrictionRationDefaultNutrient
(
    RestrictionRationDefaultId INTEGER REFERENCES RestrictionRationDefault(Id),
    NutrientId INTEGER REFERENCES Nutrient(Id),
    Orderr INTEGER
);

CREATE TABLE RestrictionSupplementDefault
(
    Id INTEGER PRIMARY KEY,
    RestrictionDefaultId INTEGER REFERENCES RestrictionDefault(Id),
    SupplementCategoryId INTEGER,
    PeriodFormulationId INTEGER,
    Consumption REAL
);

CREATE TABLE RestrictionSupplementDefaultNutrient
(
    RestrictionSupplementDefaultId INTEGER REFERENCES RestrictionSupplementDefault(Id),
    NutrientId INTEGER REFERENCES Nutrient(Id),
    Orderr INTEGER
);

CREATE TABLE NutritionalRestrictionsUpdate
(
    Id INTEGER PRIMARY KEY,
    LastUpdate DATETIME,
    DownloadDate DATETIME,
    RestrictionVersion INTEGER
);

CREATE TABLE ApplicationUpdate
(
    Id INTEGER PRIMARY KEY,
    MajorVersion INTEGER,
    MediumVersion INTEGER,
    MinorVersion INTEGER,
    ApplicationTypeId INTEGER,
    LastUpdate DATETIME
);

CREATE TABLE ApplicationUpdateRequest
(
    Id INTEGER PRIMARY KEY,
    ApplicationTypeId INTEGER,
    MajorVersion INTEGER,
    MediumVersion INTEGER,
    MinorVersion INTEGER,
    RememberLater INTEGER
);

-- Reference data the code uses by fixed id, name or type and never inserts.
-- Nutrients: ids 8 (metabolizable protein: RestrictionProtein), 44 (NDT of rations and supplements), 45 and 46 (diet energy
-- EM and ELg by profile: RestrictionEnergy) and 52 (moisture) are used by id (OptimizationParser); the energy, metabolizable
-- protein, dry matter and moisture column names are looked up as written here; NutrientService.AutoCalc needs one food
-- nutrient of each type it reads; the supplement chart looks up calcium, phosphorus, sodium and NNP by column name.
-- UnitId: UnitEnum, TypeNutrientId: NutrientTypeEnum.
INSERT INTO Nutrient (Id, Name, ColumnName, ColumnOrder, ViewerOrder, UnitId, MultiplicationFactor, TypeNutrientId, DisplayDefault,
    IsDietFormulationn, IsRationFormulationn, IsSupplementFormulationn, IsEditable, IsDietReport, IsRationReport, IsSupplementReport) VALUES
    (1, 'Matéria Seca', 'Matéria Seca (%)', 1, 1, 1, 0.01, 2, 1, 1, 0, 0, 0, 1, 0, 0),
    (2, 'Proteína Bruta', 'Proteína Bruta (%)', 2, 2, 1, 0.01, 7, 1, 1, 1, 1, 1, 1, 1, 1),
    (3, 'Energia metabolizável', 'Energia metabolizável (Mcal/kg)', 3, 3, 2, 0.01, 1, 1, 1, 1, 1, 1, 1, 1, 1),
    (4, 'FDN', 'FDN (%)', 4, 4, 1, 0.01, 4, 1, 1, 1, 1, 1, 1, 1, 1),
    (5, 'FDA', 'FDA (%)', 5, 5, 1, 0.01, 17, 1, 1, 1, 1, 1, 1, 1, 1),
    (6, 'Extrato Etéreo', 'Extrato Etéreo (%)', 6, 6, 1, 0.01, 14, 1, 1, 1, 1, 1, 1, 1, 1),
    (7, 'Matéria Mineral', 'Matéria Mineral (%)', 7, 7, 1, 0.01, 16, 1, 1, 1, 1, 1, 1, 1, 1),
    (8, 'Proteína metabolizável', 'Proteina metabolizável (g/kg)', 8, 8, 4, 0.01, 3, 1, 1, 1, 1, 1, 1, 1, 1),
    (9, 'CNF', 'CNF (%)', 9, 9, 1, 0.01, 9, 1, 1, 1, 1, 1, 1, 1, 1),
    (10, 'Amido', 'Amido (%)', 10, 10, 1, 0.01, 5, 1, 1, 1, 1, 1, 1, 1, 1),
    (11, 'Fibra Bruta', 'Fibra Bruta (%)', 11, 11, 1, 0.01, 10, 1, 1, 1, 1, 1, 1, 1, 1),
    (12, 'Lignina', 'Lignina (%)', 12, 12, 1, 0.01, 15, 1, 1, 1, 1, 1, 1, 1, 1),
    (13, 'PDR', 'PDR (%)', 13, 13, 1, 0.01, 12, 1, 1, 1, 1, 1, 1, 1, 1),
    (14, 'Proteína microbiana', 'Proteína microbiana (g/kg)', 14, 14, 4, 0.01, 13, 1, 1, 1, 1, 1, 1, 1, 1),
    (44, 'NDT', 'NDT (%)', 15, 15, 1, 0.01, 8, 1, 0, 1, 1, 0, 0, 1, 1),
    (45, 'EM', 'EM (Mcal/kg MS)', 16, 16, 2, 0.01, 1, 0, 0, 0, 0, 0, 0, 0, 0),
    (46, 'ELg', 'ELg (Mcal/kg MS)', 17, 17, 2, 0.01, 1, 0, 0, 0, 0, 0, 0, 0, 0),
    (52, 'Umidade', 'Umidade (%)', 18, 18, 1, 0.01, 6, 1, 0, 1, 1, 0, 0, 1, 1),
    (15, 'Calcio', 'Calcio (%)', 19, 19, 1, 0.01, 0, 1, 1, 1, 1, 1, 1, 1, 1),
    (16, 'Fosforo', 'Fosforo (%)', 20, 20, 1, 0.01, 0, 1, 1, 1, 1, 1, 1, 1, 1),
    (17, 'Sodio', 'Sodio (%)', 21, 21, 1, 0.01, 0, 1, 1, 1, 1, 1, 1, 1, 1),
    (18, 'NNP eq. Proteico', 'NNP eq. Proteico (%)', 22, 22, 1, 0.01, 11, 1, 1, 1, 1, 1, 1, 1, 1);

-- Diet energy and protein restrictions (RestrictionTypeEnum 1 and 2), whose limits the code computes from the animal
-- (RestrictionEnergy, RestrictionProtein), for each phase, for the Coordinator (3: ELg; the Nutritionist reads the
-- Coordinator's defaults) and the TradeRepresentative (4: EM).
INSERT INTO RestrictionDefault (Id, ProfileId, Name, Expression, Minn, Maxx, NonLinearityPointId, RestrictionTypeId) VALUES
    (1, 3, 'Energia', NULL, NULL, NULL, 0, 1),
    (2, 3, 'Proteína metabolizável', NULL, NULL, NULL, 0, 2),
    (3, 4, 'Energia', NULL, NULL, NULL, 0, 1),
    (4, 4, 'Proteína metabolizável', NULL, NULL, NULL, 0, 2);

INSERT INTO RestrictionDietDefault (Id, RestrictionDefaultId, PhaseId) VALUES
    (1, 1, 1), (2, 1, 2), (3, 1, 3),
    (4, 2, 1), (5, 2, 2), (6, 2, 3),
    (7, 3, 1), (8, 3, 2), (9, 3, 3),
    (10, 4, 1), (11, 4, 2), (12, 4, 3);

INSERT INTO RestrictionDietDefaultNutrient (RestrictionDietDefaultId, NutrientId, Orderr) VALUES
    (1, 46, 1), (2, 46, 1), (3, 46, 1),
    (4, 8, 1), (5, 8, 1), (6, 8, 1),
    (7, 45, 1), (8, 45, 1), (9, 45, 1),
    (10, 8, 1), (11, 8, 1), (12, 8, 1);

-- Library food categories offered in each formulation kind's food picker (FoodCategoryRepository joins this table):
-- energy and protein concentrates, fodder, minerals and additives, EvvelorBeef, PX/cores and rations/supplements (1 to 7)
-- in Diet (1), Ration (2) and Supplement (3). MigrateToV3 adds the special products (category 0) to each kind.
INSERT INTO FormulationnFoodCategory (FormulationnEnum, FoodCategoryTypeId) VALUES
    (1, 1), (1, 2), (1, 3), (1, 4), (1, 5), (1, 6), (1, 7),
    (2, 1), (2, 2), (2, 3), (2, 4), (2, 5), (2, 6), (2, 7),
    (3, 1), (3, 2), (3, 3), (3, 4), (3, 5), (3, 6), (3, 7);

COMMIT;
