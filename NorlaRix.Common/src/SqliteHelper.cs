/*
 * Creates the local database schema: tables of music and background files keyed by unique relative
 * path, note sets, beatmaps linked to a note set, and scores linked to a beatmap. Every statement
 * only creates tables that are missing, so running it on an existing database leaves existing
 * tables, their columns and their rows unchanged.
 */
using Microsoft.Data.Sqlite;

namespace NorlaRix.Common;

public static class SqliteHelper
{
    public static void CreateDatabase(SqliteConnection connection)
    {
        // Opens and closes the connection around the command.
        connection.Open();
        var createCommand = connection.CreateCommand();
        // All five statements share one command text and run in a single ExecuteNonQuery call.
        // Each hash column is both UNIQUE and the primary key, and all change and take times are
        // stored as TEXT.
        createCommand.CommandText =
        @"
        CREATE TABLE IF NOT EXISTS ""Music"" (
            ""RelativePath"" TEXT NOT NULL UNIQUE,
            ""FileType"" TEXT NOT NULL,
            ""ChangedAt"" TEXT NOT NULL
        );
        CREATE TABLE IF NOT EXISTS ""Background"" (
            ""RelativePath"" TEXT NOT NULL UNIQUE,
            ""FileType"" TEXT NOT NULL,
            ""ChangedAt"" TEXT NOT NULL
        );
        CREATE TABLE IF NOT EXISTS ""NoteSets"" (
            ""HashId""	TEXT NOT NULL UNIQUE,
            ""ChangedAt""	TEXT NOT NULL,
            ""Title""	TEXT NOT NULL,
            ""Artist""	TEXT NOT NULL,
            ""FleshedOut""	INTEGER NOT NULL,
            PRIMARY KEY(""HashId"")
        );
        CREATE TABLE IF NOT EXISTS ""Beatmaps"" (
            ""HashId""	TEXT NOT NULL UNIQUE,
            ""NoteSetHash""	TEXT NOT NULL,
            ""ChangedAt""	TEXT NOT NULL,
            ""Mapper""	TEXT NOT NULL,
            ""Difficulty""	TEXT NOT NULL,
            ""AudioFileName""	TEXT NOT NULL,
            ""BackgroundFileName""	TEXT NOT NULL,
            ""AudioPreviewTime""	INTEGER NOT NULL,
            ""KeyCount""	INTEGER NOT NULL,
            ""NoteCount"" INTEGER NOT NULL,
            FOREIGN KEY(""NoteSetHash"") REFERENCES ""NoteSets""(""HashId""),
            PRIMARY KEY(""HashId"")
        );
        CREATE TABLE IF NOT EXISTS ""Scores"" (
            ""HashId""	TEXT NOT NULL UNIQUE,
            ""Taker"" TEXT NOT NULL,
            ""BeatmapHash""	TEXT NOT NULL,
            ""ChangedAt""	TEXT NOT NULL,
            ""TakenAt""	TEXT NOT NULL,
            ""CharacterName""	TEXT NOT NULL,
            ""MistakesPositive""	INTEGER NOT NULL,
            ""MistakesNegative""	INTEGER NOT NULL,
            ""Score""	INTEGER NOT NULL,
            FOREIGN KEY(""BeatmapHash"") REFERENCES ""Beatmaps""(""HashId""),
            PRIMARY KEY(""HashId"")
        );
        ";
        createCommand.ExecuteNonQuery();
        connection.Close();
    } 
}
