-- Taules pròpies d'una màquina de tipus Alimentacio (CFG_SubMaquines.Tipus 1008), a la base de dades de la fàbrica.
-- La variable Nom és el nom de la màquina (CFG_Maquines.Nom, o el que en fa el codi per a una submàquina),
-- que dona nom a les seves taules: [$(Nom)], [$(Nom)_Cadencies], [Info_$(Nom)_Info], [Info_$(Nom)_Alarmes], [Info_$(Nom)_Escaners].
-- Submàquina d'una línia (CFG_SubMaquines.MaquinaPare): Nom és <línia>_<alimentació>.
-- S'executa un cop per màquina, per exemple: sqlcmd -S 127.0.0.1,14330 -d Fabrica1 -v Nom="Linia1_Infeed1" -i Maquines/Alimentacio.sql

-- Un registre per estat de la màquina (EstatId: Info_Estats). Comptadors de caixes per línia (L1, L2) i de lectures de cada escàner (1..4)
CREATE TABLE [$(Nom)] (
    [Inici] datetime NOT NULL PRIMARY KEY,
    [Duracio] time NOT NULL,
    [Final] datetime NOT NULL,
    [EstatId] tinyint NOT NULL,
    [InfoId] smallint NOT NULL,
    [AlarmaId] smallint NOT NULL,
    [ScannerNoRead_1] bit NOT NULL,
    [ScannerNoRead_2] bit NOT NULL,
    [ScannerNoRead_3] bit NOT NULL,
    [ScannerNoRead_4] bit NOT NULL,
    [CaixesTotals_L1] int NULL,
    [CaixesTotals_L2] int NULL,
    [TotalNoReads_E1] int NULL,
    [TotalNoReads_E2] int NULL,
    [TotalNoReads_E3] int NULL,
    [TotalNoReads_E4] int NULL,
    [TotalGoodReads_1] int NULL,
    [TotalGoodReads_2] int NULL,
    [TotalGoodReads_3] int NULL,
    [TotalGoodReads_4] int NULL,
    [NoBox_L1] bit NULL,
    [NoBox_L2] bit NULL,
    [StockSignal_L1] bit NULL,
    [StockSignal_L2] bit NULL
);
GO

-- Cadència de la màquina a cada instant
CREATE TABLE [$(Nom)_Cadencies] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Inici] datetime NOT NULL,
    [Cadencia] float NULL
);
GO

-- Descripció de cada InfoId dels estats de la màquina
CREATE TABLE [Info_$(Nom)_Info] (
    [Id] int NOT NULL PRIMARY KEY,
    [ca] nvarchar(255) NULL,
    [es] nvarchar(255) NULL,
    [en] nvarchar(255) NULL
);
GO

-- Text i grup de cada AlarmaId de la màquina
CREATE TABLE [Info_$(Nom)_Alarmes] (
    [Id] int NOT NULL PRIMARY KEY,
    [grup_ca] nvarchar(100) NULL,
    [grup_es] nvarchar(100) NULL,
    [grup_en] nvarchar(100) NULL,
    [ca] nvarchar(255) NULL,
    [es] nvarchar(255) NULL,
    [en] nvarchar(255) NULL
);
GO

-- Nom de cada escàner (ID 1..4)
CREATE TABLE [Info_$(Nom)_Escaners] (
    [ID] int NOT NULL PRIMARY KEY,
    [Nom] nvarchar(100) NOT NULL
);
GO
