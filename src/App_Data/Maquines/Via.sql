-- Taula pròpia d'una via d'un paletitzador (CFG_SubMaquines.Tipus 1010), a la base de dades de la fàbrica.
-- La variable Nom és <paletitzador>_<via>: el codi en llegeix l'interval de dades (Maquina.ObtenirIntervalDB) en fer-ne el PDF.
-- S'executa un cop per via, per exemple: sqlcmd -S 127.0.0.1,14330 -d Fabrica1 -v Nom="Paletitzador1_Via1" -i Maquines/Via.sql

CREATE TABLE [$(Nom)] (
    [Inici] datetime NOT NULL PRIMARY KEY,
    [Final] datetime NOT NULL
);
GO
