-- Taules pròpies d'una màquina de tipus Bases (CFG_Maquines.Tipus 13, màquina amb visió artificial), a la base de dades de la fàbrica.
-- La variable Nom és el nom de la màquina (CFG_Maquines.Nom, o el que en fa el codi per a una submàquina),
-- que dona nom a les seves taules: [$(Nom)], [$(Nom)_Cadencies], [Info_$(Nom)_EstatsMaquina], [Info_$(Nom)_EstatsVisio], [Info_$(Nom)_EstatsRebutjador], [Info_$(Nom)_Errors], [Info_$(Nom)_Projectes].
-- S'executa un cop per màquina, per exemple: sqlcmd -S 127.0.0.1,14330 -d Fabrica1 -v Nom="Bases1" -i Maquines/Bases.sql

-- Un registre per estat. EstatMaquina, EstatVisio i EstatRebutjador: Id de Info_$(Nom)_EstatsMaquina, _EstatsVisio i _EstatsRebutjador;
-- ProjecteId: Info_$(Nom)_Projectes; Producte_1..8: codi d'error de cada via (0 sense error)
CREATE TABLE [$(Nom)] (
    [Inici] datetime NOT NULL PRIMARY KEY,
    [Duracio] time NOT NULL,
    [Final] datetime NOT NULL,
    [EstatVisio] tinyint NOT NULL,
    [EstatRebutjador] tinyint NOT NULL,
    [EstatMaquina] tinyint NOT NULL,
    [Cadencia] float NOT NULL,
    [ProjecteId] smallint NULL,
    [ProductesTotals] int NOT NULL,
    [Producte_1] int NULL,
    [Producte_2] int NULL,
    [Producte_3] int NULL,
    [Producte_4] int NULL,
    [Producte_5] int NULL,
    [Producte_6] int NULL,
    [Producte_7] int NULL,
    [Producte_8] int NULL,
    [ProducteId_1] int NULL,
    [ProducteId_2] int NULL,
    [ProducteId_3] int NULL,
    [ProducteId_4] int NULL,
    [ProducteId_5] int NULL,
    [ProducteId_6] int NULL,
    [ProducteId_7] int NULL,
    [ProducteId_8] int NULL
);
GO

-- Cadència de la màquina a cada instant
CREATE TABLE [$(Nom)_Cadencies] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Inici] datetime NOT NULL,
    [Cadencia] float NULL
);
GO

-- Estats de la màquina
CREATE TABLE [Info_$(Nom)_EstatsMaquina] (
    [Id] int NOT NULL PRIMARY KEY,
    [color] nvarchar(20) NOT NULL,
    [ca] nvarchar(100) NULL,
    [es] nvarchar(100) NULL,
    [en] nvarchar(100) NULL
);
GO

-- Estats de la visió
CREATE TABLE [Info_$(Nom)_EstatsVisio] (
    [Id] int NOT NULL PRIMARY KEY,
    [color] nvarchar(20) NOT NULL,
    [ca] nvarchar(100) NULL,
    [es] nvarchar(100) NULL,
    [en] nvarchar(100) NULL
);
GO

-- Estats del rebutjador
CREATE TABLE [Info_$(Nom)_EstatsRebutjador] (
    [Id] int NOT NULL PRIMARY KEY,
    [color] nvarchar(20) NOT NULL,
    [ca] nvarchar(100) NULL,
    [es] nvarchar(100) NULL,
    [en] nvarchar(100) NULL
);
GO

-- Text de cada error
CREATE TABLE [Info_$(Nom)_Errors] (
    [Id] int NOT NULL PRIMARY KEY,
    [ca] nvarchar(255) NULL,
    [es] nvarchar(255) NULL,
    [en] nvarchar(255) NULL
);
GO

-- Projectes (productes) de la màquina
CREATE TABLE [Info_$(Nom)_Projectes] (
    [Id] int NOT NULL PRIMARY KEY,
    [Nom] nvarchar(100) NULL,
    [Color] nvarchar(20) NULL
);
GO
