/*
 * Lists the SQL Server instances seen on the network and the databases on one server, each as a
 * sorted list of names. Both EnumerateDatabases overloads build a connection string, one with
 * integrated security and one with a login, and pass it to EnumerateDatabasesInternal, which opens
 * a connection and reads the Databases schema.
 */
namespace Allabex.RepoConnection {
	
	using static System.Data.Sql.SqlDataSourceEnumerator;
	
	public static class SQLInfoEnumerator {
		public static System.Collections.Generic.IEnumerable<string> EnumerateServers() {
			var result = new System.Collections.Generic.List<string>();
			var sources = Instance.GetDataSources();
			
			foreach (System.Data.DataRow row in sources.Rows) {
				string server = row[0].ToString();
				
				try {
					// A non-empty instance column gives server\instance, so HOST and SQLEXPRESS
					// become HOST\SQLEXPRESS; an error reading that column keeps the bare server
					// name.
					if (row[1].ToString() != string.Empty) {
						server = string.Concat(server, @"\", row[1]);
					}
				} catch {
				}
				
				result.Add(server);
			}
			
			result.Sort();
			return result;
		}
		
		public static System.Collections.Generic.IEnumerable<string> EnumerateDatabases(string server) {
			var builder = new System.Data.SqlClient.SqlConnectionStringBuilder {
				DataSource = server,
				IntegratedSecurity = true
			};
			
			return EnumerateDatabasesInternal(builder);
		}
		
		public static System.Collections.Generic.IEnumerable<string> EnumerateDatabases(string server, string userName, string password) {
			var builder = new System.Data.SqlClient.SqlConnectionStringBuilder {
				DataSource = server,
				UserID = userName,
				Password = password
			};
			
			return EnumerateDatabasesInternal(builder);
		}
		
		public static System.Collections.Generic.IEnumerable<string> EnumerateDatabasesInternal(System.Data.SqlClient.SqlConnectionStringBuilder builder) {
			var result = new System.Collections.Generic.List<string>();
			
			using (var connection = new System.Data.SqlClient.SqlConnection(builder.ToString())) {
				try {
					connection.Open();
				} catch (System.Data.SqlClient.SqlException) {
					// A failed login or unreachable server returns null rather than an empty list.
					return null;
				}
				
				var dbTable = connection.GetSchema("Databases");
				
				foreach (System.Data.DataRow row in dbTable.Rows) {
					string dbname = row["database_name"].ToString();
					result.Add(dbname);
				}
			}
			
			result.Sort();
			return result;
		}
	}
}
