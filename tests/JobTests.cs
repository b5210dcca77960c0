/*
 * Drives the running site end to end through HTTP, one test per page behaviour. Each test signs in
 * a fresh random user, seeds or reads PostgreSQL through Db, and posts forms through Site. It then
 * checks the alert text, the returned HTML or the stored rows. Random account numbers, codes and
 * symbols keep each test's rows apart in the shared database, so the SQL checks filter on them.
 * Site.Post rebuilds the form from the hidden inputs of the page it last holds, so every test does
 * a Get first. Tests that post twice from one page put the saved HTML back into site.Html between
 * posts.
 */
using System.IO.Compression;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

public class JobTests
{
    /// <summary>
    /// Pairs consecutive arguments into name/value entries: Form("a", "1", "b", "2") gives a→1 and
    /// b→2. An odd trailing argument is dropped by the integer division, and a repeated name throws
    /// from ToDictionary.
    /// </summary>
    static Dictionary<string, string> Form(params string[] pairs) =>
        Enumerable.Range(0, pairs.Length / 2).ToDictionary(i => pairs[2 * i], i => pairs[2 * i + 1]);

    [Fact]
    public void NselSpotImportStoresBothFileTypesAgainstTheAccount()
    {
        var site = Site.SignedIn(out int user);
        int account = Random.Shared.Next(1000, int.MaxValue);
        site.Get("NselSpotDematTransactionImport.aspx");
        // The NSDL-Trn file has the DP id and the client id in separate columns; the final check
        // expects them stored joined, so IN300001 plus 10000001 gives IN30000110000001.
        site.Post("NselSpotDematTransactionImport.aspx", Form("txtAccName", "A" + account, "txtAccName_hidden", account.ToString(), "DdlFileType", "NSDL-Trn", "BtnImport", "Import"),
            ("FileUpload1", $"trn{account}.txt", "DPID,ClientID,ISIN,Quantity,Date\nIN300001,10000001,INE002A01018,100,2026-12-10\nIN300001,10000002,INE009A01021,25,2026-12-11\n"));
        Assert.Equal($"2 transactions imported from trn{account}.txt", site.Alert());
        // No account fields are sent here, so the account must reach the page through the hidden
        // inputs that Post copies from the previous response.
        site.Post("NselSpotDematTransactionImport.aspx", Form("DdlFileType", "CDSL-DPC9", "BtnImport", "Import"),
            ("FileUpload1", $"dpc9{account}.txt", "BOID,ISIN,Quantity,Date\n1201090000000001,INE002A01018,50,2026-12-10\n1201090000000002,INE002A01018,70,2026-12-12\n"));
        Assert.Equal($"2 transactions imported from dpc9{account}.txt", site.Alert());
        // Ordering by source, then BenID, puts the CDSL rows first. Quantities come back from the
        // numeric column with three decimals, so 50 reads as 50.000, and every row names the
        // signed-in user as creator.
        Assert.Equal(new[] { $"CDSL|1201090000000001|50.000|{user}", $"CDSL|1201090000000002|70.000|{user}", $"NSDL|IN30000110000001|100.000|{user}", $"NSDL|IN30000110000002|25.000|{user}" },
            Db.Rows($"select nsd_Source, nsd_BenID, nsd_Quantity, nsd_CreateUser from Trans_NselSpotDemat where nsd_AccountID = {account} order by 1, 2"));
    }

