-- Base de dades d'usuaris: la que indica la cadena de connexió ConnexioUsuaris del Web.config
-- (Constants.CONNECTION_USUARIS).
-- Usuaris, fàbriques a les quals té accés cada usuari (Fabriques.ConnexioBd és la cadena de connexió
-- a la base de dades de la fàbrica, creada amb Fabrica.sql) i tipus de màquina.
-- S'executa sobre una base de dades buida, per exemple: sqlcmd -S 127.0.0.1,14330 -d IoT_Usuaris -f 65001 -i Usuaris.sql
-- No fa servir variables. Desat en UTF-8.

CREATE TABLE [AspNetUsers] (
    [Id] nvarchar(128) NOT NULL PRIMARY KEY,
    [Email] nvarchar(256) NULL,
    [UserName] nvarchar(256) NOT NULL,
    -- Idioma de l'usuari: ca, es o en (nom de les columnes de traducció)
    [Language] nvarchar(10) NOT NULL
);
GO

CREATE TABLE [Fabriques] (
    [Id] int NOT NULL PRIMARY KEY,
    [Nom] nvarchar(100) NOT NULL,
    -- Cadena de connexió a la base de dades de la fàbrica (Data Source=...;Initial Catalog=...;...)
    [ConnexioBd] nvarchar(500) NOT NULL,
    [Multilinia] bit NOT NULL,
    [Continent] nvarchar(50) NOT NULL,
    [X] int NULL,
    [Y] int NULL
);
GO

CREATE TABLE [UsuarisFabriques] (
    [UserId] nvarchar(128) NOT NULL,
    [FabricaId] int NOT NULL,
    PRIMARY KEY ([UserId], [FabricaId])
);
GO

-- Tipus de màquina. Nom és el nom del controlador de la màquina (/{Nom}/{Nom}BaseView) i el
-- TipusMaquina de les classes de màquina. Els Id són els que fa servir el codi a CFG_Maquines.Tipus
-- i CFG_SubMaquines.Tipus (1 Paletitzador, 2 Apilador, 3 Entrada, 4 Sortida, 5 Robot, 10 Agrupador,
-- 1005 Girador, 1007 Strapex, 1008 Alimentacio, 1010 Via).
-- CapacitatProductiva: productes per minut que pot fer el tipus de màquina (càlcul del rendiment de l'OEE).
CREATE TABLE [Tipus_Maquines] (
    [Id] int NOT NULL PRIMARY KEY,
    [Nom] nvarchar(50) NOT NULL,
    [ca] nvarchar(100) NULL,
    [es] nvarchar(100) NULL,
    [en] nvarchar(100) NULL,
    [CapacitatProductiva] int NULL
);
GO

INSERT INTO [Tipus_Maquines] ([Id], [Nom], [ca], [es], [en]) VALUES (1, 'Paletitzador', 'Paletitzador', 'Paletizador', 'Palletizer');
INSERT INTO [Tipus_Maquines] ([Id], [Nom], [ca], [es], [en]) VALUES (2, 'Apilador', 'Apilador', 'Apilador', 'Stacker');
INSERT INTO [Tipus_Maquines] ([Id], [Nom], [ca], [es], [en]) VALUES (3, 'Entrada', 'Entrada', 'Entrada', 'Infeed');
INSERT INTO [Tipus_Maquines] ([Id], [Nom], [ca], [es], [en]) VALUES (4, 'Sortida', 'Sortida', 'Salida', 'Outfeed');
INSERT INTO [Tipus_Maquines] ([Id], [Nom], [ca], [es], [en]) VALUES (5, 'Robot', 'Robot', 'Robot', 'Robot');
INSERT INTO [Tipus_Maquines] ([Id], [Nom], [ca], [es], [en]) VALUES (6, 'Formadora', 'Formadora', 'Formadora', 'Case erector');
INSERT INTO [Tipus_Maquines] ([Id], [Nom], [ca], [es], [en]) VALUES (7, 'Tancadora', 'Tancadora', 'Cerradora', 'Case sealer');
INSERT INTO [Tipus_Maquines] ([Id], [Nom], [ca], [es], [en]) VALUES (8, 'Tapador', 'Tapador', 'Tapadora', 'Lid placer');
INSERT INTO [Tipus_Maquines] ([Id], [Nom], [ca], [es], [en]) VALUES (9, 'Transfer', 'Transfer', 'Transfer', 'Transfer');
INSERT INTO [Tipus_Maquines] ([Id], [Nom], [ca], [es], [en]) VALUES (10, 'Agrupador', 'Agrupador', 'Agrupador', 'Grouper');
INSERT INTO [Tipus_Maquines] ([Id], [Nom], [ca], [es], [en]) VALUES (11, 'Aranya', 'Aranya', 'Araña', 'Spider robot');
INSERT INTO [Tipus_Maquines] ([Id], [Nom], [ca], [es], [en]) VALUES (12, 'RobotPiP', 'Robot pick and place', 'Robot pick and place', 'Pick and place robot');
INSERT INTO [Tipus_Maquines] ([Id], [Nom], [ca], [es], [en]) VALUES (13, 'Bases', 'Bases', 'Bases', 'Bases');
INSERT INTO [Tipus_Maquines] ([Id], [Nom], [ca], [es], [en]) VALUES (1001, 'Linia', 'Línia', 'Línea', 'Line');
INSERT INTO [Tipus_Maquines] ([Id], [Nom], [ca], [es], [en]) VALUES (1002, 'LiniaGeneral', 'Línia general', 'Línea general', 'General line');
INSERT INTO [Tipus_Maquines] ([Id], [Nom], [ca], [es], [en]) VALUES (1005, 'Girador', 'Girador', 'Girador', 'Turner');
INSERT INTO [Tipus_Maquines] ([Id], [Nom], [ca], [es], [en]) VALUES (1007, 'Strapex', 'Strapex', 'Strapex', 'Strapex');
INSERT INTO [Tipus_Maquines] ([Id], [Nom], [ca], [es], [en]) VALUES (1008, 'Alimentacio', 'Alimentació', 'Alimentación', 'Feeder');
INSERT INTO [Tipus_Maquines] ([Id], [Nom], [ca], [es], [en]) VALUES (1010, 'Via', 'Via', 'Vía', 'Lane');
GO
