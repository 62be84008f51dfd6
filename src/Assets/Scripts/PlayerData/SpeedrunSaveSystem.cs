/*
 * Stores and reads best speedrun times in a SQLite database with one row per room: table
 * speedruns_full holds full-pack runs and speedruns_world holds single-world runs. SetTime
 * validates its input, asks GetRoomTime whether a row already exists so it can choose between an
 * insert and an update, and then triggers a cloud save. The readers return a (time, versionIsSame)
 * tuple in which -1 means no usable time; world and pack lookups sum the rows of their rooms. Each
 * operation opens and closes its own connection on dbPath, which callers may redirect and then
 * restore with SwitchToDefaultDB.
 */
using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Data;
using UnityEngine;

public static class SpeedrunSaveSystem
{
    // For now, using the default save database for speedruns.
    // dbPath switches to another database for shareable stuff. Set it back to the default after.
    private static string defaultDbPath = "URI=file:" + Application.persistentDataPath + "/playerdata.db";
    /// <summary>
    /// Every method opens its connection from this value at call time, so changing it redirects all
    /// later reads and writes until SwitchToDefaultDB runs.
    /// </summary>
    public static string dbPath = "URI=file:" + Application.persistentDataPath + "/playerdata.db";

    public static void SwitchToDefaultDB()
    {
        dbPath = defaultDbPath;
    }

    /// <summary>
    /// Stores one room's time without comparing it to the stored value, so a slower time overwrites
    /// a faster one. A bad GUID or a negative time logs an error and writes nothing.
    /// </summary>
    public static void SetTime(string pack, string world, string room, int contentVersion, long time, bool fullGame)
    {
        // validate the guids
        if (!Guid.TryParse(pack, out Guid packGUID))
        {
            Debug.LogError($"[SaveSystem] Invalid pack GUID ({pack}). Cannot set speedrun time.");
            return;
        }

        if (!Guid.TryParse(world, out Guid worldGUID))
        {
            Debug.LogError($"[SaveSystem] Invalid world GUID ({world}). Cannot set speedrun time.");
            return;
        }

        if (!Guid.TryParse(room, out Guid roomGUID))
        {
            Debug.LogError($"[SaveSystem] Invalid room GUID ({room}). Cannot set speedrun time.");
            return;
        }

        if (time < 0)
        {
            Debug.LogError($"[SaveSystem] Invalid time ({time}). Cannot set speedrun time.");
            return;
        }

        // The parsed GUIDs are passed on in Guid.ToString's lowercase hyphenated form, so braces
        // or upper case in the input still match stored rows. The version flag is ignored here, so
        // a row saved under another content version is updated in place rather than duplicated.
        if (GetRoomTime(roomGUID.ToString(), fullGame, contentVersion).Item1 == -1)
        {
            InsertTime(packGUID.ToString(), worldGUID.ToString(), roomGUID.ToString(), contentVersion, time, fullGame);
        }
        else
        {
            UpdateTime(packGUID.ToString(), worldGUID.ToString(), roomGUID.ToString(), contentVersion, time, fullGame);
        }

        // Runs once per stored room, so SpeedrunMode.Save triggers one cloud save for each room in
        // the run.
        SaveSystem.SaveToCloud();
    }

    private static void InsertTime(string packGUID, string worldGUID, string roomGUID, int contentVersion, long time, bool fullGame)
    {
        using (var c = new SqliteConnection(dbPath))
        {
            c.Open();

            using (var cmd = c.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;

                // Only the table name is interpolated, and it is one of two fixed names; every
                // value goes in as a parameter.
                cmd.CommandText = $@"INSERT INTO {(fullGame ? "speedruns_full" : "speedruns_world")} (room, world, pack, version, time)
									VALUES (@room, @world, @pack, @version, @time);";

                cmd.Parameters.Add(new SqliteParameter
                {
                    ParameterName = "room",
                    Value = roomGUID // room guid
                });

                cmd.Parameters.Add(new SqliteParameter
                {
                    ParameterName = "world",
                    Value = worldGUID // world guid
                });

                cmd.Parameters.Add(new SqliteParameter
                {
                    ParameterName = "pack",
                    Value = packGUID // pack guid
                });

                cmd.Parameters.Add(new SqliteParameter
                {
                    ParameterName = "version",
                    Value = contentVersion // used to set the version of the pack
                });

                cmd.Parameters.Add(new SqliteParameter
                {
                    ParameterName = "time",
                    Value = time // value is in milliseconds
                });


                cmd.ExecuteNonQuery();
            }
            c.Close();
        }
    }