    [Fact]
    public void NselSpotImportRefusesRepeatsEmptyFilesAndMissingInput()
    {
        var site = Site.SignedIn(out _);
        int account = Random.Shared.Next(1000, int.MaxValue);
        var file = ("FileUpload1", $"trn{account}.txt", "DPID,ClientID,ISIN,Quantity,Date\nIN300001,10000001,INE002A01018,100,2026-12-10\n");
        site.Get("NselSpotDematTransactionImport.aspx");
        var fields = Form("txtAccName", "A" + account, "txtAccName_hidden", account.ToString(), "DdlFileType", "NSDL-Trn", "BtnImport", "Import");
        site.Post("NselSpotDematTransactionImport.aspx", fields, file);
        // The same file name posted again for the same account is refused, whatever its content.
        site.Post("NselSpotDematTransactionImport.aspx", fields, file);
        Assert.Equal($"File trn{account}.txt was imported before for this account", site.Alert());
        site.Post("NselSpotDematTransactionImport.aspx", fields, ("FileUpload1", $"bad{account}.txt", "DPID,ClientID,ISIN,Quantity,Date\nIN300001,10000001,INE002A01018,many,2026-12-10\n"));
        Assert.Equal($"No valid transactions in bad{account}.txt", site.Alert());
        // Exactly one row remains, the first import's, so neither the repeat nor the file with
        // quantity many stored anything.
        Assert.Single(Db.Rows($"select 1 from Trans_NselSpotDemat where nsd_AccountID = {account}"));
        // An empty file name and body stand for no file chosen.
        site.Post("NselSpotDematTransactionImport.aspx", fields, ("FileUpload1", "", ""));
        Assert.Equal("Please Select a File to Import !!!", site.Alert());
        // Only a blank account name is sent while a file is present, so the account message is
        // expected here.
        site.Post("NselSpotDematTransactionImport.aspx", Form("txtAccName", "", "BtnImport", "Import"), file);
        Assert.Equal("Please Enter Account !!", site.Alert());
    }

    [Fact]
    public void CalendarImportStoresTheRowsInsideTheDates()
    {
        var site = Site.SignedIn(out int user);
        int n = Random.Shared.Next(100000, 999999);
        site.Get("frmImportNsdlCalendar.aspx");
        // The page pre-fills a date input with today's date in dd-MM-yyyy.
        Assert.Contains($"value=\"{DateTime.Now:dd-MM-yyyy}\"", site.Html);
        // Dates are sent as dd-MM-yyyy. The range 1 to 31 December 2026 keeps trade dates
        // 2026-12-01 and 2026-12-31, so both ends are inclusive. It drops 2027-01-04, so
        // settlement n+2 is never stored.
        site.Post("frmImportNsdlCalendar.aspx", Form("txtstartDate", "01-12-2026", "txtendDate", "31-12-2026", "btnImport", "Import"), ("FileUpload1", "calendar.txt",
            $"SettlementType,SettlementNo,TradeDate,PayinDate,PayoutDate\nN,{n},2026-12-01,2026-12-02,2026-12-03\nN,{n + 1},2026-12-31,2027-01-01,2027-01-02\nN,{n + 2},2027-01-04,2027-01-05,2027-01-06\n"));
        Assert.Contains("File calendar.txt has been imported successfully.", site.Html);
        Assert.Equal(new[] { $"{n}|2026-12-01|{user}", $"{n + 1}|2026-12-31|{user}" },
            Db.Rows($"select cal_SettlementNo, to_char(cal_TradeDate, 'YYYY-MM-DD'), cal_CreateUser from Master_NsdlCalendar where cal_SettlementNo in ('{n}', '{n + 1}', '{n + 2}') order by 1"));
    }

    [Fact]
    public void CalendarImportShowsMissingFilesAndDatabaseErrors()
    {
        var site = Site.SignedIn(out _);
        site.Get("frmImportNsdlCalendar.aspx");
        site.Post("frmImportNsdlCalendar.aspx", Form("btnImport", "Import"), ("FileUpload1", "", ""));
        Assert.Contains("Please select a file to import...", site.Html);
        // Read as dd-MM-yyyy, 01-13-2026 has month 13. The page is expected to show the PostgreSQL
        // error text rather than a validation message.
        site.Post("frmImportNsdlCalendar.aspx", Form("txtstartDate", "01-13-2026", "btnImport", "Import"), ("FileUpload1", "calendar.txt", "header\nN,1,2026-12-01,2026-12-02,2026-12-03\n"));
        Assert.Contains("date/time field value out of range", site.Html);
    }

