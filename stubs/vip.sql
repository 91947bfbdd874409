-- Stand-in for the ERP's SQL Server database: the tables and columns that the plug-ins read or
-- write, with the seed rows of the example's shop S001. Run once when the tables are missing. The
-- youzan AppSecret is the private half of a key pair made once with openssl (base64 PKCS#8).
CREATE TABLE CustomerVip (
    Vip TEXT, MobileTel TEXT, Tel TEXT, VipGrade TEXT, Flag BIT, Status TEXT, wid TEXT, YunMallUID TEXT,
    Name TEXT, Sex TEXT, BirthDate DATETIME, Constellation TEXT, Email TEXT,
    BegainDate DATETIME, ExpireDate DATETIME, BusinessManID TEXT, MaiBuisnessManID TEXT,
    Discount NUMERIC, Posted BIT, JBUser TEXT, PostUser TEXT, Input_Date DATETIME, UpdateTime DATETIME,
    PostedDate DATETIME, isExchange BIT, Remark TEXT, Passwords TEXT, Customer_Id TEXT, OriginalCustomer TEXT,
    Province TEXT, City TEXT, District TEXT, Address TEXT, PostCode TEXT
);
CREATE TABLE CustomerVipChildren (Vip TEXT);
CREATE TABLE VipGrade (VipGradeGroup TEXT, VipGrade TEXT, IsDefault BIT, NotIntegral BIT);
CREATE TABLE Options (Name TEXT, Value TEXT);
CREATE TABLE ChannelOption (ShopID TEXT, Name TEXT, Value TEXT);
CREATE TABLE CustomerAuthorization (
    PlatformName TEXT, ShopID TEXT, AppKey TEXT, AppSecret TEXT, SessionKey TEXT, RefreshKey TEXT, IsYouzanFusionCabin BIT
);

INSERT INTO Options (Name, Value) VALUES ('BuildVipAutoPwd', '0'), ('YunMallCustomerVIPGradeControlMode', '1');
INSERT INTO ChannelOption (ShopID, Name, Value) VALUES ('S001', 'Cust_VIPGradeGroup', 'G1');
INSERT INTO VipGrade (VipGradeGroup, VipGrade, IsDefault, NotIntegral) VALUES
    ('G1', '普通会员', 1, 0), ('G1', '银卡会员', 0, 0), ('G1', '金卡会员', 0, 0);
INSERT INTO CustomerAuthorization (PlatformName, ShopID, AppKey, AppSecret, SessionKey, RefreshKey, IsYouzanFusionCabin) VALUES
    ('weimeng', 'S001', '', '', 'wm-token-s001', '', 0),
    ('youzan', 'S001', 'yz-app-s001',
     'MIIEvAIBADANBgkqhkiG9w0BAQEFAASCBKYwggSiAgEAAoIBAQDswKcPgREuzuFJUG7rIahxwGt+xlyPRpddedGun8xOnOI71xsgvP60m7dqxZmyz8h0kFIY1klpHM5WtSocUq+GT9dVh+/4YGRnWpErisF7WR78V3Wbw/IpCYHqTk3T24BOgkE66bX6Sd9FvwK2KdI/uXpAPkfyA8Ax9OF866BliurpAqbmyjz+wNGUlaLRBtqiaAfDGsyRqWCbJ1qUyIoL7rUdHnv+drw2cbk/0alFGoSLDV58zHbtlcqbH2YpkaaghEW2dOYVO1bCcAQdBriNEAi3OaFVlMtELP7nfZPMLKh1YPSI48Y0wEWZJVJazttUiYhqu6lEq3bmXvgGSlL1AgMBAAECgf9xSb6nLJuMSnKDInnxCaoQxIKrpz+jT6Qelqw/YzfgZjHbcJMKl2VKBzk9XlCtv7+sB2NBf0ihg6c41nfQFcDoBEyGIQYzU+y3iB7vNvZej8bD+RXN83VtLZ98/vs+5UoAR1PvXOY3XiH4ve4OPPTeiWJ2W1cR97mALi24GQgnjeY4yuxH604LeyJUq4NhYleUAoDC0tpZa5nbnC3BlNxrzJGydL2i3I5KVjC4chDPhXtDatUUaHGbJp1U8mBKV6GV8/ZaL0qCebkVAdHNCXmKBtkjMrM/ZBmgABtcav1npsafaj5CCmTWWFI3zcZhZelMKt441NI5RFq+c2uimJ8CgYEA+ZeZRncZDP+v5ocg+6H6RudKUx3d/byqfmQvHR7Jzg/ohjG8sEuAFLnb7rJnSufL7ghTa5e5tLQTJvnqvgLOidNkFhkJ5qqbiIgpz/imQEpTu99GGvzKpCy+a0jM5OEFTTAcgB1VgbngP2I5anvyaJF5tFKHp6rJ8pv5yHpkW6MCgYEA8tSq5xMGsJgRls8r1hlSHsf23/caFpGNF/fVrpbjUnHDVIsy57f5Y0A0p/OIEpivJygIHb3o6ebEAbTuNs6IwxcjOGGNLgfYye2EDu1MCmMfzQXUhF7eUvGbBc2oosAEf0TeVcGwbof1otFOJBbsjpC9+vyeft+0bDwsau0KAIcCgYEAufn1EuVxfBcVOZ/cusMyGx0Ca7ZokEXBgJYj6P3k/y8pYryyzWYklMz8jPrQLqdTdBUuG5CdpoE7eCJmgJjUzyv9et3DW+YqKGzVQwsSzfrUM7wln7xXPke8x3IigjUNXzuHMQsqiJQ4/OGyyJ58vOARIIUSYaPIAIeqcnCIUSMCgYEA0Wq0xLk00MEkkiGylV6a4q7i6n2JAyOdQalbn8jC3Mv9f4DYctvHeF/byWgN1rPUgflVHok0P9vi9/HYam2tpkni9vGyNptPy71JYTImnOKlf0Pi5hGGvJNedR/Kqijc+AElmWGDzZ71KOhG8nrOoZiULssDyTkVuS4fxEsOkCsCgYBTufxLzZVYciy16bCGC247PhUOznl8twfGe4XZ5H/HzJTgF60SWj3/ibmO6WWPwh+ZslUPbo5diDoBcF0YQ2zN28F8BqXIM+XnXZ+fBZtr0/mXN2vNqcRiAdo1YKZJtZUXZQYSTuP4UkQ2lrFEqJWH2JKBa01Pv49RJTYvg+FVmw==',
     '', '', 1),
    ('yunmall', '10086', 'ym-app-s001', 'ym-secret-s001', '', '', 0);
INSERT INTO CustomerVip (Vip, MobileTel, Name, VipGrade, Status) VALUES
    ('V0011', '13800000011', '李四', '普通会员', '正常'), ('V0021', '13800000021', '王五', '银卡会员', '正常');
