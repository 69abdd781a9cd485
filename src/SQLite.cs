using System;
using Mono.Data.Sqlite;
using UnityEngine;
using System.Data;
using System.IO;
using System.Security.Cryptography;

/// <summary>
/// Wraps one SQLite file in persistent data and keeps a SHA-256 hash of it in player prefs. A file
/// whose hash no longer matches is moved to .bak and replaced with a fresh copy.
/// </summary>
public class SQLite
{
	/// <summary>
	/// Set by every write helper. When true, CloseSqlConnection recomputes the stored hash after
	/// the connection is closed.
	/// </summary>
	public bool rehash = false;
	
	private SqliteConnection dbConnection;
	private SqliteCommand dbCommand;
	private SqliteDataReader reader;
	private string dbPath;
	
	private bool dbExists = true;	// tracks if the database file was found
	
	public SQLite(string dbName)
	{
		OpenDB(dbName);
	}
	
	public void OpenDB (string dbName)
	{
		// GetDB returns an empty string when no file could be found or copied, and then dbExists
		// is false.
		dbPath = GetDB(dbName);
		
		if (dbExists)
		{
			if (dbConnection != null)
			{
				if (Debug.isDebugBuild)
					Debug.LogWarning("Database already Open.");
				return;
			}
			
			// With no stored hash, IsHashSame returns false, so an existing file that was never
			// hashed is also treated as altered and replaced.
			if (IsHashSame(dbPath) == false)
			{
				if (Debug.isDebugBuild)
					Debug.LogWarning("Database has been altered. Cannot open it.  Overwriting it with a clean one.");
				
				// startup will get a new db file
				dbExists = false;
			}
		}
		
		if (dbExists == false)		// this could have been set above if the hash combinations didn't match
		{
			if (File.Exists(dbPath))
			{
				// The altered file is kept as .bak before being deleted. The saved-game check flag
				// is reset so the saved game is examined again.
				File.Copy(dbPath, dbPath + ".bak", true);
				File.Delete(dbPath);
				PreviewLabs.PlayerPrefs.SetBool("hasCheckedSavedGame", false);
			}
			
			// With the file gone, GetDB copies or downloads a fresh one and also saves its hash.
			dbPath = GetDB(dbName);		// if the load failed last time, then a download will be kicked off and the referenced in the dbPath will be uptodate
						
			if (Debug.isDebugBuild)
				Debug.Log("New DB Created");
		}

		if (dbExists)
		{
			dbConnection = new SqliteConnection("URI=file:" + dbPath);
			dbConnection.Open();
			rehash = false;		// no need to compute a hash for the database (since we'll be doing it before the later open)
		}
		else
		{
			// I'd like to yield (and wait) until the database is finished downloading.
			// However, yield return null doesn't intercept the flow of initialization.
			if (Debug.isDebugBuild)
				Debug.LogError("Database was not found");
		}
	}

	// This reopens a database file that has been previously saved (most likely from a save of the Game State).
	// It doesn't search for a fresh version of the database, as this wasn't failing (see the above method)
	// The reason for doing this is that I need to commit changes to the database before I can read the file and create a
	// valid hash.  (I need to commit the game state because this is the only way to make sure that all game state information
	// has been moved to the database before closing the connection.  That is how I fixed a nasty bug with moving game states
	// between models and devices.  (This is the line of code that fixed the problem... Must have had to do with the committal
	// of game state data before the hash check so that the database could be recognized as a proper file.)		
	private void ReopenDB ()
	{
		// Only reopens the path already resolved by OpenDB. It never copies, downloads or checks
		// the hash again.
		if ( !dbExists || string.IsNullOrEmpty(dbPath))
		{
			if (Debug.isDebugBuild)
				Debug.LogError("Database was not found");
			return;
		}
		
		if (dbConnection != null)
		{
			if (Debug.isDebugBuild)
				Debug.LogWarning("Database already Open.");
			return;
		}

		dbConnection = new SqliteConnection("URI=file:" + dbPath);
		dbConnection.Open();
	}
	
