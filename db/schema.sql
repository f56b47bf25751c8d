-- The tables, views and functions that Veldevio's jobs and Ldcommon read and write, on PostgreSQL
-- with orafce standing in for the Oracle server (only the columns that the code uses). Loaded by
-- db/setup.sh into a new database. New objects go to public; names still resolve in orafce's
-- oracle schema before pg_catalog, so DATE is Oracle's date with its time of day.
SET search_path = public, oracle, pg_catalog;

-- Oracle's || treats NULL as an empty string and writes a DATE in the session's date format,
-- DD-MM-YYYY; these come before pg_catalog's in the search path.
CREATE FUNCTION ORA_TEXT(anynonarray) RETURNS text LANGUAGE sql IMMUTABLE AS
    $$SELECT CASE WHEN pg_typeof($1) IN ('oracle.date'::regtype, 'timestamp'::regtype, 'pg_catalog.date'::regtype) THEN to_char($1::text::timestamp, 'DD-MM-YYYY') ELSE $1::text END$$;
CREATE FUNCTION ORA_CONCAT(text, text) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT concat($1, $2)';
CREATE FUNCTION ORA_CONCAT(anynonarray, text) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT concat(ORA_TEXT($1), $2)';
CREATE FUNCTION ORA_CONCAT(text, anynonarray) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT concat($1, ORA_TEXT($2))';
CREATE OPERATOR || (LEFTARG = text, RIGHTARG = text, FUNCTION = ORA_CONCAT);
CREATE OPERATOR || (LEFTARG = anynonarray, RIGHTARG = text, FUNCTION = ORA_CONCAT);
CREATE OPERATOR || (LEFTARG = text, RIGHTARG = anynonarray, FUNCTION = ORA_CONCAT);

-- Oracle's YYYY takes four digits even where the text runs on into the time ('03-06-202410:00:00'
-- for 'dd-MM-yyyy hh:mi:ss'); PostgreSQL's does so only when no blank follows YYYY in the mask.
-- orafce's TO_DATE(text, text) calls this one.
CREATE FUNCTION TO_TIMESTAMP(text, text) RETURNS timestamptz LANGUAGE sql STABLE AS
    $$SELECT pg_catalog.to_timestamp($1, regexp_replace($2, '(yyyy)\s+', '\1', 'i'))$$;

-- Ldcommon.ldclasslibrary: one row per exported file (setUserImportFilesstat).
CREATE TABLE USERIMPORTFILESSTAT (
    FIRMNUMBER   VARCHAR(20),
    USERID       VARCHAR(30),
    RUNDATE      DATE,
    FILETYPE     VARCHAR(100),
    FILENAME     VARCHAR(500),
    REFERENCE1   VARCHAR(100),
    REFERENCE2   VARCHAR(100),
    STATUS       NUMERIC,
    SOURCEROWS   NUMERIC,
    FILEROWS     NUMERIC,
    FILESIZE     NUMERIC,
    FILETIME     DATE,
    ERRORROWS    NUMERIC,
    AMOUNT       NUMERIC
);

-- Ldcommon.ldclasslibrary: the firm's setup rows (getsetupparameters).
CREATE TABLE SETUPPARAMETERS (
    FIRMNUMBER     VARCHAR(20),
    SETUPGROUP     NUMERIC,
    SETUPTYPE      NUMERIC,
    PARAMETERNAME  VARCHAR(100),
    PARAMETERVALUE VARCHAR(500)
);

-- getOdin2faexport (clientdetail.5.cs)
CREATE TABLE FIRMSETTINGSRETURN (
    FIRMNUMBER VARCHAR(20),
    BLOCKED    CHAR(1),
    LASTLOGIN  DATE
);
CREATE TABLE EVTENEXUSER_FF2639 (
    FIRMNUMBER   VARCHAR(20),
    FULLNAME     VARCHAR(100),
    UUID         VARCHAR(50),
    LOGINLEVEL   NUMERIC,
    VENDORNUMBER NUMERIC,
    ATTORNEYID   VARCHAR(50)
);

-- Shared functions of the back office, written from their call sites.
-- FN_ADD_LEADING_CHAR(value, pad, width): the value as text, padded on the left with pad up to
-- width characters; a longer value is kept whole.
CREATE FUNCTION FN_ADD_LEADING_CHAR(tcValue text, tcPad text, tnWidth numeric) RETURNS text LANGUAGE sql IMMUTABLE
    AS 'SELECT CASE WHEN length(tcValue) >= tnWidth THEN tcValue ELSE lpad(tcValue, tnWidth::int, tcPad) END';
