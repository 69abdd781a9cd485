/*
 * Keeps one shared SQLite handle. OpenDB creates it or reopens a closed connection, while CloseDB
 * and SaveDB close it and drop the handle so the next OpenDB builds a new one.
 */
using UnityEngine;

public static class SqlUtils {
	private static SQLite sql;
	
	public static SQLite OpenDB() {
		if( sql == null ) {
			sql = new SQLite(GameParameters.Instance.dbName);
		} else if ( !sql.IsConnectionOpen() ) {
			sql.OpenDB( GameParameters.Instance.dbName );
		}
		return sql;
	}

	public static void CloseDB( bool keepOpen = false ) {
		if ( sql != null && sql.IsConnectionOpen() ) {
			sql.CloseSqlConnection( keepOpen );
		}
		sql = null;
	}
	public static void SaveDB() {
		CloseDB();
	}
}