	// This actually performs all of the work associated with verifying that the database is present.
	public string GetDB (string dbName)
	{
		dbExists = true;
		
		dbPath = Path.Combine(Application.persistentDataPath, dbName);

		if (File.Exists(dbPath) == false)
		{
			string src = Path.Combine(Application.streamingAssetsPath, dbName);
			
			// On platforms where streaming assets sit behind a URL, the file has to be fetched
			// rather than copied.
			if ( src.Contains("://") )	// then it is from a web server
			 {
				if (File.Exists(dbPath) == false)
				{
					// download the file
					var dispatcher = new WWW(src);
					// Busy-waits up to 5 real seconds on the main thread. If the download is
					// unfinished by then, it counts as failed and nothing is written.
					float stopWaiting = Time.realtimeSinceStartup + 5.0f;
					while (Time.realtimeSinceStartup < stopWaiting)
					{
						if (dispatcher.isDone)
							break;
					}
					if (dispatcher.isDone && string.IsNullOrEmpty(dispatcher.error))
					{
						// it found the db
						File.WriteAllBytes(dbPath, dispatcher.bytes);
						
						if (Debug.isDebugBuild)
							Debug.Log("Downloaded DB from: " + src + " to: " + dbPath);
					}
					else
					{
						dbExists = false;
						
						if (Debug.isDebugBuild)
							Debug.Log("Couldn't download " + src + " because of error: " + dispatcher.error);
					}
				}
			
				if (File.Exists(dbPath) == false)
				{
					dbExists = false;
				}
			}
			else
			{
				// try to copy the file locally
				if (File.Exists(src))
				{
					File.Copy(src, dbPath, true);
					
					if (Debug.isDebugBuild)
						Debug.Log("Copied DB from: " + src + " to: " + dbPath);
				}
				else
					dbExists = false;
			}
			
			// Runs only when a file was obtained.
			if (dbExists)
				SaveDBHash();	// save the hash so that we know the state of the database matches the state persisted through the download process
		}
		else
		{
			if (Debug.isDebugBuild)
				Debug.Log("DB already exists at: " + dbPath);
		}
		
		if (dbExists)
			return dbPath;
		
		return string.Empty;
	}
	
	/// <summary>
	/// Disposal order is command, reader, then connection. The hash is taken after Close, so it
	/// covers the committed file. keepOpen reopens the same file afterwards.
	/// </summary>
	public void CloseSqlConnection(bool keepOpen = false)
	{
		if (dbCommand != null)
			dbCommand.Dispose();
		dbCommand = null;
		if (reader != null)
			reader.Dispose();
		reader = null;
		if (dbConnection != null)
			dbConnection.Close();
		dbConnection = null;
		
		if (rehash)		// the code has made a change to the database and I want to recompute the hash of the new state of the database
			SaveDBHash(dbPath);
		
		if (keepOpen)
			ReopenDB();
	}
	
	/// <summary>
	/// The reader stays referenced in this instance and keeps the connection busy until it is
	/// disposed or the connection is closed.
	/// </summary>
	public SqliteDataReader ExecuteQuery(string sqlQuery)
	{	
		if (dbConnection == null)
			return null;
		
		this.dbCommand = this.dbConnection.CreateCommand();
		this.dbCommand.CommandText = sqlQuery;
		this.reader = this.dbCommand.ExecuteReader();
		this.dbCommand.Dispose();
		this.dbCommand = null;
		
		return this.reader;
	}

	private SqliteDataReader ExecuteQuery(string sqlQuery, string[] parameterValues)
	{
		if (dbConnection == null)
			return null;
		
		this.dbCommand = this.dbConnection.CreateCommand();
		this.dbCommand.CommandText = sqlQuery;
		for (int i = 0; i < parameterValues.Length; i++)
			this.dbCommand.Parameters.AddWithValue("@value" + i, parameterValues[i]);
		this.reader = this.dbCommand.ExecuteReader();
		this.dbCommand.Dispose();
		this.dbCommand = null;
		
		return this.reader;
	}

	public int ExecuteNonQuery(string sqlQuery)
	{
		if (dbExists == false || dbConnection == null)
		{
			if (Debug.isDebugBuild)
				Debug.LogError("Database Not Connected");
			return -1;
		}
		
		if (Debug.isDebugBuild)
			Debug.Log("ExecuteNonQuery: "+ sqlQuery);
		
		int result = 0;
		try
		{
			this.dbCommand = this.dbConnection.CreateCommand();
			this.dbCommand.CommandText = sqlQuery;
			result = this.dbCommand.ExecuteNonQuery();
		}
		catch (SqliteException e)
		{
			if (Debug.isDebugBuild)
			{
				Debug.LogError("Could not execute SQL string: " + sqlQuery);
				Debug.LogError("SQL error: " + e.ToString() );
			}
			result = -1;
		}
		finally
		{
			this.dbCommand.Dispose();
			this.dbCommand = null;
		}

		// Set even when the statement threw, so a hash is always recomputed on close after any
		// attempt.
		rehash = true;
		
		return result;
	}
	
