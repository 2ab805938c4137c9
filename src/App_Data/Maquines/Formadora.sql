-- Taules pròpies d'una màquina de tipus Formadora (CFG_Maquines.Tipus 6), a la base de dades de la fàbrica.
-- La variable Nom és el nom de la màquina (CFG_Maquines.Nom, o el que en fa el codi per a una submàquina),
-- que dona nom a les seves taules: [$(Nom)], [$(Nom)_Cadencies], [Info_$(Nom)_Info], [Info_$(Nom)_Alarmes], [Info_$(Nom)_Productes].
-- Els textos d'InfoId i AlarmaId són a Info_Formadores_Info i Info_Formadores_Alarmes; l'informe PDF de l'API
-- (ObtenirInfoMaquinaCorreus) fa servir els de la màquina (Info_$(Nom)_Info i Info_$(Nom)_Alarmes).
-- S'executa un cop per màquina, per exemple: sqlcmd -S 127.0.0.1,14330 -d Fabrica1 -v Nom="Formadora1" -i Maquines/Formadora.sql

-- Un registre per estat de la màquina (EstatId: Info_Estats). Magatzem: magatzem de caixes (1..CFG_Maquines.Magatzems); CaixaId: codi de la caixa (producte)
CREATE TABLE [$(Nom)] (
    [Inici] datetime NOT NULL PRIMARY KEY,
    [Duracio] time NOT NULL,
    [Final] datetime NOT NULL,
    [EstatId] tinyint NOT NULL,
    [InfoId] smallint NOT NULL,
    [AlarmaId] smallint NOT NULL,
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

-- Nom de cada producte (Id és el codi de producte de les taules d'estats)
CREATE TABLE [Info_$(Nom)_Productes] (
    [Id] int NOT NULL PRIMARY KEY,
    [nom] nvarchar(100) NOT NULL,
    [Inici] datetime NULL
);
GO