    [Fact]
    public void ContractsImportAddsNewAndUpdatesKnownContracts()
    {
        var site = Site.SignedIn(out int user);
        string code = "FUT" + Random.Shared.Next();
        site.Get("frm_MCEXContracts.aspx");
        site.Post("frm_MCEXContracts.aspx", Form("BtnSave", "Import"), ("MCXSelectFile", "contracts.csv", $"ContractCode,Symbol,LotSize\n{code}A,GOLD,100\n{code}B,SILVER,30\n"));
        Assert.Equal("Import Successfully!", site.Alert());
        // The second file repeats contract A with lot size 200 and leaves out B. The check expects
        // A updated in place and B kept with 30.
        site.Post("frm_MCEXContracts.aspx", Form("BtnSave", "Import"), ("MCXSelectFile", "contracts.csv", $"ContractCode,Symbol,LotSize\n{code}A,GOLD,200\n"));
        // The underscore in the like pattern matches exactly one character, so only this test's A
        // and B codes are picked.
        Assert.Equal(new[] { $"{code}A|GOLD|200|{user}", $"{code}B|SILVER|30|{user}" },
            Db.Rows($"select nsc_Code, nsc_Symbol, nsc_LotSize, nsc_ModifyUser from Master_NSELContracts where nsc_Code like '{code}_' order by 1"));
    }

    [Fact]
    public void ClosingRatesImportStoresRatesAndTheNoButtonHidesTheRow()
    {
        var site = Site.SignedIn(out int user);
        string symbol = "SYM" + Random.Shared.Next();
        site.Get("frm_ACEClosingRates.aspx");
        site.Post("frm_ACEClosingRates.aspx", Form("BtnSave", "Import"), ("MarketStatsSelectFile", "rates.csv", $"Date,Symbol,ClosePrice\n2026-12-11,{symbol},6200.5\n2026-12-12,{symbol},6210\n"));
        Assert.Equal("Import Successfully!", site.Alert());
        // Only 2026-12-12 is imported again, so its price goes from 6210 to 6215.25 while
        // 2026-12-11 keeps 6200.5. The numeric column returns four decimals.
        site.Post("frm_ACEClosingRates.aspx", Form("BtnSave", "Import"), ("MarketStatsSelectFile", "rates.csv", $"Date,Symbol,ClosePrice\n2026-12-12,{symbol},6215.25\n"));
        Assert.Equal(new[] { $"2026-12-11|6200.5000|{user}", $"2026-12-12|6215.2500|{user}" },
            Db.Rows($"select to_char(acr_Date, 'YYYY-MM-DD'), acr_ClosePrice, acr_ModifyUser from Trans_ACEClosingRates where acr_Symbol = '{symbol}' order by 1"));
        // The No button posts back with the hidden inputs of the import result page. The response
        // must succeed and no longer contain the trYesNo row.
        site.Post("frm_ACEClosingRates.aspx", Form("btnNo", "No"));
        Assert.Equal(HttpStatusCode.OK, site.Response.StatusCode);
        Assert.DoesNotContain("trYesNo", site.Html);
    }

    [Fact]
    public void ImportsRefuseABlankFileAndReportFailures()
    {
        // One name serves both pages, so both File.Exists checks look for the same upload under
        // /tmp/crm-sqlfiles.
        string name = $"bad{Random.Shared.Next()}.csv";
        var site = Site.SignedIn(out _);
        site.Get("frm_MCEXContracts.aspx");
        site.Post("frm_MCEXContracts.aspx", Form("BtnSave", "Import"), ("MCXSelectFile", "", ""));
        Assert.Equal("Selected File Cannot Be Blank!", site.Alert());
        site.Post("frm_MCEXContracts.aspx", Form("BtnSave", "Import"), ("MCXSelectFile", name, "ContractCode,Symbol,LotSize\nFUT1,GOLD,many\n"));
        // The lot size many reaches PostgreSQL, and its integer parse error becomes the alert.
        Assert.StartsWith("invalid input syntax for type integer", site.Alert());
        // The uploaded copy must be gone after the failed import.
        Assert.False(File.Exists("/tmp/crm-sqlfiles/" + name));
        site.Get("frm_ACEClosingRates.aspx");
        site.Post("frm_ACEClosingRates.aspx", Form("BtnSave", "Import"), ("MarketStatsSelectFile", "", ""));
        Assert.Equal("Selected File Cannot Be Blank!", site.Alert());
        site.Post("frm_ACEClosingRates.aspx", Form("BtnSave", "Import"), ("MarketStatsSelectFile", name, "Date,Symbol,ClosePrice\n2026-12-11,GOLD,many\n"));
        // Here the price many fails PostgreSQL's numeric parse instead.
        Assert.StartsWith("invalid input syntax for type numeric", site.Alert());
        Assert.False(File.Exists("/tmp/crm-sqlfiles/" + name));
    }

