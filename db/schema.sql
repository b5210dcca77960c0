-- The CRM database on PostgreSQL: the tables and columns that the pages, DBEngine, the sign-in
-- stand-in and the procedures use; T-SQL's getdate and isnull; the stored procedures as functions.
create function getdate() returns timestamp language sql as 'select localtimestamp(3)';
create function isnull(anyelement, anyelement) returns anyelement language sql as 'select coalesce($1, $2)';

create table tbl_master_company (cmp_internalId varchar(10) primary key, cmp_Name varchar(100));
create table tbl_master_companyExchange (exch_internalId int primary key, exch_compId varchar(10), exch_segmentId int);
create table tbl_master_user (user_id int primary key, user_name varchar(50), user_lastCompany varchar(10), user_lastSegment int);
create table tbl_master_companyDp (dp_dpid varchar(16), dp_depository varchar(4));
create table Trans_DpSlipsIssued (DpSlipsIssued_ID serial primary key, DpSlipsIssued_DPID varchar(16), DpSlipsIssued_BenID varchar(16),
    DpSlipsIssued_SlipType int, DpSlipsIssued_SlipFrom numeric(12), DpSlipsIssued_SlipTo numeric(12), DpSlipsIssued_TotalBooks int,
    DpSlipsIssued_ForPOA char(1), DpSlipsUsage_IssueDate date, DpSlipsUsage_CreateDateTime timestamp default getdate());
create table Master_NsdlClients (NsdlClients_DPID varchar(8), NsdlClients_BenAccountID varchar(8), NsdlClients_BenFirstHolderName varchar(100));
create table Master_CdslClients (CdslClients_BOID varchar(16), CdslClients_FirstHolderName varchar(100));

create table tbl_trans_phonecall (phc_id int primary key, phc_callDispose int, phc_nextCall timestamp, phc_callDate timestamp, phc_leadcotactId varchar(10), phc_activityId int);
create table tbl_master_calldispositions (call_id int primary key, call_dispositions varchar(50));
create table tbl_trans_salesVisit (slv_id int primary key, slv_salesvisitoutcome int, slv_nextvisitdatetime timestamp, slv_lastdatevisit timestamp, slv_leadcotactId varchar(10), slv_activityId int);
create table tbl_master_SalesVisitOutCome (slv_Id int primary key, slv_SalesVisitOutcome varchar(50));
create table tbl_master_lead (cnt_internalid varchar(10) primary key, cnt_rating varchar(10), cnt_dOB timestamp, cnt_profession int);
create table tbl_master_contact (cnt_internalid varchar(10) primary key, cnt_rating varchar(10), cnt_dOB timestamp, cnt_profession int);
create table tbl_master_LeadRating (rat_id varchar(10) primary key, rat_LeadRating varchar(50));
create table tbl_master_profession (pro_id int primary key, pro_professionName varchar(50));
create table tbl_master_phonefax (phf_cntId varchar(10));
create table tbl_master_email (eml_cntId varchar(10));
create table tbl_master_address (add_id serial primary key, add_cntId varchar(10), add_address1 varchar(200));
create table tbl_trans_Activies (act_activityNo int primary key);
create table tbl_trans_offeredProduct (ofp_id serial primary key, ofp_leadId varchar(10), ofp_activityId int, ofp_productTypeId varchar(50),
    ofp_probableAmount numeric(18, 2), ofp_productId varchar(20));
create table tbl_master_CFProducts (cf_pcode varchar(20) primary key, cf_pname varchar(100));
create table tbl_master_products (prds_internalId varchar(20) primary key, prds_description varchar(100));
create table tbl_master_productsDetails (prd_internalId varchar(20) primary key, prd_insurerName varchar(20));
create table tbl_master_insurerName (insu_internalId varchar(20) primary key, insu_nameOfCompany varchar(100));

create table Trans_NselSpotDemat (nsd_Source varchar(4), nsd_AccountID int, nsd_BenID varchar(16), nsd_ISIN varchar(12), nsd_Quantity numeric(18, 3),
    nsd_TrnDate date, nsd_FileName varchar(200), nsd_CreateUser int, nsd_CreateDateTime timestamp default getdate());
create table Master_NsdlCalendar (cal_SettlementType varchar(4), cal_SettlementNo varchar(10), cal_TradeDate date, cal_PayinDate date, cal_PayoutDate date,
    cal_CreateUser varchar(10), cal_CreateDateTime varchar(30), primary key (cal_SettlementType, cal_SettlementNo));
create table Master_NSELContracts (nsc_Code varchar(30) primary key, nsc_Symbol varchar(30), nsc_LotSize int, nsc_ModifyUser int, nsc_ModifyDateTime timestamp);
create table Trans_ACEClosingRates (acr_Date date, acr_Symbol varchar(30), acr_ClosePrice numeric(18, 4), acr_ModifyUser int, acr_ModifyDateTime timestamp,
    primary key (acr_Date, acr_Symbol));
