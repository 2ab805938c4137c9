-- Taules pròpies d'una màquina de tipus RobotPiP (CFG_Maquines.Tipus 12), a la base de dades de la fàbrica.
-- La variable Nom és el nom de la màquina (CFG_Maquines.Nom, o el que en fa el codi per a una submàquina),
-- que dona nom a les seves taules: [$(Nom)], [$(Nom)_Cadencies], [Info_$(Nom)_Info], [Info_$(Nom)_Alarmes].
-- S'executa un cop per màquina, per exemple: sqlcmd -S 127.0.0.1,14330 -d Fabrica1 -v Nom="RobotPiP1" -i Maquines/RobotPiP.sql

-- Un registre per estat de la màquina (EstatId: Info_Estats). ProductesTotals: comptador de productes; ProducteId: codi del producte
CREATE TABLE [$(Nom)] (
    [Inici] datetime NOT NULL PRIMARY KEY,
    [Duracio] time NOT NULL,
    [Final] datetime NOT NULL,
    [EstatId] tinyint NOT NULL,
    [InfoId] smallint NOT NULL,
    [AlarmaId] smallint NOT NULL,
    [ProducteId] smallint NULL,
    [ProductesTotals] int NULL,
    [Magatzem] tinyint NULL,
    [CaixaId] smallint NULL,
    [ProducteId_1] smallint NULL,
    [ProducteId_2] smallint NULL,
    [ProducteId_3] smallint NULL,
    [ProducteId_4] smallint NULL,
    [CaixesTotals] int NULL,
    [CaixesTotals_1] int NULL,
    [CaixesTotals_2] int NULL,
    [CaixesTotals_3] int NULL,
    [CaixesTotals_4] int NULL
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
