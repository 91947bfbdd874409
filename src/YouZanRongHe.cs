/*
 * Resolves a scanned member code through the Youzan fusion gateway and returns a mobile number
 * when the decoded identity maps to a local VIP. DownCustomerVipInfo calls DecodeMemberCode, which
 * builds the request body and endpoint and passes them to DoPost. DoPost reads the shop's youzan
 * credentials, signs a nonce, timestamp, app-id and sign-type set with RsaSign, and sends the body
 * through PostResponse. RsaSign orders those fields with GetSignContent, converts the base64 DER
 * private key into .NET XML form and signs it with SHA1. DecodeMemberCode turns any exception into
 * null, so DownCustomerVipInfo sees failures only as a missing or unsuccessful result.
 */
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Regent.Generic;
using Torvoza.Core;
using Torvoza.Fgs.Agent;
using System;
using System.Collections.Generic;
using System.Configuration;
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
    /// 有赞融合舱 REST API 调用封装
    /// 适用于有赞融合舱签名生成、请求发送等场景
    /// </summary>
    public class YouZanRongHe : VIPExtendObject
    {
        #region 下载会员信息
        /// <summary>
        /// 下载会员信息
        /// </summary>
        /// <param name="args">产品‘单号、扫描类型<会员 = 0;购物券 = 1:返回会员代码;2:返回会员姓名;3:返回标题;4:返回会员类型;5:返回会员等 >、处理模式< 普通单据 = 0、包装单据 = 1、组合产品 = 2 >、校验模式< 不处理 = 0、单据 = 1、会员 = 2 >、正负单据< +1、-1 >></param>
        public override object DownCustomerVipInfo(string code, Dictionary<string, object> args)
        {
            // A blank code skips the gateway call and returns null.
            if (!string.IsNullOrWhiteSpace(code))
            {
                // A null result here, from a caught exception, fails the success check below and
                // ends in null.
                JObject jsResult = this.DecodeMemberCode(code);
                //https://doc.youzanyun.com/api/detail?product=integration&code=MemberReverseDecodeRest&version=v1&type=open  文档说明
                //有赞融合舱 解密一维码/二维码
                if (jsResult != null && ConvertService.ConvertToInt(jsResult["code"]) == 200 && ConvertService.ConvertToBool(jsResult["success"]))
                {
                    // Reached only when the gateway reported code 200 and success true; a missing
                    // data node leaves both mobile and openId empty.
                    JToken jcData = jsResult["data"];
                    string strMobile = string.Empty;

                    string openId = string.Empty;
                    if (jcData != null)
                    {
                        strMobile = ConvertService.ConvertToString(jcData["mobile"]);
                        // Only the openId is trimmed, because it is used as a lookup key against
                        // local data.
                        openId = ConvertService.ConvertToString(jcData["outOpenId"]).Trim();
                    }

                    // When the gateway returns no mobile, the scanned code itself becomes the
                    // value to return, but only if the VIP lookup below succeeds.
                    if (string.IsNullOrWhiteSpace(strMobile)) strMobile = code;
                    // Fetches a Vip value from CustomerVip using the decoded openId; an empty
                    // result means the identity is not linked locally and the method falls through
                    // to null.
                    string vip = ConvertService.ConvertToString(Generic.GetScaleData("CustomerVip", "Vip", openId, "Vip"));
                    //用户已经开通会员 直接返回code
                    if (!string.IsNullOrWhiteSpace(vip))
                    {
                        // For example, a decoded mobile that is blank plus a non-empty Vip returns
                        // the scanned code unchanged.
                        return strMobile;
                    }
                }
            }
            return null;
        }
        #endregion
        #region 解密手机卡、会员
        /// <summary>
        /// Posts the scanned keyword to the MemberReverseDecodeRest endpoint and returns the parsed
        /// response.
        /// </summary>
        private JObject DecodeMemberCode(string code)
        {
            try
            {
                GenericObject.WriteTextLog("\r\n--------***接口调用日志***--------#解密二维码一维码#加密后的关键字(有赞融合舱)" + code);
                string json = "{ \"keyword\":\"" + code + "\"}";
                string url = "http://fusion-connector.example";
                // The AppSettings key YouZanYongHeUrl replaces the built-in base URL when it is
                // non-blank; the gateway path starts with a slash, so a configured value ending in
                // a slash gives a double slash.
                string urlFromCfg = ConvertService.ConvertToString(ConfigurationManager.AppSettings["YouZanYongHeUrl"]);
                if (!string.IsNullOrWhiteSpace(urlFromCfg)) url = urlFromCfg;
                string apiUrl = url + "/open/gateway/MemberReverseDecodeRest/v1";
                JObject jsResult = this.DoPost(apiUrl, json);
                GenericObject.WriteTextLog("\r\n--------***接口调用日志***--------#解密二维码一维码#操作结束(有赞融合舱)");
                return jsResult;
            }
            catch (Exception E)
            {
                GenericObject.WriteTextLog("YouZanRongHe(DecodeMemberCode)" + E.ToString());
            }
            // Any exception during decode, including network and deserialisation errors, is logged
            // and ends up here as null.
            return null;
        }
        #endregion
        #region 判断是否会员等级分组只有一个
        /// <summary>
        /// 判断是否会员等级分组只有一个
        /// </summary>
        private string GetDefaultVipGrade(DataTable data)
        {            
            // If the rows span more than one distinct VipGradeGroup there is no single default, so
            // an empty string is returned.
            if(data.DefaultView.ToTable(true, new string[] {"VipGradeGroup" }).Rows.Count>1) return "";
            // Takes VIPGrade from rows flagged IsDefault; for example, one group with default rows
            // A and A gives "A", no default row gives "", and several distinct defaults yield the
            // first in row order.
            var vipGrades = data.AsEnumerable().Where(q => q.Field<bool>("IsDefault")).Select(q => q.Field<string>("VIPGrade"));
            return vipGrades.Distinct().FirstOrDefault() ?? "";
        }
        #endregion
        #region  发送请求
        /// <summary>
        /// Signs and posts a JSON body using the shop's stored youzan credentials; returns an empty
        /// JObject when AppKey or AppSecret is blank, otherwise the parsed response, which is null
        /// when the response is valid JSON but not an object.
        /// </summary>
        public JObject DoPost(string sUrl, string json)
        {
            string ShopID = string.Empty;
            string appId = string.Empty;
            string privateKey = string.Empty;


            // The single Name/Data row IsYouzanFusionCabin=1 is handed to
            // GetCustomerAuthorizationInfo together with the channel name.
            DataSet data = new DataSet();
            DataTable dt = new DataTable();
            dt.Columns.Add("Name");
            dt.Columns.Add("Data");
            dt.Rows.Add("IsYouzanFusionCabin", "1");
            data.Tables.Add(dt);

            DataTable dtCustomer = Common.GetCustomerAuthorizationInfo("youzan", data);
            if (dtCustomer != null && dtCustomer.Rows.Count > 0)
            {
                // Only the first authorization row is read; AppKey becomes the app id and
                // AppSecret the RSA private key.
                ShopID = ConvertService.ConvertToString(dtCustomer.Rows[0]["ShopID"]);
                appId = ConvertService.ConvertToString(dtCustomer.Rows[0]["AppKey"]);
                privateKey = ConvertService.ConvertToString(dtCustomer.Rows[0]["AppSecret"]);
            }             

            // Both checks return an empty object rather than null, and no request is sent.
            if (string.IsNullOrWhiteSpace(appId))
            {
                Torvoza.Common.GenericCommon.WriteTextLog("\r\n--------***接口调用日志***--------#请求接口#渠道选项【有赞融合舱AppID】没配置");
                return new JObject();
            }
            if (string.IsNullOrWhiteSpace(privateKey))
            {
                Torvoza.Common.GenericCommon.WriteTextLog("\r\n--------***接口调用日志***--------#请求接口#渠道选项【有赞融合舱私钥】没配置");
                return new JObject();
            }

            Torvoza.Common.GenericCommon.WriteTextLog("\r\n--------***接口调用日志***--------#请求接口#开始#URL#" + sUrl);
            Torvoza.Common.GenericCommon.WriteTextLog("\r\n--------***接口调用日志***--------#请求接口#开始#JSON#" + json);

            if (!sUrl.StartsWith("http://") && !sUrl.StartsWith("https://"))
                sUrl = "https://" + sUrl;
            // Round-tripping through a dictionary re-serialises the body as compact JSON, and a
            // literal null body becomes {}. Invalid JSON throws here, before any request is made.
            Dictionary<string, object> jsDict = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
            if (jsDict == null)
                json = "{}";              
            else
                json = Newtonsoft.Json.JsonConvert.SerializeObject(jsDict);

            // A GUID without dashes gives a 32-character hex nonce.
            string nonce = Guid.NewGuid().ToString().Replace("-", "");
            string ts = Common.ToTimeStamp(DateTime.Now, true).ToString();

            // Only these four values are signed; the request body is not part of the signature.
            Dictionary<string, string> paramsDict = new Dictionary<string, string>
            {
                { "nonce", nonce },
                { "ts", ts },
                { "app-id", appId },
                { "sign-type", "RSA" }
            };            
            string sign = this.RsaSign(paramsDict, privateKey);
            
            // The header values must equal the signed values, which is why the same nonce and ts
            // instances are reused.
            Dictionary<string, string> dicHeaders = new Dictionary<string, string>
            {
                { "sign-type", "RSA" },
                { "ts", ts },  
                { "sign", sign },
                { "nonce", nonce },
                { "app-id", appId }
            };     
            // Exceptions from PostResponse propagate to the caller; DecodeMemberCode catches them.
            string strPost = this.PostResponse(sUrl, json, dicHeaders);
            return Newtonsoft.Json.JsonConvert.DeserializeObject(strPost) as JObject;
        }

        /// <summary>
        /// Posts a UTF-8 JSON body with the given extra headers and returns the response text.
        /// </summary>
        public string PostResponse(string url, string jsonParam, Dictionary<string, string> dicHeaders = null)
        {
            // ServicePointManager is process-wide, so this callback also applies to every later
            // request made in the AppDomain.
            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(Common.RemoteCertificateValidate);
            HttpWebRequest httpCom = (HttpWebRequest)WebRequest.Create(url);
            httpCom.Method = "POST";
            httpCom.ContentType = "application/json;charset=UTF-8";
            byte[] buf = Encoding.UTF8.GetBytes(jsonParam);
            // ContentLength counts UTF-8 bytes, not characters; a Chinese character takes three
            // bytes.
            httpCom.ContentLength = buf.Length;

            if (dicHeaders != null)
            {
                foreach (var item in dicHeaders)
                {
                    httpCom.Headers.Add(item.Key, item.Value);
                }
            }

            // The streams are closed manually without try/finally, so an exception from
            // GetResponse, for example on a non-2xx status, propagates to the caller; the response
            // is disposed when the method ends, also when reading it throws.
            Stream postData = httpCom.GetRequestStream();
            postData.Write(buf, 0, buf.Length);
            postData.Close();
            using HttpWebResponse httpComResponse = (HttpWebResponse)httpCom.GetResponse();
            Stream responseStream = httpComResponse.GetResponseStream();
            StreamReader httpComStreamReader = new StreamReader(responseStream, Encoding.GetEncoding("utf-8"));
            string strRet = httpComStreamReader.ReadToEnd();
            httpComStreamReader.Close();
            responseStream.Close();

            // The full request and response are logged after every successful call.
            Torvoza.Common.GenericCommon.WriteTextLog("\r\n--------***接口调用日志***--------#接口：" + url + "#请求：" + jsonParam + "#返回：" + strRet);
            return strRet;
        }
        #endregion
        #region 签名
        /*************** 签名方法 ***************/
        public string RsaSign(Dictionary<string, string> paramsDict, string privateKey)
        {
            //1、参与签名字段按key升序排序
            string signContent = GetSignContent(paramsDict);

            //2、使用私钥配确算法生成签名
            var cSharpKey = RSAPrivateKeyJava2DotNet(privateKey);
            // RSASignCSharp returns a base64 PKCS#1 v1.5 signature over the UTF-8 bytes of the
            // sorted content.
            var sign = RSASignCSharp(signContent, cSharpKey);
            return sign;
        }

        /// <summary>
        /// Builds key=value pairs joined by &amp; in sorted key order; for the DoPost fields this
        /// gives "app-id=…&amp;nonce=…&amp;sign-type=RSA&amp;ts=…".
        /// </summary>
        public string GetSignContent(Dictionary<string, string> sortedParams)
        {
            StringBuilder content = new StringBuilder();
            List<string> keys = new List<string>(sortedParams.Keys);
            // List.Sort uses the default culture-sensitive string comparer.
            keys.Sort();
            for (int i = 0; i < keys.Count; i++)
            {
                string key = keys[i];
                string value = sortedParams[key];
                // Entries with an empty key or value are skipped, but the separator depends on the
                // position i, so if the first sorted key is skipped the next pair starts with &.
                if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(value))
                {
                    content.Append((i == 0 ? "" : "&") + key + "=" + value);
                }
            }
            return content.ToString();
        }

        private string RSASignCSharp(string data, string privateKeyCSharp, string hashAlgorithm = "SHA1", string encoding = "UTF-8")
        {
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            // FromXmlString expects the XML produced by RSAPrivateKeyJava2DotNet.
            rsa.FromXmlString(privateKeyCSharp);

            byte[] bOrg = Encoding.GetEncoding(encoding).GetBytes(data);
            byte[] bSign = rsa.SignData(bOrg, hashAlgorithm);
            return Convert.ToBase64String(bSign);
        }

        /// <summary>
        /// java转C#
        /// </summary>
        private string RSAPrivateKeyJava2DotNet(string privateKey)
        {
            // BouncyCastle parses the base64 DER private key; the cast requires an RSA key with
            // CRT parameters, and other key types throw InvalidCastException.
            RsaPrivateCrtKeyParameters privateKeyParam = (RsaPrivateCrtKeyParameters)PrivateKeyFactory.CreateKey(Convert.FromBase64String(privateKey));

            // The BouncyCastle fields map onto .NET names, with QInv becoming InverseQ and the
            // private Exponent becoming D. ToByteArrayUnsigned drops the sign byte, as the .NET
            // XML format expects.
            return string.Format("<RSAKeyValue><Modulus>{0}</Modulus><Exponent>{1}</Exponent><P>{2}</P><Q>{3}</Q><DP>{4}</DP><DQ>{5}</DQ><InverseQ>{6}</InverseQ><D>{7}</D></RSAKeyValue>",


                Convert.ToBase64String(privateKeyParam.Modulus.ToByteArrayUnsigned()),


                Convert.ToBase64String(privateKeyParam.PublicExponent.ToByteArrayUnsigned()),


                Convert.ToBase64String(privateKeyParam.P.ToByteArrayUnsigned()),


                Convert.ToBase64String(privateKeyParam.Q.ToByteArrayUnsigned()),


                Convert.ToBase64String(privateKeyParam.DP.ToByteArrayUnsigned()),


                Convert.ToBase64String(privateKeyParam.DQ.ToByteArrayUnsigned()),


                Convert.ToBase64String(privateKeyParam.QInv.ToByteArrayUnsigned()),


                Convert.ToBase64String(privateKeyParam.Exponent.ToByteArrayUnsigned()));
        }
        #endregion
    }
}
