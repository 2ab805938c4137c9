-- Taules pròpies d'una màquina de tipus Girador (CFG_SubMaquines.Tipus 1005), a la base de dades de la fàbrica.
-- La variable Nom és el nom de la màquina (CFG_Maquines.Nom, o el que en fa el codi per a una submàquina),
-- que dona nom a les seves taules: [$(Nom)], [$(Nom)_Cadencies].
-- Submàquina d'un paletitzador (CFG_SubMaquines): Nom és <paletitzador>_<via>_<submàquina>.
-- Els textos d'InfoId i AlarmaId són a Info_Giradors_Info i Info_Giradors_Alarmes.
-- S'executa un cop per màquina, per exemple: sqlcmd -S 127.0.0.1,14330 -d Fabrica1 -v Nom="Paletitzador1_Via1_Girador1" -i Maquines/Girador.sql

-- Un registre per estat de la màquina (EstatId: Info_Estats). CaixesTotals: comptador de caixes; ProducteId: codi del producte
CREATE TABLE [$(Nom)] (
    [Inici] datetime NOT NULL PRIMARY KEY,
    [Duracio] time NOT NULL,
    [Final] datetime NOT NULL,
    [EstatId] tinyint NOT NULL,
    [InfoId] smallint NOT NULL,
    [AlarmaId] smallint NOT NULL,
    [CaixesTotals] int NOT NULL,
    [ProducteId] smallint NULL,
    [Cadencia] float NULL,
    [Magatzem] tinyint NULL,
    [EnllacVideo] nvarchar(255) NULL,
    [ProducteId_1] smallint NULL,
    [ProducteId_2] smallint NULL,
    [ProducteId_3] smallint NULL,
    [ProducteId_4] smallint NULL
);
GO

-- Cadència de la màquina a cada instant
CREATE TABLE [$(Nom)_Cadencies] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Inici] datetime NOT NULL,
    [Cadencia] float NULL
);
GO