    /// <summary>
    /// Rows are matched on room alone, so time and version are replaced while the world and pack
    /// columns keep the values they were inserted with.
    /// </summary>
    private static void UpdateTime(string packGUID, string worldGUID, string roomGUID, int contentVersion, long time, bool fullGame)
    {
        using (var c = new SqliteConnection(dbPath))
        {
            c.Open();

            using (var cmd = c.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;

                // update time
                cmd.CommandText = $@"UPDATE {(fullGame ? "speedruns_full" : "speedruns_world")}
									SET time = @time,
									version = @version
									WHERE room = @room";

                // Parameters are bound by name, so their order here need not follow the SQL.
                cmd.Parameters.Add(new SqliteParameter
                {
                    ParameterName = "room",
                    Value = roomGUID // room guid
                });

                cmd.Parameters.Add(new SqliteParameter
                {
                    ParameterName = "time",
                    Value = time // value is in milliseconds
                });

                cmd.Parameters.Add(new SqliteParameter
                {
                    ParameterName = "version",
                    Value = contentVersion // used to set the version of the pack
                });

                cmd.ExecuteNonQuery();
            }
            c.Close();
        }
    }

    /// <summary>
    /// Gets the time for the given room guid.
    /// </summary>
    /// <returns></returns>
    public static (long, bool) GetRoomTime(string roomGUID, bool fullGame, int version)
    {
        // -1 is the no-record value that SetTime checks to pick an insert. versionIsSame stays
        // true when the GUID is invalid or no row matches.
        long time = -1;
        bool versionIsSame = true;

        if(!Guid.TryParse(roomGUID, out Guid newRoomGUID))
        {
            Debug.LogError($"[SpeedrunSaveSystem] Invalid GUID ({roomGUID}). Cannot get room time.");
            return (time, versionIsSame);
        }

        using (var c = new SqliteConnection(dbPath))
        {
            c.Open();

            using (var cmd = c.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;

                cmd.CommandText = $@"SELECT time, version FROM {(fullGame ? "speedruns_full" : "speedruns_world")}
									WHERE room IS @room;";

                cmd.Parameters.Add(new SqliteParameter
                {
                    ParameterName = "room",
                    Value = newRoomGUID.ToString()
                });

                SqliteDataReader reader = cmd.ExecuteReader();
                // If several rows match, time keeps the last one read, while versionIsSame turns
                // false as soon as any row's version differs.
                while (reader.Read())
                {
                    time = reader.GetInt64(0);

                    if (versionIsSame && reader.GetInt32(1) != version)
                    {
                        versionIsSame = false;
                    }
                }

                reader.Close();
            }
            c.Close();
        }

        return (time, versionIsSame);
    }

    public static (long, bool) GetWorldTime(string worldGUID, bool fullGame, int version)
    {
        long time = -1;
        bool versionIsSame = true;
        // Counts the matched room rows; the count decides both whether time leaves -1 and the
        // completeness check below.
        int row = 0;

        if(!Guid.TryParse(worldGUID, out Guid result))
        {
            Debug.LogError($"[SpeedrunSaveSystem] Invalid GUID ({worldGUID}). Cannot get world time.");
            return (time, versionIsSame);
        } 

        using (var c = new SqliteConnection(dbPath))
        {
            c.Open();

            using (var cmd = c.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;

                cmd.CommandText = $@"SELECT time, version FROM {(fullGame ? "speedruns_full" : "speedruns_world")}
									WHERE world IS @world;";

                cmd.Parameters.Add(new SqliteParameter
                {
                    ParameterName = "world",
                    Value = result.ToString()
                });


                SqliteDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    // The first row resets time from -1 to 0, so an empty result still returns -1;
                    // rows of 1200 and 3400 ms give 4600.
                    if (row == 0)
                    {
                        time = 0;
                    }
                    time += reader.GetInt64(0);
                    row++;

                    if (versionIsSame && reader.GetInt32(1) != version)
                    {
                        versionIsSame = false;
                    }
                }

                reader.Close();
            }
            c.Close();
        }