create table Trans_ExchangeTrades (ext_CompanyID varchar(10), ext_SegmentID int, ext_ClientCode varchar(20), ext_Symbol varchar(30), ext_Expiry date,
    ext_BuySell char(1), ext_Quantity int, ext_Price numeric(18, 4));

-- The fields of each line of an uploaded file after its header line.
create function file_rows(path text) returns setof text[] language sql as $$
    select string_to_array(trim(line), ',') from regexp_split_to_table(pg_read_file(path), E'\r?\n') with ordinality f(line, n)
    where n > 1 and trim(line) <> '' $$;

-- NSDL lines: DPID,ClientID,ISIN,Quantity,Date; CDSL DPC9 lines: BOID,ISIN,Quantity,Date.
create function NselSpotImport(src text, FilePath text, FileName text, Accountid int, CreatUser int) returns table("AertStatus" text) language plpgsql as $$
declare imported int;
begin
    if exists (select 1 from Trans_NselSpotDemat where nsd_Source = src and nsd_AccountID = Accountid and nsd_FileName = FileName) then
        return query select 'File ' || FileName || ' was imported before for this account';
        return;
    end if;
    insert into Trans_NselSpotDemat (nsd_Source, nsd_AccountID, nsd_BenID, nsd_ISIN, nsd_Quantity, nsd_TrnDate, nsd_FileName, nsd_CreateUser)
    select src, Accountid, f[1] || f[2], f[3], f[4]::numeric, f[5]::date, FileName, CreatUser
    from (select case when src = 'CDSL' then '{""}' || r else r end from file_rows(FilePath) r) x(f)
    where array_length(f, 1) = 5 and f[4] ~ '^[0-9]+(\.[0-9]+)?$' and f[5] ~ '^[0-9]{4}-[0-9]{2}-[0-9]{2}$';
    get diagnostics imported = row_count;
    return query select case when imported = 0 then 'No valid transactions in ' || FileName
        else imported || ' transactions imported from ' || FileName end;
end $$;
create function Import_NselSpotNsdlTrn(FilePath text, FileName text, Accountid int, CreatUser int) returns table("AertStatus" text) language sql as
    $$ select * from NselSpotImport('NSDL', FilePath, FileName, Accountid, CreatUser) $$;
create function Import_NselSpotCDSLDPC9(FilePath text, FileName text, Accountid int, CreatUser int) returns table("AertStatus" text) language sql as
    $$ select * from NselSpotImport('CDSL', FilePath, FileName, Accountid, CreatUser) $$;

-- Lines: SettlementType,SettlementNo,TradeDate,PayinDate,PayoutDate; fromdate and todate as MM-dd-yyyy.
create function sp_Import_NsdlCalendar_test(file_path text, userid text, create_modify_datetime text, fromdate text, todate text) returns void language sql as $$
    insert into Master_NsdlCalendar
    select f[1], f[2], f[3]::date, f[4]::date, f[5]::date, userid, create_modify_datetime from file_rows(file_path) f
    where f[3]::date between to_date(fromdate, 'MM-DD-YYYY') and to_date(todate, 'MM-DD-YYYY')
    on conflict (cal_SettlementType, cal_SettlementNo) do update set cal_TradeDate = excluded.cal_TradeDate, cal_PayinDate = excluded.cal_PayinDate,
        cal_PayoutDate = excluded.cal_PayoutDate, cal_CreateUser = excluded.cal_CreateUser, cal_CreateDateTime = excluded.cal_CreateDateTime $$;

-- Lines: ContractCode,Symbol,LotSize.
create function SP_INSUP_NSELContractsCSV(Module text, FilePath text, ModifyUser int) returns void language sql as $$
    insert into Master_NSELContracts select f[1], f[2], f[3]::int, ModifyUser, getdate() from file_rows(FilePath) f where Module = 'InsertNSELContracts'
    on conflict (nsc_Code) do update set nsc_Symbol = excluded.nsc_Symbol, nsc_LotSize = excluded.nsc_LotSize,
        nsc_ModifyUser = excluded.nsc_ModifyUser, nsc_ModifyDateTime = excluded.nsc_ModifyDateTime $$;

-- Lines: Date,Symbol,ClosePrice.
create function SP_INSUP_ACEClosingRates(Module text, FilePath text, ModifyUser int) returns void language sql as $$
    insert into Trans_ACEClosingRates select f[1]::date, f[2], f[3]::numeric, ModifyUser, getdate() from file_rows(FilePath) f where Module = 'InsertMarketStats'
    on conflict (acr_Date, acr_Symbol) do update set acr_ClosePrice = excluded.acr_ClosePrice,
        acr_ModifyUser = excluded.acr_ModifyUser, acr_ModifyDateTime = excluded.acr_ModifyDateTime $$;

