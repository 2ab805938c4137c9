-- Base de dades d'una fàbrica: la que indica Fabriques.ConnexioBd a la base de dades d'usuaris.
-- Configuració de la fàbrica (línies, màquines, submàquines, botons del sinòptic, torns, festius,
-- horari de producció, correus), els estats de màquina (Info_Estats), els idiomes (CI_Idioma) i els
-- textos d'estats i alarmes que comparteixen totes les màquines d'un mateix tipus (Info_<Tipus>_Info i
-- Info_<Tipus>_Alarmes). Les taules pròpies de cada màquina es creen després amb Maquines/<Tipus>.sql.
-- S'executa sobre una base de dades buida, per exemple: sqlcmd -S 127.0.0.1,14330 -d Fabrica1 -f 65001 -i Fabrica.sql
-- No fa servir variables. Desat en UTF-8.

-- Línies de producció. IpAxxon: adreça (i port) del servidor de càmeres Axxon de la línia.
CREATE TABLE [CFG_Linies] (
    [Id] int NOT NULL PRIMARY KEY,
    [Nom] nvarchar(100) NOT NULL,
    [IpAxxon] nvarchar(100) NULL,
    [NomServidorAxxon] nvarchar(100) NULL
);
GO

-- Màquines de cada línia. Nom és també el nom de les taules pròpies de la màquina.
-- Tipus: Tipus_Maquines.Id de la base de dades d'usuaris. Conjunt: màquina amb submàquines (vista Parent).
-- Magatzems: nombre de magatzems. Cameres: càmeres Axxon separades per ';'. ca, es, en: nom traduït.
CREATE TABLE [CFG_Maquines] (
    [Id] int NOT NULL PRIMARY KEY,
    [Nom] nvarchar(100) NOT NULL,
    [Linia] int NOT NULL,
    [Tipus] int NOT NULL,
    [Conjunt] bit NOT NULL,
    [Magatzems] int NULL,
    [Cameres] nvarchar(255) NULL,
    [ca] nvarchar(100) NULL,
    [es] nvarchar(100) NULL,
    [en] nvarchar(100) NULL
);
GO

-- Submàquines. MaquinaPare: CFG_Maquines.Id de la màquina a la qual pertanyen.
-- MaquinaMXP: CFG_Maquines.Id del paletitzador (vies, robots, entrades, sortides, apiladors i giradors d'un paletitzador).
-- MaquinaVia: CFG_SubMaquines.Id de la via (Tipus 1010) on és la submàquina.
CREATE TABLE [CFG_SubMaquines] (
    [Id] int NOT NULL PRIMARY KEY,
    [Nom] nvarchar(100) NOT NULL,
    [Tipus] int NOT NULL,
    [MaquinaPare] int NOT NULL,
    [MaquinaMXP] int NULL,
    [MaquinaVia] int NULL,
    [Cameres] nvarchar(255) NULL,
    [ca] nvarchar(100) NULL,
    [es] nvarchar(100) NULL,
    [en] nvarchar(100) NULL
);
GO

-- Posició del botó de cada màquina al sinòptic de la línia
CREATE TABLE [CFG_Botons] (
    [Maquina] nvarchar(100) NOT NULL PRIMARY KEY,
    [X] int NULL,
    [Y] int NULL
);
GO

CREATE TABLE [CFG_Torns] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Nom] nvarchar(100) NOT NULL,
    [Inici] time NOT NULL,
    [Final] time NOT NULL,
    [Dilluns] bit NOT NULL,
    [Dimarts] bit NOT NULL,
    [Dimecres] bit NOT NULL,
    [Dijous] bit NOT NULL,
    [Divendres] bit NOT NULL,
    [Dissabte] bit NOT NULL,
    [Diumenge] bit NOT NULL
);
GO

CREATE TABLE [CFG_Festius] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Data] datetime NOT NULL
);
GO

CREATE TABLE [CFG_HorariProduccio] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Nom] nvarchar(100) NOT NULL,
    [Inici] time NOT NULL,
    [Final] time NOT NULL,
    [IntervalInici] datetime NULL,
    [IntervalFinal] datetime NULL,
    [Dilluns] bit NOT NULL,
    [Dimarts] bit NOT NULL,
    [Dimecres] bit NOT NULL,
    [Dijous] bit NOT NULL,
    [Divendres] bit NOT NULL,
    [Dissabte] bit NOT NULL,
    [Diumenge] bit NOT NULL
);
GO

