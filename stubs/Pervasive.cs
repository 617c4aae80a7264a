// Stand-in for the database provider: it opens the data folder's Job Cost master file,
// dbq + "\\master.jcm", as a SQLite database. SQLite has no users, so uid and pwd are not checked.
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace Sage.Data.Pervasive
{
	public class tsDbConnection : SqliteConnection
	{
		public override string ConnectionString
		{
			get { return base.ConnectionString; }
			set
			{
				base.ConnectionString = string.IsNullOrEmpty(value) ? value
					: "Data Source=" + new DbConnectionStringBuilder { ConnectionString = value }["dbq"] + "\\master.jcm";
			}
		}

		public override SqliteCommand CreateCommand()
		{
			return new tsDbCommand { Connection = this };
		}
	}

	public class tsDbCommand : SqliteCommand
	{
		// Runs the SQL as given; the one table is named after the table in its FROM clause.
		public object Execute(ref int recordsAffected)
		{
			DataSet result = new DataSet();
			DataTable table = result.Tables.Add(Regex.Match(CommandText, @"\bfrom\s+(\w+)", RegexOptions.IgnoreCase).Groups[1].Value);
			using (SqliteDataReader reader = ExecuteReader())
			{
				table.Load(reader);
				recordsAffected = reader.RecordsAffected;
			}
			return result;
		}
	}
}

namespace Sage.Data.Schema
{
}