    /// <summary>
    /// Column order of the reconciliation upload, shared by both reconciliation tests.
    /// </summary>
    const string OrbisHeader = "ClientCode,Symbol,Expiry,BuySell,Quantity,Price\n";

    /// <summary>
    /// Seeds three booked trades for the company that SignedIn made from this user (C plus the user
    /// modulo 100000000). C1 NIFTY buys 50 at 24000.5 and sells 25 at 24100; C2 BANKNIFTY buys 15
    /// at 51000.
    /// </summary>
    static void TradesOnRecord(int user) =>
        Db.Run($"insert into Trans_ExchangeTrades values ('C{user % 100000000}', {user}, 'C1', 'NIFTY', '2026-12-31', 'B', 50, 24000.5), "
            + $"('C{user % 100000000}', {user}, 'C1', 'NIFTY', '2026-12-31', 'S', 25, 24100), ('C{user % 100000000}', {user}, 'C2', 'BANKNIFTY', '2026-12-31', 'B', 15, 51000)");

    // Each row of the first sheet, its cells joined by '|', numbers marked with '#'.
    static List<string> Sheet(byte[] xlsx)
    {
        // Reads the workbook through its zip parts.
        XNamespace ns = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
        using var zip = new ZipArchive(new MemoryStream(xlsx));
        // Shared strings are kept in file order, so a cell's index points into this list.
        var strings = XDocument.Load(zip.GetEntry("xl/sharedStrings.xml")!.Open()).Descendants(ns + "t").Select(t => t.Value).ToList();
        // A cell with t="s" holds a shared-string index. Any other cell gets '#' before its raw
        // value, so 1200025 reads #1200025.
        return XDocument.Load(zip.GetEntry("xl/worksheets/sheet1.xml")!.Open()).Descendants(ns + "row").Select(row => string.Join("|", row.Elements(ns + "c")
            .Select(c => (string)c.Attribute("t") == "s" ? strings[(int)c.Element(ns + "v")!] : "#" + c.Element(ns + "v")!.Value))).ToList();
    }

    [Fact]
    public void OrbisReconciliationDownloadsTheDifferencesAsExcel()
    {
        var site = Site.SignedIn(out int user);
        TradesOnRecord(user);
        site.Get("management_Reco_OrbisTrades.aspx");
        // Against the seeded books, C1 sells 20 instead of 25, C2 matches, and C3 exists only in
        // the file.
        site.Post("management_Reco_OrbisTrades.aspx", Form("BtnGenerate", "Generate"), ("OFDSelectFile", "orbis.csv",
            OrbisHeader + "C1,NIFTY,2026-12-31,B,50,24000.5\nC1,NIFTY,2026-12-31,S,20,24100\nC2,BANKNIFTY,2026-12-31,B,15,51000\nC3,RELIANCE,2026-12-31,B,250,1300.25\n"));
        // The download is an attachment named OrbisTradeReco_ followed by the digits and letters
        // the pattern allows.
        Assert.Matches(@"attachment; filename=OrbisTradeReco_\d{2}[A-Za-z]{3}\d{13}\.xlsx", site.Response.Content.Headers.GetValues("Content-Disposition").Single());
        var rows = Sheet(site.Response.Content.ReadAsByteArrayAsync().Result);
        // The first row is the download stamp down to milliseconds, so only its shape is checked.
        Assert.Matches(@"^Download On: \d{2} [A-Za-z]{3} \d{4} \d{2}:\d{2}:\d{2}:\d{3}$", rows[0]);
        // For C1, the file buys 50×24000.5=1200025 and sells 20×24100=482000, while the books sell
        // 25×24100=602500. Net quantities 30 and 25 differ by 5; net amounts 718025 and 597525
        // differ by 120500. C2 matches fully, so it has no row. C3 is 250×1300.25=325062.5, with
        // zeros on the books side.
        Assert.Equal(new[] { $"Download By: user{user}", "File Selected : orbis.csv", $"Company {user}",
            "Client Code|Symbol|Expiry|Status|Orbis Buy Qty|Orbis Buy Amount|Orbis Sell Qty|Orbis Sell Amount|Books Buy Qty|Books Buy Amount|Books Sell Qty|Books Sell Amount|Net Qty Difference|Net Amount Difference",
            "C1|NIFTY|31 Dec 2026|Mismatch|#50|#1200025|#20|#482000|#50|#1200025|#25|#602500|#5|#120500",
            "C3|RELIANCE|31 Dec 2026|Not in books|#250|#325062.5|#0|#0|#0|#0|#0|#0|#250|#325062.5" }, rows.Skip(1));
    }