-- Lines: ClientCode,Symbol,Expiry,BuySell,Quantity,Price. Returns the client, symbol and expiry groups where the
-- file and the trades on record for the company and segment differ.
create function Import_Orbis_NSEFO(FilePath text, ModifyUser int, ExcSegmt int, CompanyID text) returns table("Client Code" text, "Symbol" text,
    "Expiry" text, "Status" text, "Orbis Buy Qty" bigint, "Orbis Buy Amount" numeric, "Orbis Sell Qty" bigint, "Orbis Sell Amount" numeric,
    "Books Buy Qty" bigint, "Books Buy Amount" numeric, "Books Sell Qty" bigint, "Books Sell Amount" numeric, "Net Qty Difference" bigint,
    "Net Amount Difference" numeric) language sql as $$
    with t as (
        select 'O' src, f[1] client, f[2] symbol, f[3]::date expiry, upper(f[4]) side, f[5]::int qty, f[5]::int * f[6]::numeric amt from file_rows(FilePath) f
        union all
        select 'B', ext_ClientCode, ext_Symbol, ext_Expiry, ext_BuySell, ext_Quantity, ext_Quantity * ext_Price
        from Trans_ExchangeTrades where ext_CompanyID = CompanyID and ext_SegmentID = ExcSegmt),
    g as (
        select client, symbol, expiry, count(*) filter (where src = 'O') in_file, count(*) filter (where src = 'B') in_books,
            coalesce(sum(qty) filter (where src = 'O' and side = 'B'), 0) obq, coalesce(sum(amt) filter (where src = 'O' and side = 'B'), 0) oba,
            coalesce(sum(qty) filter (where src = 'O' and side = 'S'), 0) osq, coalesce(sum(amt) filter (where src = 'O' and side = 'S'), 0) osa,
            coalesce(sum(qty) filter (where src = 'B' and side = 'B'), 0) bbq, coalesce(sum(amt) filter (where src = 'B' and side = 'B'), 0) bba,
            coalesce(sum(qty) filter (where src = 'B' and side = 'S'), 0) bsq, coalesce(sum(amt) filter (where src = 'B' and side = 'S'), 0) bsa
        from t group by client, symbol, expiry)
    select client, symbol, to_char(expiry, 'DD Mon YYYY'),
        case when in_books = 0 then 'Not in books' when in_file = 0 then 'Not in Orbis file' else 'Mismatch' end,
        obq, oba, osq, osa, bbq, bba, bsq, bsa, (obq - osq) - (bbq - bsq), (oba - osa) - (bba - bsa)
    from g where (obq, oba, osq, osa) is distinct from (bbq, bba, bsq, bsa) order by 1, 2, expiry $$;

create function DpStockUsageFetchPOA(Dp text) returns table(DpSlipsIssued_ID int, DpSlipsIssued_DPID varchar, DpSlipsIssued_BenID varchar, benName varchar,
    DpSlipsIssued_SlipType int, strDpSlipsIssued_SlipType text, DpSlipsIssued_SlipFrom numeric, DpSlipsIssued_SlipTo numeric, DpSlipsIssued_ForPOA text,
    DpSlipsUsage_IssueDate text, DpSlipsIssued_TotalBooks int) language sql as $$
    select DpSlipsIssued_ID, DpSlipsIssued_DPID, DpSlipsIssued_BenID,
        case when Dp = 'CDSL' then (select CdslClients_FirstHolderName from Master_CdslClients where right(CdslClients_BOID, 8) = DpSlipsIssued_BenID)
            else (select NsdlClients_BenFirstHolderName from Master_NsdlClients where NsdlClients_BenAccountID = DpSlipsIssued_BenID and NsdlClients_DPID = DpSlipsIssued_DPID) end,
        DpSlipsIssued_SlipType, 'Combined Instruction Slips (POA)', DpSlipsIssued_SlipFrom, DpSlipsIssued_SlipTo,
        case when DpSlipsIssued_ForPOA = 'Y' then 'Yes' else 'No' end, to_char(DpSlipsUsage_IssueDate, 'DD Mon YYYY'), DpSlipsIssued_TotalBooks
    from Trans_DpSlipsIssued
    where DpSlipsIssued_SlipType = 99 and DpSlipsIssued_DPID in (select dp_dpid from tbl_master_companyDp where dp_depository = Dp)
    order by Trans_DpSlipsIssued.DpSlipsUsage_IssueDate desc, DpSlipsUsage_CreateDateTime desc $$;

create function DpStockUsageDeletePOA(DpSlipsIssued_ID int) returns void language sql as
    $$ delete from Trans_DpSlipsIssued where Trans_DpSlipsIssued.DpSlipsIssued_ID = $1 $$;

-- The rows needed to sign in: a company, its segment and a user.
insert into tbl_master_company values ('COR0000001', 'Demo Broking Ltd');
insert into tbl_master_companyExchange values (1, 'COR0000001', 2);
insert into tbl_master_user values (1, 'admin', 'COR0000001', 2);