CREATE FUNCTION FN_ADD_LEADING_CHAR(tnValue numeric, tcPad text, tnWidth numeric) RETURNS text LANGUAGE sql IMMUTABLE
    AS 'SELECT FN_ADD_LEADING_CHAR(tnValue::text, tcPad, tnWidth)';
-- FN_TO_REAL_ZERO(number, width): the whole part of the number as text, with leading zeros up to width.
CREATE FUNCTION FN_TO_REAL_ZERO(tnValue numeric, tnWidth numeric) RETURNS text LANGUAGE sql IMMUTABLE
    AS 'SELECT FN_ADD_LEADING_CHAR(trunc(tnValue), ''0'', tnWidth)';

-- CompanyMtfHaircut (clientdetail.21.cs)
CREATE TABLE MTFINTEREST (
    MTFINTERESTCODE_PK NUMERIC,
    MTFINTERESTNAME    VARCHAR(100)
);
CREATE TABLE CONTROLBL (
    CBLDTTRANDATE DATE
);

-- SGCM_VARCHAR.GETVALUE(fields, key): the value that follows key and '=' in a '|'-separated field
-- string, e.g. GETVALUE('|#String#=CAN_ODINWEBID=W1|...', '|#String#=CAN_ODINWEBID') is 'W1'.
CREATE SCHEMA SGCM_VARCHAR;
CREATE FUNCTION SGCM_VARCHAR.GETVALUE(tcFields text, tcKey text) RETURNS text LANGUAGE sql IMMUTABLE
    AS 'SELECT NULLIF(split_part(substr(tcFields, strpos(tcFields, tcKey || ''='') + length(tcKey) + 1), ''|'', 1), '''')
        WHERE strpos(tcFields, tcKey || ''='') > 0';

-- getOdinWebcontact (clientdetail.4.cs)
CREATE TABLE CRM_ACCOUNTS (
    ACCOUNTNUMBER VARCHAR(30),
    FILENAME      VARCHAR(30),
    FIRMNUMBER    VARCHAR(20),
    ACCOUNTTYPE   VARCHAR(30),
    U_FIELDNAME   VARCHAR(1000)
);
CREATE TABLE SGT_USER_ACCOUNT (
    U_ACCOUNT     VARCHAR(30),
    U_FILENAME    VARCHAR(30),
    U_NAME        VARCHAR(100),
    U_FIELDNAME   VARCHAR(1000),
    U_CREATEDDATE DATE
);
CREATE TABLE SGT_LDCONFIGURATIONUSERCOLUMN (
    U_FILENAME  VARCHAR(30),
    U_GROUPNAME VARCHAR(30),
    U_FIELDNAME VARCHAR(50),
    U_SORTORDER NUMERIC
);

-- Oracle's LPAD takes a numeric pad, as in LPAD(x, 5, 0).
CREATE FUNCTION LPAD(tcValue text, tnWidth integer, tnPad integer) RETURNS text LANGUAGE sql IMMUTABLE
    AS 'SELECT lpad(tcValue, tnWidth, tnPad::text)';

-- dealercreation (clientdetail.7.cs)
CREATE TABLE COM_MESSAGES (
    ASSOCIATEID     VARCHAR(30),
    MSGC_ID         NUMERIC,
    COM_MESSAGE     VARCHAR(1000),
    PROC_META       VARCHAR(200),
    ATTACH_META     VARCHAR(200),
    PROCESSED       VARCHAR(10),
    DOC             VARCHAR(200),
    LOGO_ID         NUMERIC,
    NUM_ID          NUMERIC,
    SEQ_ID          NUMERIC,
    PRIORITY        NUMERIC,
    COM_ESAPPEXPORT DATE
);
CREATE TABLE FRM_COMP (
    ASSOCIATEID VARCHAR(30),
    FIRMNO      VARCHAR(20)
);

-- Ftderivativesbanned (clientdetail.13.cs)
CREATE TABLE SDC_SECURITIES (
    CENTRALIZED_PROCESS    VARCHAR(10),
    SYMBOL                 VARCHAR(20),
    INSTRUMENT             VARCHAR(20),
    CATEGORY               NUMERIC,
    STATUS                 VARCHAR(20),
    UPPER_PRICE_BAND       NUMERIC,
    LOWER_PRICE_BAND       NUMERIC,
    VOLUME_FREEZE_QUANTITY NUMERIC,
    BASE_PRICE             NUMERIC,
    INDEX_NAME             NUMERIC,
    INST_DATE1             NUMERIC,
    INST_DATE2             NUMERIC,
    POSITION_DATE          NUMERIC,
    PROSPECTURS_IND        NUMERIC,
    COMPANY_NAME           VARCHAR(100),
    INSTRUMENT_TYPE        VARCHAR(5)
);

-- Bankmapping (clientdetail.12.cs)
CREATE SCHEMA PLGBL;
CREATE TABLE PLGBL.MCLIENTADD (
    IDROWID       NUMERIC,
    FIRMCODE      VARCHAR(20),
    CLIENTCODE    VARCHAR(30),
    ACCOUNTHOLDER VARCHAR(5),
    NAME1         VARCHAR(100),
    NAME2         VARCHAR(100),
    ALTNAME       VARCHAR(100),
    COUNTRYCT     VARCHAR(5),
    MOD_DATE      DATE,
    MOD_BY        VARCHAR(30),
    MOD_TIME      VARCHAR(10),
    ACFLAG        VARCHAR(5)
);
CREATE TABLE PLGBL.MCONTACTDETAILS (
    IDROWID       NUMERIC,
    FIRMCODE      VARCHAR(20),
    CLIENTCODE    VARCHAR(30),
    ACCOUNTHOLDER VARCHAR(5),
    CPNAME1       VARCHAR(100),
    CPNAME2       VARCHAR(100),
    ALTNAME       VARCHAR(100),
    MOD_DATE      DATE,
    MOD_BY        VARCHAR(30),
    MOD_TIME      VARCHAR(10),
    ACFLAG        VARCHAR(5),
    CLDEFAULT     VARCHAR(1)
);
CREATE TABLE PLGBL.MCLIENTMASTER (
    FIRMCODE    VARCHAR(20),
    CLIENTCODE  VARCHAR(30),
    ACCITYNIKSH VARCHAR(50),
    STATUS      VARCHAR(10),
    PANNO       NUMERIC,
    SEBIRTNSH   NUMERIC,
    COUNTRYCT   VARCHAR(5),
    ACFLAG      VARCHAR(5),
    NEWAC_DT    DATE
);

-- ftBrokerageexport (clientdetail.2.cs)
CREATE TABLE DMP_CLIENT (
    CLIENT       VARCHAR(30),
    TICKER       VARCHAR(30),
    DATEACQUIRED DATE,
    COSTBASIS    NUMERIC,
    TAXSTATUS    NUMERIC,
    UPDATEDATE   DATE,
    PURCHASEDATE DATE
);
CREATE TABLE FTCOICKER (
    COICKER    VARCHAR(30),
    TICKER     VARCHAR(30),
    FIRMNUMBER VARCHAR(20),
    CHANGEDATE DATE,
    UPDATEDATE DATE
);
CREATE TABLE FTACCMAP (
    COICKER    VARCHAR(30),
    CLIENT     VARCHAR(30),
    FIRMNUMBER VARCHAR(20)
);
CREATE TABLE FTCOSTBASIS (
    CLIENT            VARCHAR(30),
    TICKER            VARCHAR(30),
    COICKER           VARCHAR(30),
    DATEACQUIRED      DATE,
    COSTBASISPERSHARE NUMERIC,
    TAXSTATUS         NUMERIC,
    FIRMNUMBER        VARCHAR(20),
    COSTBASISTYPE     NUMERIC
);

-- getFtMobiletradingdet (Clientdetail.15.cs), default mode
CREATE TABLE CLIENTEXTRACT_ID (
    FIRMNUMBER  VARCHAR(20),
    CLIENT_NO   VARCHAR(30),
    FIRM_ID     VARCHAR(20),
    THIRDPARTY  VARCHAR(30),
    TRNSTYPE    VARCHAR(5),
    CLIENT_ROLE VARCHAR(10),
    REG_NAME    VARCHAR(100),
    REG_STYLE   VARCHAR(100),
    CLIENTCODE  VARCHAR(30),
    ADDEDODATE  DATE
);
CREATE TABLE FT_FIRMONLINECLIENT (
    CLIENTCODE VARCHAR(30)
);

-- Frontendlimit (clientdetail.9.cs)
CREATE TABLE PO_PARTY (
    DO_PARTY           VARCHAR(30),
    PERSONTYPE         VARCHAR(5),
    REFCODE            VARCHAR(30),
    CITYCODE           VARCHAR(10),
    SECTION            VARCHAR(10),
    FIRMNUMBER         VARCHAR(20),
    BRANCHCODE         VARCHAR(10),
    BRANCHID           VARCHAR(10),
    FIRMNAME           VARCHAR(100),
    ITEM               VARCHAR(30),
    FAMILY             VARCHAR(30),
    DEALER             VARCHAR(30),
    TEAMNAME           VARCHAR(30),
    INTRODUCER         VARCHAR(30),
    RELATIONSHIP       VARCHAR(30),
    SUBFAMILY          VARCHAR(30),
    CUST_DEALER_ID     VARCHAR(30),
    CUST_FAMILY        VARCHAR(30),
    SUB_CUST_FAM       VARCHAR(30),
    CUR_CUST_DEALER_ID VARCHAR(30),
    CUST_TEAMLEADER    VARCHAR(30),
    CUST_INTRODUCER    VARCHAR(30),
    CUST_RELATIONSHIP  VARCHAR(30)
);
CREATE TABLE VIMST_SPRING (
    REFCODE    VARCHAR(30),
    PARTYGRP_I VARCHAR(10),
    AREA       VARCHAR(50),
    PVISITSEQ  VARCHAR(10)
);
CREATE TABLE VIMST_CITY (
    CODE     VARCHAR(10),
    DISTRICT VARCHAR(10)
);
CREATE TABLE VIMST_STATE (
    DISTRICT VARCHAR(10),
    FULLNAME VARCHAR(50)
);
CREATE TABLE VIMST_BRANCH (
    BRANCHID        VARCHAR(10),
    ZONEID          VARCHAR(10),
    REGIONID        VARCHAR(10),
    ZONE            VARCHAR(50),
    ALIAS           VARCHAR(50),
    DIGIMIRRKSTATUS VARCHAR(1),
    FIRMNUMBER      VARCHAR(20),
    BRANCHNAME      VARCHAR(100)
);
CREATE TABLE PO_PARTYCOM (
    BRANCHID    VARCHAR(10),
    CPARTY      VARCHAR(30),
    CCOMM_ID    NUMERIC,
    FIRMNUMBER  VARCHAR(20),
    COMMONLEVEL VARCHAR(1),
    REMARKS     VARCHAR(10)
);
CREATE TABLE JOBCARD_FOR_PARTY (
    BRANCHCODE       VARCHAR(10),
    REFCODE          VARCHAR(30),
    NO_OF_MTGS       NUMERIC,
    LAST_MTG         DATE,
    DUE              VARCHAR(10),
    CCOMM_ID         NUMERIC,
    DATERUNNING      DATE,
    FIRMNUMBER       VARCHAR(20),
    IGNORE           NUMERIC,
    SOFTWAREPROVIDER NUMERIC
);
CREATE TABLE PO_PARTYVISITSEQ (
    REFCODE          VARCHAR(30),
    BRANCHID         VARCHAR(10),
    IGNORE           NUMERIC,
    SOFTWAREPROVIDER NUMERIC,
    DWMY             VARCHAR(1),
    TYPE             VARCHAR(1)
);
CREATE TABLE VIMST_REFINST_X (
    REGIONID     VARCHAR(10),
    REFINSTNAME  VARCHAR(20),
    REFCODENAME  VARCHAR(50),
    REFCODEVALUE VARCHAR(50),
    REGION       VARCHAR(50)
);
CREATE TABLE VIMST_ZONE (
    ZONEID VARCHAR(10)
);
CREATE TABLE VIMST_REGION (
    REGIONID VARCHAR(10),
    ZONEID   VARCHAR(10)
);
CREATE TABLE VICHR_ITEM_CLASSIFICATION (
    CODE   VARCHAR(30),
    TYPEID VARCHAR(3)
);

-- getUsertemplate (clientdetail.17.cs)
CREATE TABLE MASTACCOUNTS (
    FFTOTACCOUNTNUM         NUMERIC,
    FCCLOSEDATE             DATE,
    FCFRGNRFFACCTTYPE       VARCHAR(10),
    CCUSRDEFYEAR            NUMERIC,
    FISCLOSEOUT             VARCHAR(1),
    CTCLIENTTYPEACCOUNTDATA VARCHAR(20),
    LDCLIENTCODE            VARCHAR(30),
    CTTEMPLATEDATAFORMAT    VARCHAR(20),
    CTACCOUNTUSERCODE       VARCHAR(20),
    FLFOREIGNSYSTEMKEY      VARCHAR(30),
    MACCODE                 VARCHAR(20)
);
CREATE TABLE MASTER (
    TOTFREIGNACCT      NUMERIC,
    TOTBROKACCOUNT     VARCHAR(30),
    FCTITLELINE1       VARCHAR(100),
    FCTITLELINE2       VARCHAR(100),
    FCTITLELINE3       VARCHAR(100),
    FKSHORTNAME        VARCHAR(30),
    FKBUSINESS         VARCHAR(30),
    FCCOUNTRY          VARCHAR(30),
    FCTELEPHONE        VARCHAR(30),
    FCEMAIL            VARCHAR(100),
    FCTAXSTATUS        VARCHAR(10),
    CCBUSSCLOSED       VARCHAR(1),
    FDACCOUNTCLOSED    DATE,
    FCFSTATUS          VARCHAR(30),
    FKZIPCODE          VARCHAR(10),
    FLFOREIGNSYSTEMKEY VARCHAR(30)
);
CREATE TABLE MASTRANS (
    FFTOTACCOUNTNUM    NUMERIC,
    LDSCRIPID          VARCHAR(20),
    CCMONTH            NUMERIC,
    CCYEAR             NUMERIC,
    FCSTOCKIDSYMBOL    VARCHAR(20),
    FFLOCALAMOUNT      NUMERIC,
    FCTRANSDESCRIPTION VARCHAR(100),
    CCTRANCODE         VARCHAR(10)
);
CREATE TABLE MASTOPTION (
    FFTOTACCOUNTNUM     NUMERIC,
    FCSRSUPPLIMENTINDEX VARCHAR(10),
    FCOLDSECURITYNAME   VARCHAR(100),
    FDEXPIRYDATE        DATE,
    FFSTRIKEPRICE       NUMERIC
);
CREATE TABLE MASTCONTACT (
    FTOTCONTACTINDEX VARCHAR(20),
    FFTOTACCOUNTNUM  NUMERIC,
    FULLNAME         VARCHAR(100),
    FCEMAIL          VARCHAR(100)
);
CREATE TABLE MASTCHLD (
    FLFOREIGNSYSTEMKEY VARCHAR(30),
    FFTOTACCOUNTNUM    NUMERIC,
    FCSYMBOLINDEX      VARCHAR(20)
);
CREATE TABLE MASTSEC (
    LDSCRIPID             VARCHAR(20),
    FSPCSTKSYM            VARCHAR(20),
    FCSECURITYDESCRIPTION VARCHAR(100)
);
CREATE TABLE MASTSEC2 (
    LDSCRIPID              VARCHAR(20),
    FCSECURITYDESCRIPTION2 VARCHAR(100)
);

-- Ftodinvar (clientdetail.3.cs); the code reads these over the database link @bofrmx_link.
CREATE TABLE SFRX_FIRM (
    C_FIRMNUMB VARCHAR(20),
    C_FIRMCODE VARCHAR(20)
);
CREATE TABLE TRSMEXP_VAR (
    C_FIRMCODE    VARCHAR(20),
    C_CLIENT_CODE VARCHAR(20),
    D_DATE        DATE,
    FD_DATE       NUMERIC,
    FT_TIME       NUMERIC,
    FT_ETIME      NUMERIC,
    FN_VAT        NUMERIC,
    FN_SURCHG     NUMERIC,
    FN_CESS       NUMERIC,
    FN_LIENI      NUMERIC,
    FN_UITV       NUMERIC,
    C_PROCESID    VARCHAR(20),
    C_USERCODE    VARCHAR(20),
    U_BOOKCOLL    VARCHAR(20),
    C_USER        VARCHAR(20),
    C_MAILNUMBER  VARCHAR(20),
    FC_CURCODE    VARCHAR(5)
);
CREATE TABLE STBL_CLIENTDTL (
    C_CLIENT_SPLNL   VARCHAR(20),
    C_SPLNL_CLIENT   VARCHAR(20),
    C_CLIENT_CODE    VARCHAR(20),
    N_CODE           NUMERIC,
    N_INT_PERCENTAGE NUMERIC
);

-- Ftmtfposition (clientdetail.14.cs): the Developer rows it reads before its main query.
CREATE TABLE DEVELOPER (
    DEVCODE    VARCHAR(10),
    ASSIGNDEV  VARCHAR(30),
    CONSTANT   VARCHAR(30),
    CONSTANTCD VARCHAR(30)
);