    [Fact]
    public void OrbisReconciliationReportsNothingToShowAndFailures()
    {
        var site = Site.SignedIn(out int user);
        TradesOnRecord(user);
        site.Get("management_Reco_OrbisTrades.aspx");
        // This file equals the seeded books exactly, so there is no difference row.
        site.Post("management_Reco_OrbisTrades.aspx", Form("BtnGenerate", "Generate"), ("OFDSelectFile", "orbis.csv",
            OrbisHeader + "C1,NIFTY,2026-12-31,B,50,24000.5\nC1,NIFTY,2026-12-31,S,25,24100\nC2,BANKNIFTY,2026-12-31,B,15,51000\n"));
        Assert.Contains("No records found!!", site.Html);
        site.Post("management_Reco_OrbisTrades.aspx", Form("BtnGenerate", "Generate"), ("OFDSelectFile", "orbis.csv", OrbisHeader + "C1,NIFTY,2026-12-31,B,many,1\n"));
        // The database error text is followed by a <br> and the page's own failure message.
        Assert.Matches("invalid input syntax for type integer: \"many\".*<br>Error Generating. Please try again", site.Html);
    }

    // Two POA slip books and one other slip on a new NSDL DP; returns the DP and the first book's slip number base.
    static (string Dp, int Slip) PoaSlips()
    {
        // A multiple of 1000 between 100000 and 9999000, so slip+1 to slip+350 form ranges private
        // to this call. For example, 123000 gives A 123001–123050 and B 123101–123200.
        int slip = Random.Shared.Next(100, 9999) * 1000;
        string dp = "IN" + Random.Shared.Next(100000, 999999);
        // A has ForPOA Y and B has N; both are slip type 99, while C has type 1.
        Db.Run($"insert into tbl_master_companyDp values ('{dp}', 'NSDL'); insert into Master_NsdlClients values ('{dp}', 'A{slip}', 'Holder{slip}A'), ('{dp}', 'B{slip}', 'Holder{slip}B');"
            + "insert into Trans_DpSlipsIssued (DpSlipsIssued_DPID, DpSlipsIssued_BenID, DpSlipsIssued_SlipType, DpSlipsIssued_SlipFrom, DpSlipsIssued_SlipTo, DpSlipsIssued_TotalBooks, DpSlipsIssued_ForPOA, DpSlipsUsage_IssueDate) values "
            + $"('{dp}', 'A{slip}', 99, {slip + 1}, {slip + 50}, 1, 'Y', '2026-01-15'), ('{dp}', 'B{slip}', 99, {slip + 101}, {slip + 200}, 2, 'N', '2026-02-16'), ('{dp}', 'C{slip}', 1, {slip + 301}, {slip + 350}, 1, 'N', '2026-02-17')");
        return (dp, slip);
    }

    /// <summary>
    /// Builds a grid callback postback; its parameter goes in the gridStcokIssue$Parameters field.
    /// </summary>
    static Dictionary<string, string> Callback(string parameter) => Form("__EVENTTARGET", "gridStcokIssue", "__EVENTARGUMENT", "callback", "gridStcokIssue$Parameters", parameter);

