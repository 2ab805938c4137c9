-- Taules pròpies d'una màquina de tipus Paletitzador (CFG_Maquines.Tipus 1), a la base de dades de la fàbrica.
-- La variable Nom és el nom de la màquina (CFG_Maquines.Nom, o el que en fa el codi per a una submàquina),
-- que dona nom a les seves taules: [$(Nom)], [$(Nom)_Cadencies].
-- Les vies, robots, entrades, sortides, apiladors i giradors del paletitzador són a CFG_SubMaquines i tenen
-- les seves pròpies taules (Robot.sql, Entrada.sql...). Els textos d'InfoId i AlarmaId són a Info_MXP_Info i Info_MXP_Alarmes.
-- S'executa un cop per màquina, per exemple: sqlcmd -S 127.0.0.1,14330 -d Fabrica1 -v Nom="Paletitzador1" -i Maquines/Paletitzador.sql

-- Un registre per estat de la màquina (EstatId: Info_Estats). MosaicV_1..4: mosaic de cada robot; PaletsTotals: comptador de palets
CREATE TABLE [$(Nom)] (
    [Inici] datetime NOT NULL PRIMARY KEY,
    [Duracio] time NOT NULL,
    [Final] datetime NOT NULL,
    [EstatId] tinyint NOT NULL,
    [InfoId] smallint NOT NULL,
    [AlarmaId] smallint NOT NULL,
    [MosaicV_1] smallint NOT NULL,
    [MosaicV_2] smallint NOT NULL,
    [MosaicV_3] smallint NOT NULL,
    [MosaicV_4] smallint NOT NULL,
    [PaletsTotals] int NOT NULL,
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
