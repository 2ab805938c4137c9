-- Taules pròpies d'una màquina de tipus Aranya (CFG_Maquines.Tipus 11), a la base de dades de la fàbrica.
-- La variable Nom és el nom de la màquina (CFG_Maquines.Nom, o el que en fa el codi per a una submàquina),
-- que dona nom a les seves taules: [$(Nom)], [$(Nom)_Cadencies].
-- Una aranya amb submàquines (CFG_Maquines.Conjunt 1) té una taula per submàquina: Nom és <aranya>_<submàquina>.
-- Els textos d'InfoId i AlarmaId són a Info_Aranyes_Info i Info_Aranyes_Alarmes.
-- S'executa un cop per màquina, per exemple: sqlcmd -S 127.0.0.1,14330 -d Fabrica1 -v Nom="Aranya1" -i Maquines/Aranya.sql

-- Un registre per estat de la màquina (EstatId: Info_Estats). ProductesTotals i RebuigTotal: comptadors
CREATE TABLE [$(Nom)] (
    [Inici] datetime NOT NULL PRIMARY KEY,
    [Duracio] time NOT NULL,
    [Final] datetime NOT NULL,
    [EstatId] tinyint NOT NULL,
    [InfoId] smallint NOT NULL,
    [AlarmaId] smallint NOT NULL,
    [ProducteId] smallint NULL,
    [ProductesTotals] int NOT NULL,
    [RebuigTotal] int NOT NULL
);
GO

-- Cadència de la màquina a cada instant
CREATE TABLE [$(Nom)_Cadencies] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Inici] datetime NOT NULL,
    [Cadencia] float NULL
);
GO