    [Fact]
    public void PoaSlipsAreListedAndDeleted()
    {
        var site = Site.SignedIn(out _);
        var (dp, slip) = PoaSlips();
        site.Get("frmnsdlslipIssuedPOA.aspx?type=NSDL");
        // Row A's cells are the BenID, the slip type caption, the holder from Master_NsdlClients,
        // the slip range, the book count, ForPOA shown as Yes, and the issue date as dd MMM yyyy.
        Assert.Contains($"<td>A{slip}</td><td>Combined Instruction Slips (POA)</td><td>Holder{slip}A</td><td>{slip + 1}</td><td>{slip + 50}</td><td>1</td><td>Yes</td><td>15 Jan 2026</td>", site.Html);
        Assert.Contains($"<td>B{slip}</td>", site.Html);
        // C has slip type 1 and is kept out of this listing.
        Assert.DoesNotContain($"<td>C{slip}</td>", site.Html);
        string id = Db.Rows($"select DpSlipsIssued_ID from Trans_DpSlipsIssued where DpSlipsIssued_BenID = 'A{slip}'").Single();
        // A delete is a postback whose event argument is delete followed by the row id.
        site.Post("frmnsdlslipIssuedPOA.aspx?type=NSDL", Form("__EVENTTARGET", "gridStcokIssue", "__EVENTARGUMENT", "delete" + id));
        // cpEND is checked only as returned: 3 after the delete and 4 after the s callback.
        Assert.Contains("cpEND: '3'", site.Html);
        Assert.DoesNotContain($"<td>A{slip}</td>", site.Html);
        Assert.Empty(Db.Rows($"select 1 from Trans_DpSlipsIssued where DpSlipsIssued_BenID = 'A{slip}'"));
        site.Post("frmnsdlslipIssuedPOA.aspx?type=NSDL", Callback("s"));
        Assert.Contains("cpEND: '4'", site.Html);
    }

    [Fact]
    public void PoaGridFiltersEachColumnByItsCaption()
    {
        var site = Site.SignedIn(out _);
        var (dp, slip) = PoaSlips();
        site.Get("frmnsdlslipIssuedPOA.aspx?type=NSDL");
        // The s callback renders the filter row. Its HTML is kept so that every filter posts from
        // the same page state.
        site.Post("frmnsdlslipIssuedPOA.aspx?type=NSDL", Callback("s"));
        string withFilterRow = site.Html;
        Assert.Contains("name=\"gridStcokIssue$Filter7\"", withFilterRow);
        // Each entry holds one column's value and whether A and B should remain. Matching ignores
        // case (poa, holder…b). Column 3 keeps B for slip+120, a number inside B's range slip+101
        // to slip+200 that equals neither row's From. Column 4 keeps A for A's To, slip+50, and
        // column 5 keeps B for its 2 books.
        var filters = new (string Value, bool A, bool B)[] { ($"A{slip}", true, false), ("poa", true, true), ($"holder{slip}b", false, true),
            ((slip + 120).ToString(), false, true), ((slip + 50).ToString(), true, false), ("2", false, true), ("Yes", true, false), ("16 Feb 2026", false, true) };
        for (int column = 0; column < filters.Length; column++)
        {
            // Restoring the filter-row page makes Post send its hidden inputs rather than those of
            // the last filtered response.
            site.Html = withFilterRow;
            site.Post("frmnsdlslipIssuedPOA.aspx?type=NSDL", Form("__EVENTTARGET", "gridStcokIssue", "__EVENTARGUMENT", "filter" + column, "gridStcokIssue$Filter" + column, filters[column].Value));
            Assert.True(filters[column].A == site.Html.Contains($"<td>A{slip}</td>") && filters[column].B == site.Html.Contains($"<td>B{slip}</td>"), "filter " + column);
        }
        // After the All callback, both rows are expected back.
        site.Post("frmnsdlslipIssuedPOA.aspx?type=NSDL", Callback("All"));
        Assert.Contains($"<td>A{slip}</td>", site.Html);
        Assert.Contains($"<td>B{slip}</td>", site.Html);
        // Adds a CDSL DP with one slip whose BenID is the slip as eight digits. The client row's
        // id is 12010900 followed by those same eight digits, and it holds the name Cdsl{slip}.
        Db.Run($"insert into tbl_master_companyDp values ('C{dp}', 'CDSL'); insert into Master_CdslClients values ('12010900{slip:D8}', 'Cdsl{slip}');"
            + $"insert into Trans_DpSlipsIssued (DpSlipsIssued_DPID, DpSlipsIssued_BenID, DpSlipsIssued_SlipType) values ('C{dp}', '{slip:D8}', 99)");
        site.Get("frmnsdlslipIssuedPOA.aspx?type=CDSL");
        site.Post("frmnsdlslipIssuedPOA.aspx?type=CDSL", Callback("s"));
        // Filtering column 2 by the lowercase holder name is expected to find the slip through
        // that client's name.
        site.Post("frmnsdlslipIssuedPOA.aspx?type=CDSL", Form("__EVENTTARGET", "gridStcokIssue", "__EVENTARGUMENT", "filter2", "gridStcokIssue$Filter2", $"cdsl{slip}"));
        Assert.Contains($"<td>{slip:D8}</td>", site.Html);
    }

