/*
 * Resolves a Yun Mall member uid to a local VIP identifier and creates a local CustomerVip record
 * when none matches. DownCustomerVipInfo first looks for a row already bound to the uid. If none
 * is found, it loads shop credentials into static fields through GetCustomerInfo, then fetches the
 * member's core profile and level with CallApi. CallApi signs each call with an MD5 over the
 * sorted parameters wrapped in the app secret, then posts it with PostResponse. A local row
 * matched by phone gets the uid bound to it; with no match, a new record is built and saved, and
 * the default grade can be pushed back to the remote member.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Regent.Generic;
using Torvoza.Com.Agent;
using Torvoza.Common;
using Torvoza.Core;
using Torvoza.Fgs.Agent;
using Torvoza.Vip.Agent;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography;
using System.Text;

namespace Torvoza.Eip
{
    /// <summary>
    /// 云Mall会员中心
    /// </summary>
    public class YunMall : VIPExtendObject
    {
        #region 下载会员信息
        /// <summary>
        /// 下载会员信息
        /// </summary>
        public override object DownCustomerVipInfo(string uid, Dictionary<string, object> args)
        {
            // args must contain ScanType; a missing key makes the Dictionary indexer throw
            // KeyNotFoundException.
            int scanType = ConvertService.ConvertToInt(args["ScanType"]);
            // Prefers a row with Status 正常, then a blank status, then any other status, so a
            // voided binding is used only when no active one exists.
            DataTable tb = Generic.GetTableData("CustomerVip", "TOP 1 Vip, MobileTel ", $" AND YunMallUID = '{EscapeSql(uid)}' ORDER BY CASE ISNULL(Status,'') WHEN '正常' THEN 0 WHEN '' THEN 1 ELSE 2 END ").Tables[0];
            if (GenericCommon.IsHasRow(tb))//代表本地存在会员信息
            {
                //手机卡返回会员 会员卡返回卡号
                return scanType == 0 ? ConvertService.ConvertToString(tb.Rows[0]["MobileTel"]).Trim() : ConvertService.ConvertToString (tb.Rows[0]["Vip"]).Trim();
            }
            else
            {
                // Refreshes the static AppKey, AppSecret and SaaId. When no authorization row
                // exists, the previous values stay, so a SaaId loaded by an earlier call may still
                // be used.
                GetCustomerInfo();//获取店铺授权信息
                if (string.IsNullOrWhiteSpace(SaaId))
                {
                    GenericCommon.WriteTextLog("\r\n--------***接口调用日志***--------#未获取到店铺授权信息");
                    // Without a SaaId the uid is returned unchanged, so the caller receives the
                    // scanned value rather than null.
                    return uid;
                }
                // SaaId is placed into the JSON without quotes, so it must be numeric text;
                // otherwise deserialisation in CallApi throws.
                string strRet = CallApi("userapi/v1/user/base/userCoreBaseOpenApi/queryUserCoreInfo", "{\"saasId\":" + SaaId + ",\"uid\":\"" + uid + "\"}");
                JObject result = JsonConvert.DeserializeObject(strRet) as JObject;
                // Requires code "success" in any letter case, a non-empty userCoreDTO and
                // busiIdentity "member"; anything else returns null.
                if (result != null && result["data"] != null && ConvertService.ConvertToString(result["code"]).Trim().ToLower() == "success"
                    && result["data"]["userCoreDTO"] != null && result["data"]["userCoreDTO"].Count() > 0 && ConvertService.ConvertToString(result["data"]["userCoreDTO"]["busiIdentity"]).Trim().ToLower()=="member")
                {
                    string strVip = string.Empty, strMobile = string.Empty;
                    JToken jtUserCoreDTO = result["data"]["userCoreDTO"];
                    // The uid is replaced by the value the server returns, and that value is what
                    // gets bound locally.
                    uid = ConvertService.ConvertToString(jtUserCoreDTO["uid"]).Trim();
                    strMobile = ConvertService.ConvertToString(jtUserCoreDTO["phone"]).Trim();
                    // Looks for active local rows whose MobileTel, Tel or Vip equals the remote
                    // phone number.
                    tb = Generic.GetTableData("CustomerVip", "TOP 1 Vip, MobileTel, VipGrade ", " AND Status = '正常' AND (MobileTel = '" + EscapeSql(strMobile) + "' OR Tel = '" + EscapeSql(strMobile) + "' OR Vip = '" + EscapeSql(strMobile) + "') ").Tables[0];

                    // vipGrade stays empty unless the level call succeeds, reports isMember, and
                    // includes a memberLevelRecord.
                    string vipGrade = string.Empty;
                    //查询会员等级
                    strRet = CallApi("userapi/v1/user/member/memberOpenApi/queryLevelByUidAndLevelType", "{\"saasId\":" + SaaId + ",\"uid\":\"" + uid + "\"}");
                    JObject levelResult = JsonConvert.DeserializeObject(strRet) as JObject;
                    if (levelResult != null && levelResult["data"] != null && ConvertService.ConvertToString(levelResult["code"]).Trim().ToLower() == "success")
                    {
                        if (ConvertService.ConvertToBool(levelResult["data"]["isMember"]) && levelResult["data"]["memberLevelRecord"] != null)
                        {
                            vipGrade = ConvertService.ConvertToString(levelResult["data"]["memberLevelRecord"]["levelTitle"]);
                        }
                    }
                    //判断当前会员是否存在
                    if (GenericCommon.IsHasRow(tb))
                    {
                        //只有一个
                        if (tb.Rows.Count == 1)
                        {
                            strVip = ConvertService.ConvertToString(tb.Rows[0]["Vip"]).Trim();
                            strMobile = ConvertService.ConvertToString(tb.Rows[0]["MobileTel"]).Trim();
                            // Records the uid against the matched Vip, so the next scan of this
                            // uid is answered by the first query without any API call.
                            Generic.UpdataFileValueWhere("CustomerVip", "YunMallUID", uid, "string", "Vip", strVip, "string");
                            return scanType == 0 ? strMobile : strVip;
                        }
                        else
                        {
                            // With several candidates, rows whose VipGrade equals the remote level
                            // title are preferred. One such row is chosen outright, several narrow
                            // the set, and none leaves all rows in play.
                            var filData = tb.AsEnumerable();
                            if (!string.IsNullOrWhiteSpace(vipGrade))
                            {
                                var sameGrade = filData.Where(x => ConvertService.ConvertToString(x["VipGrade"]).Equals(vipGrade));
                                if (sameGrade.Count() > 0)
                                {
                                    if (sameGrade.Count() == 1)
                                    {
                                        strVip = ConvertService.ConvertToString(sameGrade.First()["Vip"]).Trim();
                                        strMobile = ConvertService.ConvertToString(sameGrade.First()["MobileTel"]).Trim();
                                        Generic.UpdataFileValueWhere("CustomerVip", "YunMallUID", uid, "string", "Vip", strVip, "string");
                                        return scanType == 0 ? strMobile : strVip;
                                    }
                                    else filData = sameGrade;
                                }
                            }
                            // The grade group comes from the channel option for the current shop.
                            // The join drops candidates whose grade is not in that group.
                            var vipGradeGroup = BusinessCommon.GetChannelOption("Cust_VIPGradeGroup", GlobalObject.ShopID);
                            var grades = Regent.LocalBusiness.GenericBusiness.GetTableData("VipGrade", "VipGrade, NotIntegral", $" AND VipGradeGroup = '{vipGradeGroup}' ").AsEnumerable();
                            var joined = filData
                                .Join(grades,
                                     VIP => VIP["VipGrade"].ToString(),
                                     Grade => Grade["VipGrade"].ToString(),
                                     (VIP, Grade) => new { Vip = ConvertService.ConvertToString(VIP["Vip"]), MobileTel = VIP["MobileTel"], VipGrade = Grade["VipGrade"], NotIntegral = Grade["NotIntegral"] });
                            // The later OrderBy puts rows with NotIntegral false first. Because
                            // OrderBy is stable, ties keep the blank-grade-first order set by the
                            // preceding sort.
                            var selected = joined.OrderByDescending(x => string.IsNullOrWhiteSpace(ConvertService.ConvertToString(x.VipGrade))).OrderBy(x => ConvertService.ConvertToBool(x.NotIntegral)).FirstOrDefault();
                            strVip = ConvertService.ConvertToString(selected.Vip).Trim();
                            strMobile = ConvertService.ConvertToString(selected.MobileTel).Trim();

                            Generic.UpdataFileValueWhere("CustomerVip", "YunMallUID", uid, "string", "Vip", strVip, "string");
                            return scanType == 0 ? strMobile : strVip;
                        }
                    }
                    else
                    {
                        // The dataset returned for an empty ID serves as a schema template; both
                        // tables are cleared so that only the new row is saved.
                        DataSet data = Torvoza.Vip.Agent.CustomerVip.SelectByID("", false);
                        data.Tables["CustomerVip"].Rows.Clear();
                        data.Tables["CustomerVipChildren"].Rows.Clear();
                        DataRow dr = data.Tables["CustomerVip"].NewRow();
                        data.Tables["CustomerVip"].Rows.Add(dr);

                        if (data.Tables["CustomerVip"].Columns.Contains("RZT_Source"))
                        {
                            dr["RZT_Source"] = "yunmall";
                        }
                        DateTime dtInput = Common.ConvertStringToDateTime(ConvertService.ConvertToString(jtUserCoreDTO["createTime"]));
                        DateTime dtPosted = Common.ConvertStringToDateTime(ConvertService.ConvertToString(jtUserCoreDTO["updateTime"]));
                        dr["BegainDate"] = dtInput.Date;
                        // Expiry lands in year 2999 on the creation day and month; for example, a
                        // creation year of 2023 adds 976 years. A creation year of 2999 or later
                        // adds one year instead.
                        int year = 2999 - dtInput.Year;
                        if (year <= 0) year = 1;
                        DateTime expireDate = dtInput.Date.AddYears(year);
                        dr["ExpireDate"] = expireDate.Date;
                        dr["Name"] = ConvertService.ConvertToString(jtUserCoreDTO["nickName"]);
                        // Gender 1 maps to 男, 2 to 女, and any other value to null.
                        dr["Sex"] = ConvertService.ConvertToInt(jtUserCoreDTO["gender"])==1? "男": ConvertService.ConvertToInt(jtUserCoreDTO["gender"]) == 2?"女": null;
                        DateTime birthDate = Common.ConvertStringToDateTime(ConvertService.ConvertToString(jtUserCoreDTO["birthday"])).Date;
                        // The Min and Max sentinel values are replaced by the fixed fallback birth
                        // date before the constellation is derived from it.
                        if (birthDate == DateTime.MinValue || birthDate == DateTime.MaxValue) birthDate = new DateTime(1900, 1, 1);
                        dr["BirthDate"] = birthDate;
                        dr["Constellation"] = Common.GetConstellation(birthDate);
                        // The phone number serves as both the Vip code and the mobile number for
                        // records created here.
                        dr["Vip"] = strMobile;
                        dr["MobileTel"] = strMobile;
                        dr["Email"] = ConvertService.ConvertToString(jtUserCoreDTO["email"]);
                        dr["Discount"] = 1;
                        dr["Posted"] = 1;
                        if (dr.Table.Columns.Contains("Operator")) dr["Operator"] = GlobalObject.UserID;
                        dr["JBUser"] = GlobalObject.UserName;
                        dr["PostUser"] = GlobalObject.UserID;
                        dr["Input_Date"] = dtInput;
                        dr["UpdateTime"] = dtPosted;
                        dr["PostedDate"] = Torvoza.Com.Agent.Common.GetServerDate();
                        dr["isExchange"] = 0;
                        // Remote status 0 maps to 正常; any other value, including a missing field,
                        // maps to 作废.
                        dr["Status"] = ConvertService.ConvertToInt(result["data"]["userCoreDTO"]["status"]) == 0 ?"正常":"作废";
                        dr["Remark"] = "拉取云Mall会员自动生成";
                        dr["Passwords"] = Common.GetPassword(strMobile);
                        dr["Customer_Id"] = GlobalObject.ShopID;
                        dr["OriginalCustomer"] = GlobalObject.ShopID;
                        dr["YunMallUID"] = uid;
                        if (jtUserCoreDTO["addressInfo"] != null)
                        {
                            dr["Province"] = ConvertService.ConvertToString(jtUserCoreDTO["provinceName"]);
                            dr["City"] = ConvertService.ConvertToString(jtUserCoreDTO["cityName"]);
                            dr["District"] = ConvertService.ConvertToString(jtUserCoreDTO["townshipName"]);
                            dr["Address"] = ConvertService.ConvertToString(jtUserCoreDTO["detailExt"]);
                            dr["PostCode"] = ConvertService.ConvertToString(jtUserCoreDTO["postCode"]);
                        }

                        // The remote level title is used only when the same grade exists locally;
                        // otherwise the local default grade is used.
                        if (!string.IsNullOrWhiteSpace(vipGrade) && Generic.BillIsExists("VipGrade", "VipGrade", vipGrade, string.Empty))
                        {
                            dr["VipGrade"] = vipGrade;
                        }
                        else
                        {
                            vipGrade = Common.GetDefaultVipGrade().Trim();
                            dr["VipGrade"] = vipGrade;
                            // When the option YunMallCustomerVIPGradeControlMode is "1", the
                            // default grade is pushed to the remote member. Its level is looked up
                            // by title, the first levelId is taken, and the adjust call's response
                            // is not inspected.
                            if (!string.IsNullOrWhiteSpace(vipGrade) && _WsRegentGeneric.GetOptions("YunMallCustomerVIPGradeControlMode") == "1")//等级调整网络调用  1 启用网络调用
                            {
                                // 调整会员等级
                                strRet = CallApi("userapi/v1/user/member/memberOpenApi/queryMemberLevelList", "{\"saasId\":" + SaaId + ",\"levelTitle\":\"" + vipGrade + "\"}");
                                JObject levelListResult = JsonConvert.DeserializeObject(strRet) as JObject;
                                if (levelListResult != null && levelListResult["data"] != null && ConvertService.ConvertToString(levelListResult["code"]).Trim().ToLower() == "success"
                                    && levelListResult["data"]["memberLevelDTOList"] != null && levelListResult["data"]["memberLevelDTOList"].Count() >0)
                                {
                                    var levelId = ConvertService.ConvertToString(levelListResult["data"]["memberLevelDTOList"][0]["levelId"]);
                                    strRet = CallApi("userapi/v1/user/member/memberOpenApi/adjustLevelForMember", "{\"saasId\":" + SaaId + ",\"uid\":\"" + uid + "\",\"levelId\":\"" + levelId + "\",\"isAlwaysEffective\":1,\"operatorUid\":\"" + SaaId + "\"}");
                                }
                            }
                        }
                        // After saving, the mobile number is returned whatever the scan type,
                        // since it also serves as the Vip code.
                        Torvoza.Vip.Agent.CustomerVip.Save(data, false, strMobile, false, GlobalObject.UserID);//新增会员
                        return strMobile;
                    }             
                }
                else return null;
            }
        }

        private static string EscapeSql(string value)
        {
            // Doubles single quotes for SQL string literals; for example, a'b becomes a''b.
            return value == null ? null : value.Replace("'", "''");
        }
        #endregion
        #region 应用级鉴权
        /// <summary>
        /// The IsDebugYunMall app setting switches CallApi to the test gateway.
        /// </summary>
        private static readonly string BaseUrl = "https://openapi.ym.qq.com/gateway";//正式环境
        private static readonly string DebugBaseUrl = "https://openapi.qa.ym.qq.com/gateway";//测试环境
        /// <summary>
        /// These static fields are shared by all instances and keep their values between calls.
        /// </summary>
        private static WebServiceRegentGeneric _WsRegentGeneric = new WebServiceRegentGeneric();
        private static string AppKey = "";
        private static string AppSecret = "";
        private static string SaaId = "";
        private static string strKSCustomerID = "";
        #region 获取企业授权信息
        /// <summary>
        /// Loads the yunmall authorization row and stores its AppKey, AppSecret and ShopID, the
        /// last of which becomes SaaId.
        /// </summary>
        private static void GetCustomerInfo()
        {
            GenericCommon.WriteTextLog("\r\n--------***接口调用日志***--------#GetCustomerInfo#开始");
            DataTable dtCustomer = Common.GetCustomerAuthorizationInfo("yunmall");
            if (dtCustomer != null && dtCustomer.Rows.Count > 0)
            {
                AppKey = ConvertService.ConvertToString(dtCustomer.Rows[0]["AppKey"]);
                AppSecret = ConvertService.ConvertToString(dtCustomer.Rows[0]["AppSecret"]);
                SaaId = ConvertService.ConvertToString(dtCustomer.Rows[0]["ShopID"]).Trim();
            }
            GenericCommon.WriteTextLog("\r\n--------***接口调用日志***--------#GetCustomerInfo#结束#SaaId:" + SaaId);
        }
        #endregion
        #region 调用API
        private static string strToken = "";
        /// <summary>
        /// Converts the method path into an API name by replacing slashes with dots; for example,
        /// "userapi/v1/user/base/…" becomes "userapi.v1.user.base…".
        /// </summary>
        private static string CallApi(string methodName, string json)
        {
            // The body is normalised to compact JSON before signing. sropRaw must be
            // byte-identical to the posted body.
            Dictionary<string, object> jsDict = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
            if (jsDict == null)
            {
                json = "{}";
            }
            else
            {
                json = Newtonsoft.Json.JsonConvert.SerializeObject(jsDict);
            }
            string ts = Common.ConvertDateToTimeStamp(DateTime.Now, true).ToString();
            Dictionary<string, string> sParas = new Dictionary<string, string>
            {
                { "sropApi", methodName.Replace("/", ".") },
                { "sropApiVersion", "1.0.0" },
                { "sropAppKey", AppKey },
                { "sropVersion", "1.0.0" },
                { "sropTimestamp", ts },
                { "sropRaw", json }
            };
            // GetSign signs every parameter including sropRaw, the body as it will be posted.
            string sopSign = GetSign (sParas, AppSecret);
            string requestUrl = BaseUrl;
            if (ConvertService.ConvertToBool(System.Configuration.ConfigurationManager.AppSettings["IsDebugYunMall"]))
            {
                requestUrl = DebugBaseUrl;
            }
            // The query string carries every signed value except sropRaw, which travels as the
            // request body.
            string url = requestUrl + "?sropApiVersion=1.0.0&sropVersion=1.0.0&sropAppKey=" + AppKey + "&sropSign=" + sopSign + "&sropTimestamp=" + ts + "&sropApi=" + methodName.Replace("/", ".");
            Dictionary<string, string> dicHeaders = new Dictionary<string, string> { { "tversion", "152-promotion-openapi" }  };
            return PostResponse(url, json, dicHeaders);
        }

        /// <summary>
        /// Concatenates the sorted key=value pairs between two copies of the secret and returns the
        /// lowercase hex MD5.
        /// </summary>
        private static string GetSign(IDictionary<string, string> parameters, string app_Secret)
        {
            // 第一步：把参数按名称排序
            IDictionary<string, string> sortedParams = new SortedDictionary<string, string>(parameters, StringComparer.Ordinal);
            // 第二步：把所有参数名'key和参数值value的拼接字符串,首尾是app_secret
            StringBuilder query = new StringBuilder();
            query.Append(app_Secret);
            foreach (KeyValuePair<string, string> pair in sortedParams)
            {
                // Pairs with an empty value are left out of the signed string.
                if (!string.IsNullOrEmpty(pair.Key) && !string.IsNullOrEmpty(pair.Value))
                {
                    query.Append(pair.Key).Append("=").Append(pair.Value).Append("&");
                }
            }
            // Removes the trailing &. CallApi always supplies the constant sropApiVersion and
            // sropVersion, so at least one pair is present and the removed character is always the
            // &.
            query.Length--;
            query.Append(app_Secret);
            // 第三步：使用MD5加密
            MD5 md5 = MD5.Create();
            byte[] result = md5.ComputeHash(Encoding.UTF8.GetBytes(query.ToString()));
            // 第四步：把二进制转化为小写的十六进制,最后签名sopSign
            StringBuilder sopSign = new StringBuilder();
            for (int i = 0; i < result.Length; i++)
            {
                // Sixteen hash bytes become a 32-character lowercase hex signature.
                sopSign.Append(result[i].ToString("x2"));
            }
            return sopSign.ToString();
        }

        /// <summary>
        /// Same transport as the instance version; a WebException on a non-success status
        /// propagates through CallApi to DownCustomerVipInfo, which does not catch it.
        /// </summary>
        public static string PostResponse(string url, string jsonParam, Dictionary<string, string> dicHeaders = null)
        {
            // This replaces the process-wide certificate callback for every later request.
            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(Common.RemoteCertificateValidate);
            HttpWebRequest httpCom = (HttpWebRequest)WebRequest.Create(url);
            httpCom.Method = "POST";
            httpCom.ContentType = "application/json;charset=UTF-8";
            byte[] buf = Encoding.UTF8.GetBytes(jsonParam);
            httpCom.ContentLength = buf.Length;

            if (dicHeaders != null)
            {
                foreach (var item in dicHeaders)
                {
                    httpCom.Headers.Add(item.Key, item.Value);
                }
            }

            Stream postData = httpCom.GetRequestStream();
            postData.Write(buf, 0, buf.Length);
            postData.Close();
            HttpWebResponse httpComResponse = (HttpWebResponse)httpCom.GetResponse();
            Stream responseStream = httpComResponse.GetResponseStream();
            StreamReader httpComStreamReader = new StreamReader(responseStream, Encoding.GetEncoding("utf-8"));
            string strRet = httpComStreamReader.ReadToEnd();
            httpComStreamReader.Close();
            responseStream.Close();

            GenericCommon.WriteTextLog("\r\n--------***接口调用日志***--------#接口：" + url + "#请求：" + jsonParam + "#返回：" + strRet);
            return strRet;
        }
        #endregion
        #endregion
    }
}