-- Informes per correu. Nom: nom de la màquina (CFG_Maquines.Nom). Enviament: segons minuts hores ? * dies *.
-- Idioma: ca, es o en.
CREATE TABLE [CI_Correus] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Nom] nvarchar(100) NOT NULL,
    [IniciInforme] time NOT NULL,
    [FinalInforme] time NOT NULL,
    [Enviament] nvarchar(100) NOT NULL,
    [CorreuReceptor] nvarchar(256) NOT NULL,
    [Idioma] nvarchar(10) NOT NULL
);
GO

-- Idiomes dels informes per correu. Nom: codi de l'idioma; ca, es, en: nom de l'idioma traduït.
CREATE TABLE [CI_Idioma] (
    [Id] int NOT NULL PRIMARY KEY,
    [Nom] nvarchar(10) NOT NULL,
    [ca] nvarchar(50) NOT NULL,
    [es] nvarchar(50) NOT NULL,
    [en] nvarchar(50) NOT NULL
);

INSERT INTO [CI_Idioma] ([Id], [Nom], [ca], [es], [en]) VALUES (1, 'ca', 'Català', 'Catalán', 'Catalan');
INSERT INTO [CI_Idioma] ([Id], [Nom], [ca], [es], [en]) VALUES (2, 'es', 'Castellà', 'Castellano', 'Spanish');
INSERT INTO [CI_Idioma] ([Id], [Nom], [ca], [es], [en]) VALUES (3, 'en', 'Anglès', 'Inglés', 'English');
GO

-- Avís al servei de correus que la llista de correus ha canviat (fila Id 1)
CREATE TABLE [ActualitzarServei] (
    [Id] int NOT NULL PRIMARY KEY,
    [Actualitzar] bit NOT NULL
);

INSERT INTO [ActualitzarServei] ([Id], [Actualitzar]) VALUES (1, 0);
GO

-- Estats de màquina (EstatId de les taules de les màquines), amb el color i el nom en cada idioma
CREATE TABLE [Info_Estats] (
    [Id] int NOT NULL PRIMARY KEY,
    [color] nvarchar(20) NOT NULL,
    [ca] nvarchar(100) NULL,
    [es] nvarchar(100) NULL,
    [en] nvarchar(100) NULL
);

INSERT INTO [Info_Estats] ([Id], [color], [ca], [es], [en]) VALUES (0, '#95a5a6', 'Desconegut', 'Desconocido', 'Unknown');
INSERT INTO [Info_Estats] ([Id], [color], [ca], [es], [en]) VALUES (1, '#f1c40f', 'Esperant', 'Esperando', 'Waiting');
INSERT INTO [Info_Estats] ([Id], [color], [ca], [es], [en]) VALUES (2, '#e74c3c', 'Aturat', 'Parado', 'Stopped');
INSERT INTO [Info_Estats] ([Id], [color], [ca], [es], [en]) VALUES (3, '#e67e22', 'Restablint', 'Restableciendo', 'Resetting');
INSERT INTO [Info_Estats] ([Id], [color], [ca], [es], [en]) VALUES (4, '#2ecc71', 'Funcionament', 'Funcionamiento', 'Running');
INSERT INTO [Info_Estats] ([Id], [color], [ca], [es], [en]) VALUES (5, '#3498db', 'Canvi de format', 'Cambio de formato', 'Format change');
INSERT INTO [Info_Estats] ([Id], [color], [ca], [es], [en]) VALUES (6, '#9b59b6', 'Interromput', 'Interrumpido', 'Interrupted');
INSERT INTO [Info_Estats] ([Id], [color], [ca], [es], [en]) VALUES (7, '#34495e', 'Retingut', 'Retenido', 'Held');
GO

-- Textos compartits per tipus de màquina. Info_<Tipus>_Info: descripció de cada InfoId dels estats.
-- Info_<Tipus>_Alarmes: text (ca, es, en) i grup (grup_ca, grup_es, grup_en) de cada AlarmaId.
-- <Tipus>: MXP (Paletitzador), Robots, Entrades, Sortides, Apiladors, Giradors, Aranyes, Linies,
-- Formadores, Tancadores, Tapadors, Agrupadors i Transfers.

