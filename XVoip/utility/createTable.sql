USE XVOIP;
CREATE TABLE AASTRA_Phones (
    MAC nvarchar(12) NOT NULL PRIMARY KEY,
    PhoneType nvarchar(20) NULL,
    IP nvarchar(50) NULL
);
CREATE TABLE AASTRA_SoftKeys (
    MAC nvarchar(12) NOT NULL,
    SoftKeyName nvarchar(20) NOT NULL,
    SoftKeyType nvarchar(20) NULL,
    SoftKeyLabel nvarchar(50) NULL,
    SoftKeyValue nvarchar(255) NULL,
    SoftKeyExt nvarchar(20) NULL,
    Status int NULL,
    NewStatus int NULL,
    PRIMARY KEY (MAC, SoftKeyName)
);
CREATE TABLE ANS (
    [event] nvarchar(50) NULL,
    [ext] nvarchar(50) NULL,
    [number] nvarchar(50) NULL,
    [datetime] datetime NULL
);
