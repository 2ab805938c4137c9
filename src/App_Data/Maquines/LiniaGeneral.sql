-- Taules pròpies d'una màquina de tipus LiniaGeneral (CFG_Maquines.Tipus 1002), a la base de dades de la fàbrica.
-- La variable Nom és el nom de la màquina (CFG_Maquines.Nom, o el que en fa el codi per a una submàquina),
-- que dona nom a les seves taules: [$(Nom)].
-- Les alimentacions (Tipus 1008) i strapex (Tipus 1007) de la línia són a CFG_SubMaquines (MaquinaPare) i tenen
-- les seves pròpies taules (Alimentacio.sql, Strapex.sql) amb Nom <línia>_<submàquina>.
-- S'executa un cop per màquina, per exemple: sqlcmd -S 127.0.0.1,14330 -d Fabrica1 -v Nom="LiniaGeneral1" -i Maquines/LiniaGeneral.sql

-- Un registre per estat de la màquina (EstatId: Info_Estats)
CREATE TABLE [$(Nom)] (
    [Inici] datetime NOT NULL PRIMARY KEY,
    [Duracio] time NOT NULL,
    [Final] datetime NOT NULL,
    [EstatId] tinyint NOT NULL,
    [InfoId] smallint NOT NULL,
    [RebuigId] smallint NOT NULL,
    [AlarmaId] smallint NOT NULL,
    [WarningId] smallint NOT NULL,
    [CaixesTotals] int NOT NULL,
    [RebuigTotal] int NOT NULL,
    [Cadencia] float NULL,
    [Magatzem] tinyint NULL,
    [EnllacVideo] nvarchar(255) NULL,
    [ProducteId_1] smallint NULL,
    [ProducteId_2] smallint NULL,
    [ProducteId_3] smallint NULL,
    [ProducteId_4] smallint NULL
);
GO
