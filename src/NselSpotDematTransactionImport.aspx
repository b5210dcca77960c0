<%@ Page Language="C#" AutoEventWireup="true" Inherits="management_NselSpotDematTransactionImport" %>
<html>
<head runat="server">
    <title>NSEL Spot Demat Transaction Import</title>
    <script type="text/javascript" src="crm.js"></script>
    <script type="text/javascript">
        function fnAlert(message) { alert(message); }
        function Page_Load(segment) { document.getElementById('txtAccName').focus(); }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        Account id <asp:TextBox ID="txtAccName" runat="server" onchange="document.getElementById('txtAccName_hidden').value = this.value;" />
        <asp:TextBox ID="txtAccName_hidden" runat="server" style="display:none" />
        File type <asp:DropDownList ID="DdlFileType" runat="server">
            <asp:ListItem Value="NSDL-Trn">NSDL Transactions</asp:ListItem>
            <asp:ListItem Value="CDSL-DPC9">CDSL DPC9</asp:ListItem>
        </asp:DropDownList>
        <asp:FileUpload ID="FileUpload1" runat="server" />
        <asp:Button ID="BtnImport" runat="server" Text="Import" OnClick="BtnImport_Click" />
    </form>
</body>
</html>
