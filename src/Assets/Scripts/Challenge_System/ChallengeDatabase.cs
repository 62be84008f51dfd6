/*
 * Persists challenge progress in a SQLite "challenges" table at dbPath, with one row per id
 * holding data text and a complete flag. SetChallengeData is the write entry point. It validates
 * its input, then reads the current row through GetChallengeData to choose between an insert and
 * an update. The first time a challenge becomes complete it raises
 * ChallengeManager.challengeCompletedAction, and after any write it calls SaveSystem.SaveToCloud.
 * Each query opens and closes its own connection, so whatever dbPath holds at call time decides
 * which database file is used.
 */
using UnityEngine;
using Mono.Data.Sqlite;
using System.Collections.Generic;

namespace ChallengeSystem
{

	public static class ChallengeSaveSystem
	{

		/// <summary>
		/// One row as read by GetAllChallengeData; complete holds the stored integer read back as a
		/// boolean.
		/// </summary>
		public struct Challenge
		{
			public string id;
			public string data;
			public bool complete;
		}

		private static string defaultDbPath = "URI=file:" + Application.persistentDataPath + "/playerdata.db";
		/// <summary>
		/// Public and mutable so callers can point every query at another database;
		/// SwitchToDefaultDB copies defaultDbPath back.
		/// </summary>
		public static string dbPath = "URI=file:" + Application.persistentDataPath + "/playerdata.db";

		public static void SwitchToDefaultDB()
		{
			dbPath = defaultDbPath;
		}

		public static void SetChallengeData( string id, string data, int complete )
		{
			if( string.IsNullOrEmpty( id ) )
			{
				Debug.LogError( "[ChallengeSaveSystem] Given id is empty. Cannot set data." );
				return;
			}

			if( string.IsNullOrEmpty( data ) )
			{
				Debug.LogError( "[ChallengeSaveSystem] Given data is empty. Cannot set data." );
				return;
			}

			// Check if there is saved data for the given id: if there is, update it; otherwise, insert.
			bool challengePreviouslyCompleted = false;
			// A missing row comes back as an empty string, and empty data is rejected above, so an
			// empty result here means no row exists yet.
			if( string.IsNullOrEmpty( GetChallengeData( id ).Item1 ) )
			{
				challengePreviouslyCompleted = false;
				InsertChallengeData( id, data, complete );
			}

			else
			{
				// Read before UpdateChallengeData runs, so it reflects the old completion state;
				// reordering would make every completion look like a repeat.
				challengePreviouslyCompleted = GetChallengeData( id ).Item2 == 1;
				UpdateChallengeData( id, data, complete );
			}

			// In case we completed the challenge for the first time, notify the ChallengeUI system.
			if( !challengePreviouslyCompleted && complete == 1 )
			{
				// The world number is the text from index 14 of the id; for example, if that text
				// is "3" the action receives 3. A shorter id or a non-numeric tail throws here,
				// after the row has already been written and before SaveToCloud.
				int world = int.Parse( id.Substring( 14 ) );
				ChallengeManager.challengeCompletedAction?.Invoke( world );
			}

			SaveSystem.SaveToCloud();
		}

		private static void InsertChallengeData( string id, string data, int complete )
		{
			using( var connection = new SqliteConnection( dbPath ) )
			{
				connection.Open();
				using( var command = connection.CreateCommand() )
				{
					command.CommandType = System.Data.CommandType.Text;
					command.CommandText = @"INSERT INTO challenges (id, data, complete)
											VALUES (@id, @data, @complete);";
					command.Parameters.Add( new SqliteParameter() { ParameterName = "id", Value = id } );
					command.Parameters.Add( new SqliteParameter() { ParameterName = "data", Value = data } );
					command.Parameters.Add( new SqliteParameter() { ParameterName = "complete", Value = complete } );

					command.ExecuteNonQuery();
				}
				connection.Close();
			}
		}

		private static void UpdateChallengeData( string id, string data, int complete )
		{
			using( var connection = new SqliteConnection( dbPath ) )
			{
				connection.Open();
				using( var command = connection.CreateCommand() )
				{
					command.CommandType = System.Data.CommandType.Text;
					command.CommandText = @"UPDATE challenges
											SET data = @data, complete = @complete
											WHERE id = @id;";
					command.Parameters.Add( new SqliteParameter() { ParameterName = "id", Value = id } );
					command.Parameters.Add( new SqliteParameter() { ParameterName = "data", Value = data } );
					command.Parameters.Add( new SqliteParameter() { ParameterName = "complete", Value = complete } );

					command.ExecuteNonQuery();
				}
				connection.Close();
			}
		}

		public static (string StringData, int Complete) GetChallengeData( string id )
		{
			string data = string.Empty;
			int complete = 0;

			if( string.IsNullOrEmpty( id ) )
			{
				Debug.LogError( "[ChallengeSaveSystem] Empty id. Cannot get data." );
				return (data, complete);
			}

			using( var connection = new SqliteConnection( dbPath ) )
			{
				connection.Open();
				using( var command = connection.CreateCommand() )
				{
					command.CommandType = System.Data.CommandType.Text;
					// With no matching row the loop never runs and the defaults (empty string, 0)
					// are returned; if several rows match, the last one read wins.
					command.CommandText = @"SELECT data, complete FROM challenges WHERE id IS @id;";
					command.Parameters.Add( new SqliteParameter() { ParameterName = "id", Value = id } );

					var reader = command.ExecuteReader();

					while( reader.Read() )
					{
						data = reader.GetString( 0 );
						complete = reader.GetInt32( 1 );
					}

					reader.Close();
				}
				connection.Close();
			}

			return (data, complete);
		}

		public static List<Challenge> GetAllChallengeData()
		{
			List<Challenge> allData = new List<Challenge>();

			using( var connection = new SqliteConnection( dbPath ) )
			{
				connection.Open();
				using( var command = connection.CreateCommand() )
				{
					command.CommandType = System.Data.CommandType.Text;
					// Relies on the table's column order being id, data, complete, matching the
					// ordinals read below.
					command.CommandText = @"SELECT * FROM challenges";

					var reader = command.ExecuteReader();

					while( reader.Read() )
					{
						Challenge c = new Challenge();
						c.id = reader.GetString( 0 );
						c.data = reader.GetString( 1 );
						c.complete = reader.GetBoolean( 2 );

						allData.Add( c );
					}

					reader.Close();

				}
				connection.Close();
			}

			return allData;
		}

	}
}
