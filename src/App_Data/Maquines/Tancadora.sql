-- Taules pròpies d'una màquina de tipus Tancadora (CFG_Maquines.Tipus 7), a la base de dades de la fàbrica.
-- La variable Nom és el nom de la màquina (CFG_Maquines.Nom, o el que en fa el codi per a una submàquina),
-- que dona nom a les seves taules: [$(Nom)], [$(Nom)_Cadencies].
-- Els textos d'InfoId i AlarmaId són a Info_Tancadores_Info i Info_Tancadores_Alarmes.
-- S'executa un cop per màquina, per exemple: sqlcmd -S 127.0.0.1,14330 -d Fabrica1 -v Nom="Tancadora1" -i Maquines/Tancadora.sql

-- Un registre per estat de la màquina (EstatId: Info_Estats). CaixesTotals: comptador de caixes; CaixaId: codi de la caixa (producte)
CREATE TABLE [$(Nom)] (
    [Inici] datetime NOT NULL PRIMARY KEY,
    [Duracio] time NOT NULL,
    [Final] datetime NOT NULL,
    [EstatId] tinyint NOT NULL,
    [InfoId] smallint NOT NULL,
    [AlarmaId] smallint NOT NULL,
    [CaixesTotals] int NOT NULL,
    [CaixaId] smallint NULL,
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