    // A lead with two addresses and three offered products (a CF product, an insurance product, none) under a phone call and a sales visit.
    static (string Lead, int Call) Lead()
    {
        // The same eight digits serve as the lead suffix and every seeded id, so the call, visit,
        // activity and disposition all share n.
        int n = Random.Shared.Next(10000000, 99999999);
        string lead = "LD" + n;
        // Quotes are doubled inside the SQL literals, so the address is stored as 12 O'Hara Road
        // and the insurer as Insurer's n.
        Db.Run($"insert into tbl_master_lead (cnt_internalid) values ('{lead}'); insert into tbl_master_calldispositions values ({n}, 'Interested');"
            + $"insert into tbl_trans_phonecall values ({n}, {n}, null, null, '{lead}', {n}); insert into tbl_trans_Activies values ({n});"
            + $"insert into tbl_master_SalesVisitOutCome values ({n}, 'Visited'); insert into tbl_trans_salesVisit values ({n}, {n}, null, null, '{lead}', {n});"
            + $"insert into tbl_master_address (add_cntId, add_address1) values ('{lead}', '12 O''Hara Road'), ('{lead}', '4 Park Street');"
            + $"insert into tbl_master_CFProducts values ('HLO{n}', 'Home Loan {n}'); insert into tbl_master_products values ('INS{n}', 'Life Cover {n}');"
            + $"insert into tbl_master_productsDetails values ('INS{n}', 'IR{n}'); insert into tbl_master_insurerName values ('IR{n}', 'Insurer''s {n}');"
            + "insert into tbl_trans_offeredProduct (ofp_leadId, ofp_activityId, ofp_productTypeId, ofp_probableAmount, ofp_productId) values "
            + $"('{lead}', {n}, 'Loan', 500000, 'HLO{n}'), ('{lead}', {n}, 'Insurance', 25000.5, 'INS{n}'), ('{lead}', {n}, 'Other', 100, null)");
        return (lead, n);
    }

    /// <summary>
    /// Takes the one table row (split at &lt;tr&gt;) that holds the product text and returns its
    /// checkbox field name. Single throws if no row, or more than one row, contains the text.
    /// </summary>
    static string CheckBoxOf(string html, string product) =>
        Regex.Match(html.Split("<tr>").Single(row => row.Contains(product)), "name=\"(grdProducts\\$ctl\\d+\\$chkProd)\"").Groups[1].Value;