CREATE TABLE [Info_MXP_Info] (
    [Id] int NOT NULL PRIMARY KEY,
    [ca] nvarchar(255) NULL,
    [es] nvarchar(255) NULL,
    [en] nvarchar(255) NULL
);

CREATE TABLE [Info_MXP_Alarmes] (
    [Id] int NOT NULL PRIMARY KEY,
    [grup_ca] nvarchar(100) NULL,
    [grup_es] nvarchar(100) NULL,
    [grup_en] nvarchar(100) NULL,
    [ca] nvarchar(255) NULL,
    [es] nvarchar(255) NULL,
    [en] nvarchar(255) NULL
);
GO

CREATE TABLE [Info_Robots_Info] (
    [Id] int NOT NULL PRIMARY KEY,
    [ca] nvarchar(255) NULL,
    [es] nvarchar(255) NULL,
    [en] nvarchar(255) NULL
);

CREATE TABLE [Info_Robots_Alarmes] (
    [Id] int NOT NULL PRIMARY KEY,
    [grup_ca] nvarchar(100) NULL,
    [grup_es] nvarchar(100) NULL,
    [grup_en] nvarchar(100) NULL,
    [ca] nvarchar(255) NULL,
    [es] nvarchar(255) NULL,
    [en] nvarchar(255) NULL
);
GO

CREATE TABLE [Info_Entrades_Info] (
    [Id] int NOT NULL PRIMARY KEY,
    [ca] nvarchar(255) NULL,
    [es] nvarchar(255) NULL,
    [en] nvarchar(255) NULL
);

CREATE TABLE [Info_Entrades_Alarmes] (
    [Id] int NOT NULL PRIMARY KEY,
    [grup_ca] nvarchar(100) NULL,
    [grup_es] nvarchar(100) NULL,
    [grup_en] nvarchar(100) NULL,
    [ca] nvarchar(255) NULL,
    [es] nvarchar(255) NULL,
    [en] nvarchar(255) NULL
);
GO

CREATE TABLE [Info_Sortides_Info] (
    [Id] int NOT NULL PRIMARY KEY,
    [ca] nvarchar(255) NULL,
    [es] nvarchar(255) NULL,
    [en] nvarchar(255) NULL
);

CREATE TABLE [Info_Sortides_Alarmes] (
    [Id] int NOT NULL PRIMARY KEY,
    [grup_ca] nvarchar(100) NULL,
    [grup_es] nvarchar(100) NULL,
    [grup_en] nvarchar(100) NULL,
    [ca] nvarchar(255) NULL,
    [es] nvarchar(255) NULL,
    [en] nvarchar(255) NULL
);
GO

CREATE TABLE [Info_Apiladors_Info] (
    [Id] int NOT NULL PRIMARY KEY,
    [ca] nvarchar(255) NULL,
    [es] nvarchar(255) NULL,
    [en] nvarchar(255) NULL
);

CREATE TABLE [Info_Apiladors_Alarmes] (
    [Id] int NOT NULL PRIMARY KEY,
    [grup_ca] nvarchar(100) NULL,
    [grup_es] nvarchar(100) NULL,
    [grup_en] nvarchar(100) NULL,
    [ca] nvarchar(255) NULL,
    [es] nvarchar(255) NULL,
    [en] nvarchar(255) NULL
);
GO

CREATE TABLE [Info_Giradors_Info] (
    [Id] int NOT NULL PRIMARY KEY,
    [ca] nvarchar(255) NULL,
    [es] nvarchar(255) NULL,
    [en] nvarchar(255) NULL
);

CREATE TABLE [Info_Giradors_Alarmes] (
    [Id] int NOT NULL PRIMARY KEY,
    [grup_ca] nvarchar(100) NULL,
    [grup_es] nvarchar(100) NULL,
    [grup_en] nvarchar(100) NULL,
    [ca] nvarchar(255) NULL,
    [es] nvarchar(255) NULL,
    [en] nvarchar(255) NULL
);
GO

CREATE TABLE [Info_Aranyes_Info] (
    [Id] int NOT NULL PRIMARY KEY,
    [ca] nvarchar(255) NULL,
    [es] nvarchar(255) NULL,
    [en] nvarchar(255) NULL
);

