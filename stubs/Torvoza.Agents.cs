// Stand-in for the ERP framework's agent assemblies (Torvoza.Fgs.Agent, Torvoza.Vip.Agent,
// Torvoza.Com.Agent): table access, the platform authorization rows and the member records, on the
// SQLite database of Database.cs. TokenCoil.RefreshToken stands in for the platforms' sign-in
// service and leaves the stored SessionKey as it is.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Stubs;

namespace Torvoza.Fgs.Agent
{
    /// <summary>
    /// 通用表操作
    /// </summary>
    public static class Generic
    {
        /// <summary>
        /// 查询表数据，条件以 " AND ..." 给出
        /// </summary>
        public static DataSet GetTableData(string tableName, string columns, string where)
        {
            DataSet data = new DataSet();
            data.Tables.Add(Regent.LocalBusiness.GenericBusiness.GetTableData(tableName, columns, where));
            return data;
        }

        /// <summary>
        /// 按字段值取另一字段的值，无数据时为 null
        /// </summary>
        public static object GetScaleData(string tableName, string field, string value, string returnField)
        {
            return Database.Scalar("SELECT " + returnField + " FROM " + tableName + " WHERE " + field + " = @p0", value);
        }

        /// <summary>
        /// 字段值是否存在
        /// </summary>
        public static bool BillIsExists(string tableName, string field, string value, string where)
        {
            return Convert.ToInt64(Database.Scalar("SELECT COUNT(*) FROM " + tableName + " WHERE " + field + " = @p0 " + where, value)) > 0;
        }

        /// <summary>
        /// 按条件更新一个字段
        /// </summary>
        public static void UpdataFileValueWhere(string tableName, string setField, object setValue, string setType, string whereField, object whereValue, string whereType)
        {
            Database.Execute("UPDATE " + tableName + " SET " + setField + " = @p0 WHERE " + whereField + " = @p1", setValue, whereValue);
        }
    }

    /// <summary>
    /// 平台授权
    /// </summary>
    public static class TokenCoil
    {
        /// <summary>
        /// 平台的授权信息
        /// </summary>
        public static DataSet GetCustomerAuthorizationInfo(string platformName)
        {
            return GetCustomerAuthorizationInfo(platformName, null);
        }

        /// <summary>
        /// 平台的授权信息，条件表的每行（Name、Data）为一个字段须等于的值
        /// </summary>
        public static DataSet GetCustomerAuthorizationInfo(string platformName, DataSet conditions)
        {
            string sql = "SELECT * FROM CustomerAuthorization WHERE PlatformName = @p0";
            List<object> values = new List<object> { platformName };
            if (conditions != null)
            {
                foreach (DataRow condition in conditions.Tables[0].Rows)
                {
                    sql += " AND " + condition["Name"] + " = @p" + values.Count;
                    values.Add(condition["Data"]);
                }
            }
            DataSet data = new DataSet();
            data.Tables.Add(Database.Query(sql, values.ToArray()));
            return data;
        }

        /// <summary>
        /// 刷新令牌（登录服务的替身，保留已存的 SessionKey）
        /// </summary>
        public static void RefreshToken(string platformName)
        {
        }
    }

    /// <summary>
    /// 会员（微盟）
    /// </summary>
    public static class CustomerVip
    {
        /// <summary>
        /// 保存会员的微盟 wid
        /// </summary>
        public static void ModifyWidByVIP(string wid, string vip)
        {
            Database.Execute("UPDATE CustomerVip SET wid = @p0 WHERE Vip = @p1", wid, vip);
        }
    }
}

namespace Torvoza.Vip.Agent
{
    /// <summary>
    /// 会员资料
    /// </summary>
    public static class CustomerVip
    {
        /// <summary>
        /// 会员资料（CustomerVip、CustomerVipChildren 两表）
        /// </summary>
        public static DataSet SelectByID(string vip, bool isLock)
        {
            DataSet data = new DataSet();
            foreach (string tableName in new[] { "CustomerVip", "CustomerVipChildren" })
            {
                DataTable table = Database.Query("SELECT * FROM " + tableName + " WHERE Vip = @p0", vip);
                table.TableName = tableName;
                data.Tables.Add(table);
            }
            return data;
        }

        /// <summary>
        /// 保存新增的行
        /// </summary>
        public static void Save(DataSet data, bool isEdit, string vip, bool isCheck, string userId)
        {
            foreach (DataTable table in data.Tables)
            {
                List<DataColumn> columns = table.Columns.Cast<DataColumn>().ToList();
                foreach (DataRow row in table.Rows)
                {
                    if (row.RowState == DataRowState.Added)
                        Database.Execute("INSERT INTO " + table.TableName + " (" + string.Join(", ", columns.Select(c => c.ColumnName)) + ") VALUES ("
                            + string.Join(", ", columns.Select(c => "@p" + c.Ordinal)) + ")", row.ItemArray);
                }
            }
        }
    }

    /// <summary>
    /// 会员等级
    /// </summary>
    public static class VipGrade
    {
        /// <summary>
        /// 等级分组的等级，分组为空时为全部等级
        /// </summary>
        public static DataTable SelectByGradeGroup(string gradeGroup, string columns)
        {
            string where = string.IsNullOrWhiteSpace(gradeGroup) ? "" : " WHERE VipGradeGroup = @p0";
            return Database.Query("SELECT " + columns + " FROM VipGrade" + where, gradeGroup);
        }
    }
}

namespace Torvoza.Com.Agent
{
    /// <summary>
    /// 公共服务
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// 服务器时间
        /// </summary>
        public static DateTime GetServerDate()
        {
            return DateTime.Now;
        }
    }
}