    [Fact]
    public void OfferedProductsAreListedUpdatedAndDeleted()
    {
        var (lead, n) = Lead();
        // The extra text is appended to the sign-in query after ReturnUrl=crm.js and carries the
        // phone call id.
        var site = Site.SignedIn(out _, "&phonecallid=" + n);
        site.Get("frmProductDetails.aspx");
        Assert.Contains($"Home Loan {n}", site.Html);
        Assert.Contains($"Life Cover {n}", site.Html);
        // FillValues gets the offered product count: 3 here and 2 after one delete.
        Assert.Contains("window.parent.FillValues(3)", site.Html);
        var ids = Db.Rows($"select add_id from tbl_master_address where add_cntId = '{lead}' order by add_id");
        Assert.Contains($"saveAddressString('12 O\\u0027Hara Road@@@@{ids[0]}||4 Park Street@@@@{ids[1]}||')", site.Html);
        string page = site.Html;
        string insurance = Db.Rows($"select ofp_id from tbl_trans_offeredProduct where ofp_productId = 'INS{n}'").Single();
        // Ticking the Life Cover checkbox selects the insurance row for update.
        site.Post("frmProductDetails.aspx", Form("btnUpdateProd", "Update", CheckBoxOf(page, $"Life Cover {n}"), "on"));
        // The update call carries the row id, type, amount with two decimals (25000.5 as
        // 25000.50), product, insurer name and both ids.
        Assert.Contains($"CallDhtlForms('UPDATE','id={insurance}&ProductType=Insurance&ProductAmount=25000.50&prod=Life Cover {n}&Comp=Insurer\\u0027s {n}&CompID=IR{n}&PID=INS{n}')", site.Html);
        // Restores the listing page so that the delete posts its hidden inputs, not those of the
        // update response.
        site.Html = page;
        site.Post("frmProductDetails.aspx", Form("btnDelete", "Delete", CheckBoxOf(page, $"Home Loan {n}"), "on"));
        // Only the Loan row is gone.
        Assert.Equal(new[] { "Insurance", "Other" }, Db.Rows($"select ofp_productTypeId from tbl_trans_offeredProduct where ofp_leadId = '{lead}' order by 1"));
        Assert.DoesNotContain($"Home Loan {n}", site.Html);
        Assert.Contains("window.parent.FillValues(2)", site.Html);
    }

    [Fact]
    public void OfferedProductsOfASalesVisitNeedAChoiceToUpdateOrDelete()
    {
        var (_, n) = Lead();
        // Passing SalesVisitID instead of phonecallid shows the products of the visit.
        var site = Site.SignedIn(out _, "&SalesVisitID=" + n);
        site.Get("frmProductDetails.aspx");
        Assert.Contains($"Life Cover {n}", site.Html);
        // For a sales visit, the address call is saveAddressString123.
        Assert.Contains("saveAddressString123('12 O\\u0027Hara Road@@@@", site.Html);
        string page = site.Html;
        // No checkbox field is posted, so nothing is selected.
        site.Post("frmProductDetails.aspx", Form("btnUpdateProd", "Update"));
        Assert.Equal("Choose One Product For Update", site.Alert());
        site.Html = page;
        site.Post("frmProductDetails.aspx", Form("btnDelete", "Delete"));
        Assert.Equal("Choose At Least One Product For Delete", site.Alert());
        // All three seeded rows must remain.
        Assert.Equal(3, Db.Rows($"select 1 from tbl_trans_offeredProduct where ofp_activityId = {n}").Count);
    }

    [Fact]
    public void PagesSendVisitorsWhoAreNotSignedInToTheSignIn()
    {
        // With no cookie container and no redirect following, each response is the raw answer to a
        // visitor who is not signed in.
        var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = new Uri(Site.Address) };
        foreach (var page in new[] { "frmImportNsdlCalendar.aspx", "frm_MCEXContracts.aspx", "frm_ACEClosingRates.aspx", "management_Reco_OrbisTrades.aspx", "frmnsdlslipIssuedPOA.aspx?type=NSDL" })
            Assert.StartsWith("/signin.axd?ReturnUrl=", http.GetAsync(page).Result.Headers.Location!.ToString());
        // Signing in with user 0 is refused with 403.
        Assert.Equal(HttpStatusCode.Forbidden, http.GetAsync("signin.axd?user=0").Result.StatusCode);
        // This page answers with a SignOff script instead of a redirect.
        Assert.Contains("<script>SignOff();</script>", http.GetAsync("NselSpotDematTransactionImport.aspx").Result.Content.ReadAsStringAsync().Result);
    }
}