CREATE TABLE [Info_Aranyes_Alarmes] (
    [Id] int NOT NULL PRIMARY KEY,
    [grup_ca] nvarchar(100) NULL,
    [grup_es] nvarchar(100) NULL,
    [grup_en] nvarchar(100) NULL,
    [ca] nvarchar(255) NULL,
    [es] nvarchar(255) NULL,
    [en] nvarchar(255) NULL
);
GO

CREATE TABLE [Info_Linies_Info] (
    [Id] int NOT NULL PRIMARY KEY,
    [ca] nvarchar(255) NULL,
    [es] nvarchar(255) NULL,
    [en] nvarchar(255) NULL
);

CREATE TABLE [Info_Linies_Alarmes] (
    [Id] int NOT NULL PRIMARY KEY,
    [grup_ca] nvarchar(100) NULL,
    [grup_es] nvarchar(100) NULL,
    [grup_en] nvarchar(100) NULL,
    [ca] nvarchar(255) NULL,
    [es] nvarchar(255) NULL,
    [en] nvarchar(255) NULL
);
GO

CREATE TABLE [Info_Formadores_Info] (
    [Id] int NOT NULL PRIMARY KEY,
    [ca] nvarchar(255) NULL,
    [es] nvarchar(255) NULL,
    [en] nvarchar(255) NULL
);

CREATE TABLE [Info_Formadores_Alarmes] (
    [Id] int NOT NULL PRIMARY KEY,
    [grup_ca] nvarchar(100) NULL,
    [grup_es] nvarchar(100) NULL,
    [grup_en] nvarchar(100) NULL,
    [ca] nvarchar(255) NULL,
    [es] nvarchar(255) NULL,
    [en] nvarchar(255) NULL
);
GO

CREATE TABLE [Info_Tancadores_Info] (
    [Id] int NOT NULL PRIMARY KEY,
    [ca] nvarchar(255) NULL,
    [es] nvarchar(255) NULL,
    [en] nvarchar(255) NULL
);

CREATE TABLE [Info_Tancadores_Alarmes] (
    [Id] int NOT NULL PRIMARY KEY,
    [grup_ca] nvarchar(100) NULL,
    [grup_es] nvarchar(100) NULL,
    [grup_en] nvarchar(100) NULL,
    [ca] nvarchar(255) NULL,
    [es] nvarchar(255) NULL,
    [en] nvarchar(255) NULL
);
GO

CREATE TABLE [Info_Tapadors_Info] (
    [Id] int NOT NULL PRIMARY KEY,
    [ca] nvarchar(255) NULL,
    [es] nvarchar(255) NULL,
    [en] nvarchar(255) NULL
);

CREATE TABLE [Info_Tapadors_Alarmes] (
    [Id] int NOT NULL PRIMARY KEY,
    [grup_ca] nvarchar(100) NULL,
    [grup_es] nvarchar(100) NULL,
    [grup_en] nvarchar(100) NULL,
    [ca] nvarchar(255) NULL,
    [es] nvarchar(255) NULL,
    [en] nvarchar(255) NULL
);
GO

CREATE TABLE [Info_Agrupadors_Info] (
    [Id] int NOT NULL PRIMARY KEY,
    [ca] nvarchar(255) NULL,
    [es] nvarchar(255) NULL,
    [en] nvarchar(255) NULL
);

CREATE TABLE [Info_Agrupadors_Alarmes] (
    [Id] int NOT NULL PRIMARY KEY,
    [grup_ca] nvarchar(100) NULL,
    [grup_es] nvarchar(100) NULL,
    [grup_en] nvarchar(100) NULL,
    [ca] nvarchar(255) NULL,
    [es] nvarchar(255) NULL,
    [en] nvarchar(255) NULL
);
GO

CREATE TABLE [Info_Transfers_Info] (
    [Id] int NOT NULL PRIMARY KEY,
    [ca] nvarchar(255) NULL,
    [es] nvarchar(255) NULL,
    [en] nvarchar(255) NULL
);

CREATE TABLE [Info_Transfers_Alarmes] (
    [Id] int NOT NULL PRIMARY KEY,
    [grup_ca] nvarchar(100) NULL,
    [grup_es] nvarchar(100) NULL,
    [grup_en] nvarchar(100) NULL,
    [ca] nvarchar(255) NULL,
    [es] nvarchar(255) NULL,
    [en] nvarchar(255) NULL
);
GO