        List<string> worldsWithMultipleSpeedrunnedRooms = new List<string>() 
        {
            "d13309c1-6f5d-4dc5-998c-74eb3e080e94",
            "f1282f0e-4939-4698-b18f-5879c158d8cb",
            "071ca262-30b0-41ad-9b8c-8985e3e3213f",
            "f8294612-fe4b-4875-9249-121759b4c065",
            "17cc16ee-792a-45f7-8768-0de5ff0b71c4",
            "78c43bcd-216c-4007-b534-4136c609345b",
            "d7915beb-6944-4abd-981c-52033df3f4f8",
            "cc2ea206-1777-4e62-ae76-f456bddb1dba",
            "137af624-71fb-4a1f-9ee5-701caa2b0ec3",
            "f43e9f4f-4b99-4aa6-bfac-b8176302a455",
            "f3d38a42-4924-420d-9731-542320f5fb24",
            "45063969-725b-45ec-a53c-52c1f7c48a88"
        };

        // if the world has multiple speedrunned rooms, but not all of them are saved, the world time isn't valid
        if(worldsWithMultipleSpeedrunnedRooms.Contains(worldGUID) && row != 10)
        {
            // A listed world with, for example, 9 stored rows returns -1, but still reports the
            // version flag computed from those rows.
            return (-1, versionIsSame);
        }

        return (time, versionIsSame);
    }


    public static (long, bool) GetPackTime(string packGUID, bool fullGame, int version)
    {
        long time = -1;
        bool versionIsSame = true;
        int row = 0;

        if (!Guid.TryParse(packGUID, out Guid result))
        {
            Debug.LogError($"[SpeedrunSaveSystem] Invalid GUID ({packGUID}). Cannot get pack time.");
            return (time, versionIsSame);
        }

        using (var c = new SqliteConnection(dbPath))
        {
            c.Open();

            using (var cmd = c.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;

                cmd.CommandText = $@"SELECT time, version FROM {(fullGame ? "speedruns_full" : "speedruns_world")}
									WHERE pack IS @pack;";

                cmd.Parameters.Add(new SqliteParameter
                {
                    ParameterName = "pack",
                    Value = result.ToString()
                });

                SqliteDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    // Sums every room row of the pack in the same way as GetWorldTime; three rows
                    // of 1000 ms give 3000.
                    if (row == 0)
                    {
                        time = 0;
                    }
                    time += reader.GetInt64(0);
                    row++;

                    if (versionIsSame && reader.GetInt32(1) != version)
                    {
                        versionIsSame = false;
                    }
                }

                reader.Close();
            }
            c.Close();
        }

        // if pack has been updated since it has been leaderboard approved
        if(packGUID == "8651f68f-f757-4108-a6f9-28afd861a110" && row != 120)
        {
            // For this pack GUID, any row count other than 120 gives -1. The check compares the
            // GUID string as passed, not its normalized form.
            return (-1, versionIsSame);
        }

        return (time, versionIsSame);
    }

    /// <summary>
    /// For debug use only. Request a table directly.
    /// </summary>
    /// <param name="table"></param>
    /// <returns></returns>
    public static List<SpeedrunMode.RoomTime> GetTimes(string table)
    {
        List<SpeedrunMode.RoomTime> l = new List<SpeedrunMode.RoomTime>();

        // The table name is interpolated into the SQL, so only the two known tables are accepted.
        if (table != "speedruns_full" && table != "speedruns_world")
        {
            Debug.LogError($"[SpeedrunSaveSystem] Invalid table ({table}). Cannot get times.");
            return l;
        }

        using (var c = new SqliteConnection(dbPath))
        {
            c.Open();

            using (var cmd = c.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;

                cmd.CommandText = $@"SELECT * FROM {table}";

                SqliteDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    // Columns are read by position as room, world, pack, version and time, so this
                    // relies on the table's column order matching that sequence.
                    l.Add(new SpeedrunMode.RoomTime()
                    {
                        room = reader.GetString(0),
                        world = reader.GetString(1),
                        pack = reader.GetString(2),
                        version = reader.GetInt32(3),
                        time = reader.GetInt64(4)
                    });
                }

                reader.Close();
            }
            c.Close();
        }

        return l;
    }
}
