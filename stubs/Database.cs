// Stand-in for the ERP's SQL Server: one SQLite file (Microsoft.Data.Sqlite). The host sets
// ConnectionString; vip.sql creates the tables and seed rows when they are missing. The T-SQL that
// the plug-ins pass in runs after "TOP n" becomes "LIMIT n" and "ISNULL(" becomes "IFNULL(", and a
// result column named like a column declared BIT comes back as bool, as SQL Server's bit does.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace Stubs
{
    /// <summary>
    /// 本地数据库（SQLite）
    /// </summary>
    public static class Database
    {
        /// <summary>
        /// 连接字符串，由宿主程序设置
        /// </summary>
        public static string ConnectionString = "";

        #region 查询与执行
        /// <summary>
        /// 查询，参数依次为 @p0、@p1 ...
        /// </summary>
        public static DataTable Query(string sql, params object[] values)
        {
            using (SqliteConnection connection = Open())
            {
                HashSet<string> bitColumns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                using (SqliteDataReader reader = Command(connection, "SELECT p.name FROM sqlite_master m, pragma_table_info(m.name) p WHERE m.type = 'table' AND p.type = 'BIT'").ExecuteReader())
                {
                    while (reader.Read())
                        bitColumns.Add(reader.GetString(0));
                }
                DataTable table = new DataTable();
                using (SqliteDataReader reader = Command(connection, ToSqlite(sql), values).ExecuteReader())
                {
                    for (int i = 0; i < reader.FieldCount; i++)
                        table.Columns.Add(reader.GetName(i), bitColumns.Contains(reader.GetName(i)) ? typeof(bool) : typeof(object));
                    while (reader.Read())
                    {
                        DataRow row = table.NewRow();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            object value = reader.GetValue(i);
                            row[i] = value is DBNull || table.Columns[i].DataType != typeof(bool) ? value : Convert.ToInt64(value) != 0;
                        }
                        table.Rows.Add(row);
                    }
                }
                table.AcceptChanges();
                return table;
            }
        }

        /// <summary>
        /// 查询第一行第一列，无数据时返回 null
        /// </summary>
        public static object Scalar(string sql, params object[] values)
        {
            DataTable table = Query(sql, values);
            return table.Rows.Count > 0 ? table.Rows[0][0] : null;
        }

        /// <summary>
        /// 执行更新语句，返回影响行数
        /// </summary>
        public static int Execute(string sql, params object[] values)
        {
            using (SqliteConnection connection = Open())
            {
                return Command(connection, ToSqlite(sql), values).ExecuteNonQuery();
            }
        }
        #endregion

        #region 内部方法
        private static SqliteConnection Open()
        {
            SqliteConnection connection = new SqliteConnection(ConnectionString);
            connection.Open();
            // 表不存在时建表并写入初始数据
            if (Convert.ToInt64(Command(connection, "SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = 'CustomerVip'").ExecuteScalar()) == 0)
            {
                using (StreamReader reader = new StreamReader(typeof(Database).Assembly.GetManifestResourceStream("vip.sql")))
                {
                    Command(connection, reader.ReadToEnd()).ExecuteNonQuery();
                }
            }
            return connection;
        }

        private static SqliteCommand Command(SqliteConnection connection, string sql, params object[] values)
        {
            SqliteCommand command = new SqliteCommand(sql, connection);
            for (int i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            return command;
        }

        /// <summary>
        /// T-SQL 转为 SQLite：TOP n 改为末尾的 LIMIT n，ISNULL( 改为 IFNULL(
        /// </summary>
        private static string ToSqlite(string sql)
        {
            sql = Regex.Replace(sql, @"\bISNULL\(", "IFNULL(", RegexOptions.IgnoreCase);
            Match top = Regex.Match(sql, @"\bTOP\s+(\d+)\s", RegexOptions.IgnoreCase);
            if (top.Success)
                sql = sql.Remove(top.Index, top.Length) + " LIMIT " + top.Groups[1].Value;
            return sql;
        }
        #endregion
    }
}
