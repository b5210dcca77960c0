<%@ Page Language="C#" AutoEventWireup="true" EnableEventValidation="false" Inherits="management_frm_ACEClosingRates" %>
<html>
<head runat="server">
    <title>ACE Closing Rates Import</title>
    <script type="text/javascript" src="crm.js"></script>
    <script type="text/javascript">
        function URL() { SignOff(); }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <table>
            <tr>
                <td><asp:FileUpload ID="MarketStatsSelectFile" runat="server" /></td>
                <td><asp:Button ID="BtnSave" runat="server" Text="Import" OnClick="BtnSave_Click" /></td>
            </tr>
            <tr id="trYesNo" runat="server">
                <td>The file was imported before. Import it again?</td>
                <td><asp:Button ID="btnYes" runat="server" Text="Yes" OnClick="btnYes_Click" /> <asp:Button ID="btnNo" runat="server" Text="No" OnClick="btnNo_Click" /></td>
            </tr>
        </table>
        <asp:HiddenField ID="hdfname" runat="server" />
    </form>
</body>
</html>
