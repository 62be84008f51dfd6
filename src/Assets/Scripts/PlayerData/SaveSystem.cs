/*
 * Keeps player data in a SQLite file in the persistent data folder. Before the first scene loads,
 * the four tables are created if they are absent. After that, GetProgressionArrays reads every
 * world's progress and SetProgress records a new value for one world. Each call opens its own
 * connection and closes it before returning, so no connection is shared between calls. A stored
 * progress value never goes down: SetProgress changes it only when the new value is higher, and
 * adds a row only for a world that has none.
 */
using Mono.Data.Sqlite;
using System.Collections.Generic;
using System.Data;
using UnityEngine;

public static class SaveSystem
{
    /// <summary>
    /// Mono's connection-string form. The string is rebuilt on each read, and every connection in
    /// this class points at the same playerdata.db.
    /// </summary>
    private static string dbPath => "URI=file:" + Application.persistentDataPath + "/playerdata.db";

    /// <summary>
    /// Runs once at startup, before the first scene loads, so the progress table already exists
    /// when scene code reads or writes it.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void CreateDatabase()
    {
        using (var c = new SqliteConnection(dbPath))
        {
            c.Open();

            using (var cmd = c.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;

                // IF NOT EXISTS makes these statements do nothing on later launches. All four
                // statements run as one command.
                cmd.CommandText = @"CREATE TABLE IF NOT EXISTS challenges (id TEXT, data TEXT, complete INTEGER);
                                    CREATE TABLE IF NOT EXISTS speedruns_world (room TEXT, world TEXT, pack TEXT, version INTEGER, time INTEGER);
                                    CREATE TABLE IF NOT EXISTS speedruns_full (room TEXT, world TEXT, pack TEXT, version INTEGER, time INTEGER);
                                    CREATE TABLE IF NOT EXISTS progress (world TEXT, progress INTEGER);";

                cmd.ExecuteNonQuery();
            }
            c.Close();
        }
    }

    public static (string[], int[]) GetProgressionArrays()
    {
        List<string> worlds = new List<string>();
        List<int> progress = new List<int>();

        using (var c = new SqliteConnection(dbPath))
        {
            c.Open();

            using (var cmd = c.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;

                cmd.CommandText = "SELECT world, progress FROM progress;";

                // Rows come in no set order. The two lists are filled together, so worlds[i] pairs
                // with progress[i]. An empty table gives two empty arrays.
                SqliteDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    worlds.Add(reader.GetString(0));
                    progress.Add(reader.GetInt32(1));
                }

                reader.Close();
            }
            c.Close();
        }

        return (worlds.ToArray(), progress.ToArray());
    }

    public static void SetProgress(string world, int progress)
    {
        using (var c = new SqliteConnection(dbPath))
        {
            c.Open();

            using (var cmd = c.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;

                // The UPDATE raises a stored value only when the new one is greater, and the
                // INSERT adds a row only when the world has none. Example: with 3 stored,
                // SetProgress(w, 2) changes nothing and SetProgress(w, 5) stores 5. A world not
                // seen before gets a row with the given value.
                cmd.CommandText = @"UPDATE progress SET progress = @progress WHERE world = @world AND progress < @progress;
                                    INSERT INTO progress (world, progress) SELECT @world, @progress
                                    WHERE NOT EXISTS (SELECT 1 FROM progress WHERE world = @world);";

                cmd.Parameters.Add(new SqliteParameter
                {
                    ParameterName = "world",
                    Value = world
                });

                cmd.Parameters.Add(new SqliteParameter
                {
                    ParameterName = "progress",
                    Value = progress
                });

                cmd.ExecuteNonQuery();
            }
            c.Close();
        }
    }

    // The platform's cloud saving is not in this source (SteamManager is empty too), so there is nothing to upload.
    public static void SaveToCloud()
    {
    }
}