	public int ExecuteTransaction(string[] sqlQueries)
	{
		if (dbExists == false || dbConnection == null)
		{
			if (Debug.isDebugBuild)
				Debug.LogError("Database Not Connected");
			return -1;
		}
		
		IDbTransaction transaction = null;
		this.dbCommand = null;
		int result = 0;
		try
		{
			transaction = this.dbConnection.BeginTransaction();
			this.dbCommand = this.dbConnection.CreateCommand();
			this.dbCommand.Transaction = (SqliteTransaction)transaction;

			for (int i = 0; i < sqlQueries.Length; i++)
			{
				if (Debug.isDebugBuild)
					Debug.Log("Executing in Transaction: " + sqlQueries[i]);
				this.dbCommand.CommandText = sqlQueries[i];
				// Per-statement counts are ignored. Success returns the number of statements, and
				// -1 means everything was rolled back.
				this.dbCommand.ExecuteNonQuery();	// ignore the result
			}
			transaction.Commit();
			result = sqlQueries.Length;
		}
		catch (SqliteException e)
		{
			if (Debug.isDebugBuild)
				Debug.LogError("Transaction failed. Error: " + e.ToString());
			result = -1;
			if (transaction != null)
				try
			{
				transaction.Rollback();
			}
			catch (SqliteException e2)
			{
				if (Debug.isDebugBuild)
					Debug.LogError("Transaction rollback failed. Error: " + e2.ToString());
			}
			finally
			{
				// The transaction is also disposed again in the outer finally; disposing twice is
				// harmless.
				transaction.Dispose();
			}
		}
		finally
		{
			if (dbCommand != null)
			{
				this.dbCommand.Dispose();
				this.dbCommand = null;
			}
			if (transaction != null)
			{
				transaction.Dispose();
				transaction = null;
			}
		}
		
		rehash = true;
		
		return result;
	}

	public int ExecuteScalar(string sqlQuery)
	{
		if (dbExists == false || dbConnection == null)
		{
			if (Debug.isDebugBuild)
				Debug.LogError("Database Not Connected");
			return 0;
		}
		this.dbCommand = this.dbConnection.CreateCommand();
		this.dbCommand.CommandText = sqlQuery;
		object scalar = this.dbCommand.ExecuteScalar();
		this.dbCommand.Dispose();
		this.dbCommand = null;
		
		// NULL or no row gives 0, which cannot be told apart from a real zero.
		if (scalar != null && scalar != DBNull.Value)
			return Convert.ToInt32(scalar);
		return 0;
	}
	
	public SqliteDataReader ReadFullTable(string tableName)
	{
		if (dbExists == false || dbConnection == null)
		{
			if (Debug.isDebugBuild)
				Debug.LogError("Database Not Connected");
			return null;
		}
	
		string query = "SELECT * FROM " + tableName;
		return ExecuteQuery(query); 
	}

	public int InsertInto(string tableName , string[] values)
	{
		if (dbExists == false || dbConnection == null)
		{
			if (Debug.isDebugBuild)
				Debug.LogError("Database Not Connected");
			return 0;
		}
		
		// Values are placed into the SQL text as given, so strings must already include their
		// quotes. An empty array throws on values[0].
		string query = "INSERT INTO " + tableName + " VALUES (" + values[0];
		
		for(int i=1; i<values.Length; ++i)
		{
			query += ", " + values[i];
		}
		
		query += ")";
		
		rehash = true;
		
		// Run as a scalar, so the return value is whatever the insert yields, normally 0, not a
		// row count.
		return ExecuteScalar(query); 
	}
	
	public SqliteDataReader InsertIntoSpecific(string tableName , string[] cols, string[] values)
	{
		if (dbExists == false || dbConnection == null)
		{
			if (Debug.isDebugBuild)
				Debug.LogError("Database Not Connected");
			return null;
		}
		
		if(cols.Length != values.Length)
		{
			throw new SqliteException("columns.Length != values.Length");
		}
		
		string query = "INSERT INTO " + tableName + "(" + cols[0];
		
		for(int i=1; i<cols.Length; ++i)
		{
			query += ", " + cols[i];
		}
		
		query += ") VALUES (" + values[0];
		
		for(int i=1; i<values.Length; ++i)
		{
			query += ", " + values[i];
		}
		
		query += ")";
		
		rehash = true;
		
		return ExecuteQuery(query); 
	}
	
	public SqliteDataReader DeleteContents(string tableName)
	{
		if (dbExists == false || dbConnection == null)
		{
			if (Debug.isDebugBuild)
				Debug.LogError("Database Not Connected");
			return null;
		}
		
	    string query = "DELETE FROM " + tableName;
		
		rehash = true;
		
		return ExecuteQuery(query);
	}
	
