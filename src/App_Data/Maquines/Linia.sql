-- Taules pròpies d'una màquina de tipus Linia (CFG_Maquines.Tipus 1001), a la base de dades de la fàbrica.
-- La variable Nom és el nom de la màquina (CFG_Maquines.Nom, o el que en fa el codi per a una submàquina),
-- que dona nom a les seves taules: [$(Nom)], [$(Nom)_Cadencies].
-- Les alimentacions (Tipus 1008) i strapex (Tipus 1007) de la línia són a CFG_SubMaquines (MaquinaPare) i tenen
-- les seves pròpies taules (Alimentacio.sql, Strapex.sql) amb Nom <línia>_<submàquina>.
-- Els textos d'InfoId i AlarmaId són a Info_Linies_Info i Info_Linies_Alarmes.
-- S'executa un cop per màquina, per exemple: sqlcmd -S 127.0.0.1,14330 -d Fabrica1 -v Nom="Linia1" -i Maquines/Linia.sql

-- Un registre per estat de la màquina (EstatId: Info_Estats). CaixesTotals: comptador de caixes
CREATE TABLE [$(Nom)] (
    [Inici] datetime NOT NULL PRIMARY KEY,
    [Duracio] time NOT NULL,
    [Final] datetime NOT NULL,
    [EstatId] tinyint NOT NULL,
    [InfoId] smallint NOT NULL,
    [AlarmaId] smallint NOT NULL,
    [CaixesTotals] int NOT NULL,
    [Conveyor_Status] int NULL,
    [ProductesActuals] int NOT NULL DEFAULT (0),
    [ProducteId] smallint NULL,
    [ProductesTotals] int NULL,
    [RebuigTotal] int NULL
);
GO

-- Cadència de la màquina a cada instant
CREATE TABLE [$(Nom)_Cadencies] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Inici] datetime NOT NULL,
    [Cadencia] float NULL
);
GO
