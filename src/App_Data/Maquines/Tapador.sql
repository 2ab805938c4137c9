-- Taules pròpies d'una màquina de tipus Tapador (CFG_Maquines.Tipus 8), a la base de dades de la fàbrica.
-- La variable Nom és el nom de la màquina (CFG_Maquines.Nom, o el que en fa el codi per a una submàquina),
-- que dona nom a les seves taules: [$(Nom)], [$(Nom)_Cadencies], [Info_$(Nom)_Productes].
-- Els textos d'InfoId i AlarmaId són a Info_Tapadors_Info i Info_Tapadors_Alarmes.
-- S'executa un cop per màquina, per exemple: sqlcmd -S 127.0.0.1,14330 -d Fabrica1 -v Nom="Tapador1" -i Maquines/Tapador.sql

-- Un registre per estat de la màquina (EstatId: Info_Estats). CaixesTotals: comptador de caixes; CaixaId: codi de la caixa (producte)
CREATE TABLE [$(Nom)] (
    [Inici] datetime NOT NULL PRIMARY KEY,
    [Duracio] time NOT NULL,
    [Final] datetime NOT NULL,
    [EstatId] tinyint NOT NULL,
    [InfoId] smallint NOT NULL,
    [AlarmaId] smallint NOT NULL,
    [CaixaId] smallint NULL,
    [CaixesTotals] int NULL,
    [ProducteId_1] smallint NULL,
    [ProducteId_2] smallint NULL
);
GO

-- Cadència de la màquina a cada instant
CREATE TABLE [$(Nom)_Cadencies] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Inici] datetime NOT NULL,
    [Cadencia] float NULL
);
GO

-- Nom de cada producte (Id és el codi de producte de les taules d'estats)
CREATE TABLE [Info_$(Nom)_Productes] (
    [Id] int NOT NULL PRIMARY KEY,
    [nom] nvarchar(100) NOT NULL,
    [Inici] datetime NULL
);
GO
