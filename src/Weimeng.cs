/*
 * Resolves a scanned phone number or card code to a local customer member record and links it to a
 * remote member identifier (wid). DownCustomerVipInfo asks the remote member API for details,
 * first by the lookup kind given by ScanType and then by the other kind. If local members match,
 * it links one of them; if none match, it builds and saves a new member row from the remote data
 * plus extra user, guide and store lookups. Every remote call goes through DoPost, which fetches
 * an access token through GetToken whenever the shared static strToken is empty.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Regent.Generic;
using Regent.LocalBusiness;
using Torvoza.Com.Agent;
using Torvoza.Common;
using Torvoza.Core;
using Torvoza.Fgs.Agent;
using Torvoza.Vip.Agent;

namespace Torvoza.Eip
{
    /// <summary>
    /// 微盟会员接口
    /// </summary>
    public class Weimeng : VIPExtendObject
    {
        #region 静态变量
        /// <summary>
        /// Shared by all instances and every DoPost call; an empty value makes the next DoPost
        /// request a fresh token first.
        /// </summary>
        private static string strToken = "";
        #endregion

        #region 接口实现
        /// <summary>
        /// 查询客户VIP信息
        /// </summary>
        /// <param name="code">查询代码</param>
        /// <param name="args">附加查询参数信息</param>
        /// <returns>查询到的会员数据</returns>
        public override object DownCustomerVipInfo(string code, Dictionary<string, object> args)
        {
            // ScanType 0 means the code is a phone number; any other value means it is a member
            // card code.
            int scanType = ConvertService.ConvertToInt(args["ScanType"]);
            // Clearing the cached token makes the first request of each lookup obtain a new token
            // through GetToken.
            strToken = string.Empty;
            JObject jsonRes = GetCustomerVipInfo(code, scanType == 0 ? 0 : 1);

            // A missing response, missing data or nonzero errcode counts as a miss, so the lookup
            // is retried with the other kind. With ScanType 0, for example, the code is first sent
            // as a phone and then as a card code.
            if (jsonRes == null || (jsonRes != null && jsonRes["data"] == null) || ConvertService.ConvertToInt64(jsonRes["code"]["errcode"]) != 0)
            {
                jsonRes = GetCustomerVipInfo(code, scanType == 0 ? 1 : 0);
            }

            // Reached only when one of the two lookups returned data with errcode 0; otherwise the
            // method falls through to return null.
            if (jsonRes != null && jsonRes["data"] != null && ConvertService.ConvertToInt64(jsonRes["code"]["errcode"]) == 0)
            {
                JToken data = jsonRes["data"];
                string vipCode, tel, wid, rankName;
                // A remote member without a phone cannot be matched or created, so the original
                // code is returned unchanged.
                if (data == null || string.IsNullOrWhiteSpace(ConvertService.ConvertToString(data["phone"])))
                {
                    return code;
                }
                vipCode = ConvertService.ConvertToString(data["code"]).Trim();
                tel = ConvertService.ConvertToString(data["phone"]).Trim();
                wid = ConvertService.ConvertToString(data["wid"]).Trim();
                // With no card code from the remote side, the phone number also serves as the
                // member number for matching and for a newly created record.
                if (string.IsNullOrWhiteSpace(vipCode))
                {
                    vipCode = tel;
                }
                rankName = ConvertService.ConvertToString(data["rankName"]); // 会员等级名称
                // Selects active local members (Flag 0, Status normal or blank) whose mobile,
                // telephone or member number equals the phone, or whose member number equals the
                // remote card code. Single quotes are doubled so the values stay inside the SQL
                // string literals.
                DataTable dtVip = Generic.GetTableData("CustomerVip", "Vip, MobileTel, VipGrade",
                    " AND ISNULL(Flag, 0) = 0 AND (Status = '正常' OR ISNULL(Status, '') = '') AND (MobileTel = '" + tel.Replace("'", "''") + "' OR Tel = '" + tel.Replace("'", "''") + "' OR Vip = '" + tel.Replace("'", "''") +
                    "' OR Vip = '" + vipCode.Replace("'", "''") + "') ").Tables[0];
                if (GenericCommon.IsHasRow(dtVip))
                {
                    // Exactly one match: that member is linked to the wid, and the phone or member
                    // number is returned according to ScanType.
                    if (dtVip.Rows.Count == 1)
                    {
                        vipCode = ConvertService.ConvertToString(dtVip.Rows[0]["Vip"]).Trim();
                        tel = ConvertService.ConvertToString(dtVip.Rows[0]["MobileTel"]).Trim();
                        Torvoza.Fgs.Agent.CustomerVip.ModifyWidByVIP(wid, vipCode);
                        return scanType == 0 ? tel : vipCode;
                    }
                    EnumerableRowCollection<DataRow> all = dtVip.AsEnumerable();
                    // With several matches, those whose local grade equals the remote rank name
                    // are preferred. A single grade match wins at once; several replace the
                    // candidate set, and no grade match leaves it unchanged.
                    if (!string.IsNullOrWhiteSpace(rankName))
                    {
                        var sameGrade = all.Where(x => ConvertService.ConvertToString(x["VipGrade"]).Equals(rankName));
                        if (sameGrade.Count() > 0)
                        {
                            if (sameGrade.Count() == 1)
                            {
                                vipCode = ConvertService.ConvertToString(sameGrade.First()["Vip"]).Trim();
                                tel = ConvertService.ConvertToString(sameGrade.First()["MobileTel"]).Trim();
                                Torvoza.Fgs.Agent.CustomerVip.ModifyWidByVIP(wid, vipCode);
                                return scanType == 0 ? tel : vipCode;
                            }
                            all = sameGrade;
                        }
                    }
                    // Until the grade group below picks one, the first remaining candidate is the
                    // local member that gets linked.
                    vipCode = ConvertService.ConvertToString(all.First()["Vip"]).Trim();
                    tel = ConvertService.ConvertToString(all.First()["MobileTel"]).Trim();

                    // 同一个微盟号绑定了多张会员卡的，按会员等级组中的等级选择绑定的会员卡。
                    string vipGradeGroup = BusinessCommon.GetChannelOption("Cust_VIPGradeGroup", GlobalObject.ShopID);
                    // Only when a grade group is configured for the shop are candidates ranked by
                    // the grades in that group; otherwise the first candidate is kept.
                    if (!string.IsNullOrWhiteSpace(vipGradeGroup))
                    {
                        EnumerableRowCollection<DataRow> vipGrades = GenericBusiness.GetTableData("VipGrade", "VipGrade, NotIntegral",
                            " AND VipGradeGroup = '" + vipGradeGroup.Replace("'", "''") + "' ").AsEnumerable();
                        // Joins candidates to the grades of the configured group by grade name.
                        // Candidates whose grade is not in the group drop out. Because the second
                        // ordering sorts only by NotIntegral, grades whose NotIntegral converts to
                        // false come ahead of those where it is true. Among equal keys the stable
                        // sort keeps the earlier order, so the first such candidate is picked.
                        var groupPick = all.Join(vipGrades, VIP => VIP["VipGrade"].ToString(), Grade => Grade["VipGrade"].ToString(), (VIP, Grade) => new
                        {
                            Vip = ConvertService.ConvertToString(VIP["Vip"]),
                            MobileTel = VIP["MobileTel"],
                            VipGrade = Grade["VipGrade"],
                            NotIntegral = Grade["NotIntegral"]
                        }).OrderByDescending(x => string.IsNullOrWhiteSpace(ConvertService.ConvertToString(x.VipGrade))).OrderBy(x => ConvertService.ConvertToBool(x.NotIntegral)).FirstOrDefault();
                        // When the join is empty, vipCode and tel keep the first candidate's values.
                        if (groupPick != null)
                        {
                            vipCode = ConvertService.ConvertToString(groupPick.Vip).Trim();
                            tel = ConvertService.ConvertToString(groupPick.MobileTel).Trim();
                        }
                    }
                    // Several matches still end with exactly one member linked to the wid,
                    // whichever candidate the steps above chose.
                    Torvoza.Fgs.Agent.CustomerVip.ModifyWidByVIP(wid, vipCode);
                    return scanType == 0 ? tel : vipCode;
                }

                // 创建新的VIP会员
                DataSet dsWx = Torvoza.Vip.Agent.CustomerVip.SelectByID("", false);
                dsWx.Tables["CustomerVip"].Rows.Clear();
                dsWx.Tables["CustomerVipChildren"].Rows.Clear();

                DataRow nwRow = dsWx.Tables["CustomerVip"].NewRow();
                dsWx.Tables["CustomerVip"].Rows.Add(nwRow);
                // 初始化会员标志为微盟会员
                if (dsWx.Tables["CustomerVip"].Columns.Contains("RZT_Source"))
                {
                    nwRow["RZT_Source"] = "weimeng";
                }
                DateTime inputDate = Torvoza.Com.Agent.Common.GetServerDate();
                DateTime cardPublishTime = Common.ConvertStringToDateTime(ConvertService.ConvertToString(data["cardPublishTime"]));
                // A MinValue or MaxValue result means no usable issue date, so the server date is
                // used instead.
                if (cardPublishTime == DateTime.MinValue || cardPublishTime == DateTime.MaxValue)
                {
                    cardPublishTime = inputDate;
                }
                nwRow["BegainDate"] = cardPublishTime.Date;
                // The expiry is set to year 2999 on the issue date's month and day. A card issued
                // in 2020 gives 979 years and expires in 2999. An issue year of 2999 or later
                // gives 0 or less, so one year is added.
                int years = 2999 - cardPublishTime.Year;
                if (!(years > 0))
                    years = 1;
                DateTime expireDate = cardPublishTime.Date.AddYears(years);
                nwRow["ExpireDate"] = expireDate.Date;

                string name = ConvertService.ConvertToString(data["name"]);
                // With no remote name, the user's source records are scanned for nicknames. The
                // loop does not stop at the first match, so the last nonblank nickname wins; if
                // there is none, the name stays blank.
                if (string.IsNullOrWhiteSpace(name))
                {
                    JObject userRes = GetUserInfoByWid(wid);

                    if (userRes != null && userRes["data"] != null && ConvertService.ConvertToInt64(userRes["code"]["errcode"]) == 0)
                    {
                        JToken userData = userRes["data"];
                        if (userData != null)
                        {
                            JToken sources = userData["sourceObjectList"];

                            if (sources != null)
                            {
                                foreach (JToken source in sources)
                                {
                                    var sourceData = source["sourceData"];
                                    if (sourceData != null && sourceData.Children().Count() > 0)
                                    {
                                        if (!string.IsNullOrWhiteSpace(ConvertService.ConvertToString(sourceData["nickname"])))
                                        {
                                            name = ConvertService.ConvertToString(sourceData["nickname"]);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                nwRow["Name"] = name;
                // Only a sex value of 2 maps to female; any other value, including a missing one,
                // is stored as male.
                nwRow["Sex"] = ConvertService.ConvertToInt(data["sex"]) == 2 ? "女" : "男";
                DateTime birthday = Common.ConvertStringToDateTime(ConvertService.ConvertToString(data["birthday"])).Date;
                // An unreadable birthday becomes 1900-01-01, and the constellation is derived from
                // that stored date.
                if (birthday == DateTime.MinValue || birthday == DateTime.MaxValue)
                    birthday = new DateTime(1900, 1, 1);
                nwRow["BirthDate"] = birthday;
                nwRow["Constellation"] = Common.GetConstellation(birthday);

                // A failed guide lookup leaves both salesperson fields unset; when it succeeds,
                // the guide's job number fills both fields.
                JObject guiderRes = GetCustomerGuiderByWid(wid);

                if (guiderRes != null && guiderRes["data"] != null && ConvertService.ConvertToInt64(guiderRes["code"]["errcode"]) == 0)
                {
                    JToken guider = guiderRes["data"];
                    if (guider != null)
                    {
                        nwRow["BusinessManID"] = ConvertService.ConvertToString(guider["jobNumber"]);
                        nwRow["MaiBuisnessManID"] = ConvertService.ConvertToString(guider["jobNumber"]);
                    }
                }

                nwRow["Vip"] = vipCode;
                nwRow["MobileTel"] = tel;
                nwRow["wid"] = wid;
                nwRow["Discount"] = 1;
                nwRow["Posted"] = 1;
                if (nwRow.Table.Columns.Contains("Operator"))
                    nwRow["Operator"] = GlobalObject.UserID;
                nwRow["JBUser"] = GlobalObject.UserName;
                nwRow["PostUser"] = GlobalObject.UserID;
                nwRow["Input_Date"] = inputDate;
                nwRow["UpdateTime"] = inputDate;
                nwRow["PostedDate"] = inputDate;
                // Overwrites the begin date set from the card issue date with the server date, so
                // the saved begin date is the creation day.
                nwRow["BegainDate"] = inputDate.Date;
                nwRow["isExchange"] = 0;
                nwRow["Status"] = "正常";
                nwRow["Remark"] = "拉取微盟会员自动生成";
                // The initial password is produced from the phone number by Common.GetPassword.
                nwRow["Passwords"] = Common.GetPassword(tel);

                // 获取客户门店号信息 2019-11-26
                string storeNumber = string.Empty;
                // The remote store id is mapped to a local store number by paging through the
                // merchant's store list 20 stores at a time. When no store id is given, or no
                // match is found, the customer's store falls back to the current shop.
                string storeId = ConvertService.ConvertToString(data["storeId"]);
                if (!string.IsNullOrWhiteSpace(storeId))
                {
                    JObject storeRes = GetStoreList(1, 20);

                    if (storeRes != null && storeRes["data"] != null && ConvertService.ConvertToInt64(storeRes["code"]["errcode"]) == 0)
                    {
                        var pageList = storeRes["data"]["pageList"];

                        foreach (JToken store in pageList)
                        {
                            if (storeId.Equals(ConvertService.ConvertToString(store["id"]), StringComparison.OrdinalIgnoreCase))
                            {
                                storeNumber = ConvertService.ConvertToString(store["storeNumber"]);
                                break;
                            }
                        }
                        int totalCount = ConvertService.ConvertToInt(storeRes["data"]["totalCount"]);

                        // Further pages are fetched only when page one did not match and more than
                        // 20 stores exist. For example, totalCount 45 gives 45 / 20 = 2 remainder
                        // 5, so there are 3 pages, and pages 2 and 3 are requested.
                        if (string.IsNullOrWhiteSpace(storeNumber) && totalCount > 20)
                        {
                            int totalPage = 0;
                            if (totalCount % 20 == 0)
                                totalPage = totalCount / 20;
                            else
                                totalPage = totalCount / 20 + 1;

                            for (int i = 2; i <= totalPage; i++)
                            {
                                storeRes = GetStoreList(i, 20);

                                if (storeRes != null && storeRes["data"] != null && ConvertService.ConvertToInt64(storeRes["code"]["errcode"]) == 0)
                                {
                                    pageList = storeRes["data"]["pageList"];

                                    foreach (JToken store in pageList)
                                    {
                                        if (storeId.Equals(ConvertService.ConvertToString(store["id"]), StringComparison.OrdinalIgnoreCase))
                                        {
                                            storeNumber = ConvertService.ConvertToString(store["storeNumber"]);
                                            // This break leaves only the store scan of the current
                                            // page; the page loop goes on to its last page.
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                nwRow["Customer_Id"] = string.IsNullOrWhiteSpace(storeNumber) ? GlobalObject.ShopID : storeNumber;
                nwRow["OriginalCustomer"] = GlobalObject.ShopID;

                // The remote rank name is used only if it exists as a local grade record;
                // otherwise the default grade applies.
                if (!string.IsNullOrWhiteSpace(rankName) && Generic.BillIsExists("VipGrade", "VipGrade", rankName, string.Empty))
                {
                    nwRow["VipGrade"] = rankName; // 会员等级通过微盟接口返回来确定
                }
                else
                {
                    nwRow["VipGrade"] = Common.GetDefaultVipGrade();
                }
                // The saved member number is vipCode, which may be the phone number if the remote
                // side gave no card code.
                Torvoza.Vip.Agent.CustomerVip.Save(dsWx, false, vipCode, false, GlobalObject.UserID);
                return scanType == 0 ? tel : vipCode;
            }
            // Null means neither remote lookup returned usable member data.
            return null;
        }

        // 获取客户会员信息
        private JObject GetCustomerVipInfo(string vipCode, int scanType)
        {
            try
            {
                // With scanType 0 the value is sent as the phone field; with any other value it is
                // sent as the card code field. The value is concatenated into the JSON text as
                // given.
                string s = scanType == 0 ? "\"phone\":\"" + vipCode + "\"" : "\"code\":\"" + vipCode + "\"";
                GenericObject.WriteTextLog("\r\n--------***接口调用日志***--------#通过手机号获取客户信息#会员卡Code" + vipCode);
                string jsonParam = "{ \"type\":0," + s + ",\"isNeedTagsInfo\":\"false\"}";
                string url = "https://dopen.weimob.com/api/1_0/mc/member/getMemberDetail";
                // Exceptions from DoPost, such as HTTP or parse failures, are logged below and
                // turned into a null result. Callers therefore treat null the same as an error
                // response.
                JObject jsonRes = DoPost(url, jsonParam);
                GenericObject.WriteTextLog("\r\n--------***接口调用日志***--------#通过手机号获取客户信息#操作结束");
                return jsonRes;
            }
            catch (Exception E)
            {
                GenericObject.WriteTextLog("WeimengVIP(GetCustomerVipInfoByMobile)" + E.ToString());
            }
            return null;
        }

        // 获取客户会员信息
        private JObject GetCustomerVipInfoByMobile(string vipCode)
        {
            try
            {
                GenericObject.WriteTextLog("\r\n--------***接口调用日志***--------#通过手机号获取客户信息#会员卡Code" + vipCode);
                // Always sends the value as a phone number; it is the same request as
                // GetCustomerVipInfo with scanType 0.
                string jsonParam = "{ \"type\":0,\"phone\":\"" + vipCode + "\",\"isNeedTagsInfo\":\"false\"}";
                string url = "https://dopen.weimob.com/api/1_0/mc/member/getMemberDetail";
                JObject jsonRes = DoPost(url, jsonParam);
                GenericObject.WriteTextLog("\r\n--------***接口调用日志***--------#通过手机号获取客户信息#操作结束");
                return jsonRes;
            }
            catch (Exception E)
            {
                GenericObject.WriteTextLog("WeimengVIP(GetCustomerVipInfoByMobile)" + E.ToString());
            }
            return null;
        }

        // 根据wid获取用户信息
        private JObject GetUserInfoByWid(string wid)
        {
            try
            {
                GenericObject.WriteTextLog("\r\n--------***接口调用日志***--------#根据wid获取用户信息#wid:" + wid);
                Dictionary<string, string> dictionary = new Dictionary<string, string>
                {
                    {"wid",wid},
                };

                // The wid is sent as the only field of the JSON request body.
                string jsonParam = Common.GetJsonString(dictionary);
                string url = "https://dopen.weimob.com/api/1_0/uc/user/getUserInfo";
                JObject jsonRes = DoPost(url, jsonParam);
                GenericObject.WriteTextLog("\r\n--------***接口调用日志***--------#根据wid获取用户信息#操作结束");
                return jsonRes;
            }
            catch (Exception E)
            {
                GenericObject.WriteTextLog("WeimengVIP(GetUserInfoByWid)" + E.ToString());
            }
            return null;
        }

        // 根据wid获取客户的导购
        private JObject GetCustomerGuiderByWid(string wid)
        {
            try
            {
                GenericObject.WriteTextLog("\r\n--------***接口调用日志***--------#根据wid查询客户的专属导购#wid:" + wid);
                Dictionary<string, string> dictionary = new Dictionary<string, string>
                {
                    {"customerWid",wid},
                };

                // The request body carries the wid under the customerWid key.
                string jsonParam = Common.GetJsonString(dictionary);
                string url = "https://dopen.weimob.com/api/1_0/ec/guide/getCustomerGuider";
                JObject jsonRes = DoPost(url, jsonParam);
                GenericObject.WriteTextLog("\r\n--------***接口调用日志***--------#根据wid查询客户的专属导购#操作结束");
                return jsonRes;
            }
            catch (Exception E)
            {
                GenericObject.WriteTextLog("WeimengVIP(GetCustomerGuiderByWid)" + E.ToString());
            }
            return null;
        }

        // 获取商户的门店分页列表
        private JObject GetStoreList(int pageNum, int pageSize)
        {
            try
            {
                GenericObject.WriteTextLog("\r\n--------***接口调用日志***--------#获取商户的门店分页列表#");
                // Requests include the head store and exclude deleted stores. Page numbers start
                // at 1, matching the loop in DownCustomerVipInfo.
                Dictionary<string, string> dictionary = new Dictionary<string, string>
                {
                    {"pageNum",pageNum.ToString()},
                    {"pageSize",pageSize.ToString()},
                    {"containHeadStore","1"},
                    {"needDeleteStore","0"},
                };

                string jsonParam = Common.GetJsonString(dictionary);
                string url = "https://dopen.weimob.com/api/1_0/ec/merchant/queryStoreList";
                JObject jsonRes = DoPost(url, jsonParam);
                GenericObject.WriteTextLog("\r\n--------***接口调用日志***--------#获取商户的门店分页列表#操作结束");
                return jsonRes;
            }
            catch (Exception E)
            {
                GenericObject.WriteTextLog("WeimengVIP(GetStoreList)" + E.ToString());
            }
            return null;
        }
        #endregion

        #region private static void GetToken()
        /// <summary>
        /// 获取Token
        /// </summary>
        private static void GetToken()
        {
            GenericObject.WriteTextLog("\r\n--------***接口调用日志***--------#请求接口#开始#GetToken");
            GenericObject.WriteTextLog("\r\n--------***接口调用日志***--------#RefreshToken");

            // The token is refreshed first, so the SessionKey read below from the stored
            // authorization row is the refreshed one.
            TokenCoil.RefreshToken("weimeng");

            GenericObject.WriteTextLog("\r\n--------***接口调用日志***--------#RefreshTokenEnd");

            DataTable dt = Common.GetCustomerAuthorizationInfo("weimeng");

            // If no authorization row exists, strToken stays as it was, and the request is then
            // sent with that token value.
            if (dt != null && dt.Rows.Count > 0)
            {
                strToken = ConvertService.ConvertToString(dt.Rows[0]["SessionKey"]);
            }
            GenericObject.WriteTextLog("\r\n--------***接口调用日志***--------#GetToken#结束#");
        }
        #endregion

        #region public static JObject DoPost(string url, string jsonParam)
        /// <summary>
        /// 链接微盟服务
        /// </summary>
        /// <param name="url"></param>
        /// <param name="jsonParam"></param>
        /// <returns></returns>
        public static JObject DoPost(string url, string jsonParam)
        {
            // A token is requested only when the shared token is empty; a non-empty token is
            // reused as is.
            if (string.IsNullOrWhiteSpace(strToken))
                GetToken();
            GenericObject.WriteTextLog("\r\n--------***接口调用日志***--------#请求接口#开始#URL#" + url);
            GenericObject.WriteTextLog("\r\n--------***接口调用日志***--------#请求接口#开始#JSON#" + jsonParam);
            // The token goes in the accesstoken query parameter, and the JSON goes in the POST
            // body.
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url + "?accesstoken=" + strToken);//适用于三方平台模式的请求传输，非三方平台不用接收wx_access_token参数
            httpWebRequest.Method = "POST";
            httpWebRequest.ContentType = "application/json;charset=UTF-8";
            // ContentLength must be the UTF-8 byte count, not the character count, or non-ASCII
            // values such as Chinese names would make the two disagree.
            byte[] requestBytes = Encoding.UTF8.GetBytes(jsonParam);
            int byteLength = requestBytes.Length;
            httpWebRequest.ContentLength = byteLength;
            Stream requestStream = httpWebRequest.GetRequestStream();
            requestStream.Write(requestBytes, 0, byteLength);
            requestStream.Close();
            //获取响应结果
            HttpWebResponse httpWebRes = (HttpWebResponse)httpWebRequest.GetResponse();
            Stream responseStream = httpWebRes.GetResponseStream();
            StreamReader streamReader = new StreamReader(responseStream, Encoding.GetEncoding("utf-8"));
            string res = streamReader.ReadToEnd();
            streamReader.Close();
            responseStream.Close();
            GenericObject.WriteTextLog("\r\n--------***接口调用日志***--------#请求接口#完成#结果" + res);
            // 返回为JSON,JSON.net解析可以解析Object[]对象
            return JsonConvert.DeserializeObject(res) as JObject;
        }
        #endregion
    }
}
