<%@ Page Language="C#" AutoEventWireup="true" Inherits="management_Reco_OrbisTrades" %>
<html>
<head runat="server">
    <title>Orbis Trade Reconciliation</title>
    <script type="text/javascript" src="crm.js"></script>
</head>
<body>
    <form id="form1" runat="server">
        Orbis NSE F&amp;O trade file <asp:FileUpload ID="OFDSelectFile" runat="server" />
        <asp:Button ID="BtnGenerate" runat="server" Text="Generate" OnClick="BtnGenerate_Click" />
        <asp:HiddenField ID="hdnFileName" runat="server" />
        <asp:HiddenField ID="hdnPath" runat="server" />
        <asp:Label ID="importstatus" runat="server" />
    </form>
</body>
</html>
