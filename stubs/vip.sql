-- Stand-in for the ERP's SQL Server database: the tables and columns that the plug-ins read or
-- write, with the seed rows of the example's shop S001. Run once when the tables are missing.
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

INSERT INTO Options (Name, Value) VALUES ('BuildVipAutoPwd', '0');
INSERT INTO ChannelOption (ShopID, Name, Value) VALUES ('S001', 'Cust_VIPGradeGroup', 'G1');
INSERT INTO VipGrade (VipGradeGroup, VipGrade, IsDefault, NotIntegral) VALUES
    ('G1', '普通会员', 1, 0), ('G1', '银卡会员', 0, 0), ('G1', '金卡会员', 0, 0);
INSERT INTO CustomerAuthorization (PlatformName, ShopID, AppKey, AppSecret, SessionKey, RefreshKey, IsYouzanFusionCabin) VALUES
    ('weimeng', 'S001', '', '', 'wm-token-s001', '', 0);