	// Must use ExecuteQuery to return from this ...
	// Don't forget to use the SqliteDataReader.Dispose() method when finished to release the "using" lock on the dbConnection
	public SqliteDataReader CreateTable(string name, string[] col, string[] colType)
	{
		if (dbExists == false || dbConnection == null)
		{
			if (Debug.isDebugBuild)
				Debug.LogError("Database Not Connected");
			return null;
		}
		
		if(col.Length != colType.Length)
		{
			throw new SqliteException("columns.Length != colType.Length");
		}
		
		string query = "CREATE TABLE " + name + " (" + col[0] + " " + colType[0];
		
		for(int i=1; i<col.Length; ++i)
		{
			query += ", " + col[i] + " " + colType[i];
		}
		
		query += ")";
		
		rehash = true;
		
		return ExecuteQuery(query);
	}

	// will require use of ExecuteQuery
	public SqliteDataReader SelectWhere(string tableName , string[] items , string[] col , string[] operation, string[] values)
	{
		if (dbExists == false || dbConnection == null)
		{
			if (Debug.isDebugBuild)
				Debug.LogError("Database Not Connected");
			return null;
		}
		
		if(col.Length != operation.Length || operation.Length != values.Length)
		{
			throw new SqliteException("col.Length != operation.Length != values.Length");
		}
		
		string query = "SELECT " + items[0];
		
		for(int i=1; i<items.Length; ++i)
		{
			query += ", " + items[i];
		}
		
		// Each clause is column, operator, then a bound parameter, for example "score" ">"
		// "@value0". The clauses are joined with AND. items must not be empty.
		query += " FROM " + tableName + " WHERE " + col[0] + operation[0] + "@value0 ";

		for(int i=1; i<col.Length; ++i)
		{
			query += " AND " + col[i] + operation[i] + "@value" + i + " ";
		}
		
		return ExecuteQuery(query, values); 
	}
	
	[STAThread]
	private static byte[] GenerateHashString (string filePath)
	{
		FileInfo fi = new FileInfo(filePath);
		System.IO.FileStream fs = fi.OpenRead();
		fs.Position = 0; //reset
		
		// Hash the data
		byte[] hasBytes = null;
		// Reads the whole file through a fresh SHA-256 hasher, giving 32 bytes, which are stored
		// as a 44-character Base64 string.
		SHA256Managed hasher = new SHA256Managed();
		hasBytes = hasher.ComputeHash(fs);
		
		fs.Close();
		fs = null;
		
		return hasBytes;
	}
	
	private static string ByteArrayToString(byte[] arrInput)
	{
		return System.Convert.ToBase64String(arrInput);
	}
	
	public void SaveDBHash ()
	{
		var hash = GenerateHashString(dbPath);
		
		PreviewLabs.PlayerPrefs.SetString("dbhash", ByteArrayToString(hash));
		PreviewLabs.PlayerPrefs.Flush();
		
		if (Debug.isDebugBuild)
			Debug.Log("save new hash: " + ByteArrayToString(hash));
	}
	
	/// <summary>
	/// Static form used after close, so a path can be hashed without relying on an open instance.
	/// </summary>
	public static void SaveDBHash (string filePath)
	{
		var hash = GenerateHashString(filePath);
		
		PreviewLabs.PlayerPrefs.SetString("dbhash", ByteArrayToString(hash));
		PreviewLabs.PlayerPrefs.Flush();
		
		if (Debug.isDebugBuild)
			Debug.Log("save new hash: " + ByteArrayToString(hash));
	}
	
	/// <summary>
	/// True only if a hash is stored and every byte matches. A missing or empty stored value always
	/// counts as a mismatch.
	/// </summary>
	public static bool IsHashSame (string filePath)
	{
		bool match = false;
		
		string hashString = PreviewLabs.PlayerPrefs.GetString("dbhash", string.Empty);
		
		if (hashString.Length > 0)
		{
			byte[] savedHash = Convert.FromBase64String(hashString);
			byte[] testHash = GenerateHashString(filePath);
			
			if (testHash.Length == savedHash.Length)
			{
				int i = 0;
				while ((i < testHash.Length) && (testHash[i] == savedHash[i]))
					i++;
				if (i == testHash.Length)
				{
					match = true;
				}
			}
		}
		
		return match;
	}

	public string GetDataSource ()
	{
		if (dbConnection != null)
			return dbConnection.DataSource;
		return null;
	}
	
	public static string GetDBPath (string dbName)
	{
		return Path.Combine(Application.persistentDataPath, dbName);
	}

	/// <summary>
	/// Reports only whether a connection object is held, not the actual state of the connection.
	/// </summary>
	public bool IsConnectionOpen ()
	{
		if (dbConnection != null)
			return true;
		return false;
	}
}
