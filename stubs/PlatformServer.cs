// Stand-in for the platforms' open API servers (Weimob, YouZan fusion connector, YunMall): one
// HttpListener on a loopback address that answers from the data file platforms.json, computing each
// answer from the request and the data. The fixed https hosts that the plug-ins name are mapped onto
// it with WebRequest.RegisterPrefix, and YouZan's gateway is the AppSettings key YouZanYongHeUrl, so
// no request leaves this machine.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Stubs
{
    /// <summary>
    /// 平台开放接口（本机替身）
    /// </summary>
    public static class PlatformServer
    {
        /// <summary>
        /// 平台数据（platforms.json）
        /// </summary>
        public static JsonObject Data;
        private static HttpListener listener;
        private static string baseUrl;

        #region 启动
        /// <summary>
        /// 读入平台数据；首次调用时在 url（如 http://127.0.0.1:18700/）上启动服务并映射平台域名
        /// </summary>
        public static void Start(string url, string dataFile)
        {
            Data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, dataFile))).AsObject();
            if (listener != null)
                return;
            baseUrl = url.TrimEnd('/');
            listener = new HttpListener();
            listener.Prefixes.Add(baseUrl + "/");
            listener.Start();
            Task.Run(Serve);
            foreach (string host in new[] { "https://dopen.weimob.com", "https://openapi.ym.qq.com", "https://openapi.qa.ym.qq.com" })
                WebRequest.RegisterPrefix(host, new Loopback());
        }

        /// <summary>
        /// 把平台域名的请求改发到本机服务
        /// </summary>
        private class Loopback : IWebRequestCreate
        {
            public WebRequest Create(Uri uri)
            {
                return WebRequest.CreateHttp(baseUrl + uri.PathAndQuery);
            }
        }

        private static async Task Serve()
        {
            while (true)
            {
                HttpListenerContext context = await listener.GetContextAsync();
                try
                {
                    HttpListenerRequest request = context.Request;
                    string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
                    string path = request.Url.AbsolutePath;
                    JsonObject answer = null;
                    if (path.StartsWith("/api/1_0/"))
                        answer = Weimob(request.QueryString["accesstoken"], path.Substring("/api/1_0/".Length), JsonNode.Parse(body));
                    if (path == "/open/gateway/MemberReverseDecodeRest/v1")
                        answer = YouZan(request.Headers, JsonNode.Parse(body));
                    if (path == "/gateway")
                        answer = YunMall(request.QueryString, body);
                    if (answer == null)
                    {
                        context.Response.StatusCode = 404;
                        continue;
                    }
                    byte[] bytes = Encoding.UTF8.GetBytes(answer.ToJsonString());
                    context.Response.ContentType = "application/json;charset=UTF-8";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                catch
                {
                    context.Response.StatusCode = 500;
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }
        #endregion

        #region 微盟
        private static JsonObject Weimob(string accessToken, string api, JsonNode body)
        {
            JsonNode weimob = Data["weimob"];
            if (accessToken != weimob["accesstoken"].ToString())
                return WeimobAnswer(40001, "invalid accesstoken", null);
            JsonNode data = null;
            switch (api)
            {
                case "mc/member/getMemberDetail":
                    data = body["phone"] != null ? Find(weimob["members"], "phone", body["phone"]) : Find(weimob["members"], "code", body["code"]);
                    break;
                case "uc/user/getUserInfo":
                    data = Find(weimob["users"], "wid", body["wid"]);
                    break;
                case "ec/guide/getCustomerGuider":
                    data = Find(weimob["guides"], "customerWid", body["customerWid"]);
                    break;
                case "ec/merchant/queryStoreList":
                    int pageNum = int.Parse(body["pageNum"].ToString()), pageSize = int.Parse(body["pageSize"].ToString());
                    JsonArray stores = weimob["stores"].AsArray();
                    data = new JsonObject
                    {
                        ["pageList"] = new JsonArray(stores.Skip((pageNum - 1) * pageSize).Take(pageSize).Select(store => store.DeepClone()).ToArray()),
                        ["totalCount"] = stores.Count
                    };
                    break;
            }
            return data == null ? WeimobAnswer(40004, "not found", null) : WeimobAnswer(0, "success", data.DeepClone());
        }

        private static JsonObject WeimobAnswer(int errcode, string errmsg, JsonNode data)
        {
            JsonObject answer = new JsonObject { ["code"] = new JsonObject { ["errcode"] = errcode, ["errmsg"] = errmsg } };
            if (data != null)
                answer["data"] = data;
            return answer;
        }
        #endregion

        #region 有赞融合舱
        /// <summary>
        /// 解密会员码：验证 SHA1withRSA 签名（app-id、nonce、sign-type、ts），按 keyword 返回手机与 outOpenId
        /// </summary>
        private static JsonObject YouZan(NameValueCollection headers, JsonNode body)
        {
            JsonNode youzan = Data["youzan"];
            JsonNode app = Find(youzan["apps"], "appId", headers["app-id"]);
            if (app == null)
                return YouZanAnswer(4001, "unknown app-id", null);
            string content = "app-id=" + headers["app-id"] + "&nonce=" + headers["nonce"] + "&sign-type=" + headers["sign-type"] + "&ts=" + headers["ts"];
            using (RSA rsa = RSA.Create())
            {
                rsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(app["publicKey"].ToString()), out _);
                if (!rsa.VerifyData(Encoding.UTF8.GetBytes(content), Convert.FromBase64String(headers["sign"] ?? ""), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1))
                    return YouZanAnswer(4002, "invalid sign", null);
            }
            JsonNode member = Find(youzan["members"], "keyword", body["keyword"]);
            if (member == null)
                return YouZanAnswer(4004, "unknown keyword", null);
            return YouZanAnswer(200, "success", new JsonObject { ["mobile"] = member["mobile"].ToString(), ["outOpenId"] = member["outOpenId"].ToString() });
        }

        private static JsonObject YouZanAnswer(int code, string message, JsonNode data)
        {
            return new JsonObject { ["code"] = code, ["success"] = code == 200, ["message"] = message, ["data"] = data };
        }
        #endregion

        #region 云Mall
        /// <summary>
        /// 网关：验证 sropSign（MD5，secret + 排序后的 key=value& + secret，含 sropRaw 即请求体），按 sropApi 分发
        /// </summary>
        private static JsonObject YunMall(NameValueCollection query, string body)
        {
            JsonNode yunmall = Data["yunmall"];
            JsonNode app = Find(yunmall["apps"], "appKey", query["sropAppKey"]);
            if (app == null)
                return YunMallAnswer("app_not_found", null);
            string secret = app["appSecret"].ToString();
            Dictionary<string, string> signed = new[] { "sropApi", "sropApiVersion", "sropAppKey", "sropVersion", "sropTimestamp" }.ToDictionary(key => key, key => query[key]);
            signed["sropRaw"] = body;
            string pairs = string.Join("&", signed.OrderBy(pair => pair.Key, StringComparer.Ordinal).Select(pair => pair.Key + "=" + pair.Value));
            if (query["sropSign"] != Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(secret + pairs + secret))).ToLower())
                return YunMallAnswer("sign_error", null);

            JsonNode request = JsonNode.Parse(body);
            if (request["saasId"].ToString() != yunmall["saasId"].ToString())
                return YunMallAnswer("saas_not_found", null);
            JsonNode user = Find(yunmall["users"], "uid", request["uid"]);
            JsonNode level = user == null ? null : Find(yunmall["levels"], "levelId", user["levelId"]);
            switch (query["sropApi"].Split('.').Last())
            {
                case "queryUserCoreInfo":
                    return user == null ? YunMallAnswer("user_not_found", null) : YunMallAnswer("success", new JsonObject { ["userCoreDTO"] = user.DeepClone() });
                case "queryLevelByUidAndLevelType":
                    return user == null ? YunMallAnswer("user_not_found", null)
                        : YunMallAnswer("success", new JsonObject { ["isMember"] = level != null, ["memberLevelRecord"] = level == null ? null : level.DeepClone() });
                case "queryMemberLevelList":
                    return YunMallAnswer("success", new JsonObject { ["memberLevelDTOList"] = new JsonArray(yunmall["levels"].AsArray()
                        .Where(item => item["levelTitle"].ToString() == request["levelTitle"].ToString()).Select(item => item.DeepClone()).ToArray()) });
                case "adjustLevelForMember":
                    if (user == null || Find(yunmall["levels"], "levelId", request["levelId"]) == null)
                        return YunMallAnswer("level_not_found", null);
                    user["levelId"] = request["levelId"].ToString();
                    return YunMallAnswer("success", new JsonObject());
            }
            return YunMallAnswer("api_not_found", null);
        }

        private static JsonObject YunMallAnswer(string code, JsonNode data)
        {
            return new JsonObject { ["code"] = code, ["data"] = data };
        }
        #endregion

        /// <summary>
        /// 列表中字段等于该值的第一项，没有时为 null
        /// </summary>
        private static JsonNode Find(JsonNode list, string field, JsonNode value)
        {
            return list.AsArray().FirstOrDefault(item => item[field] != null && value != null && value.ToString() != "" && item[field].ToString() == value.ToString());
        }
    }
}
