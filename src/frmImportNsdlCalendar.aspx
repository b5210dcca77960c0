<%@ Page Language="C#" AutoEventWireup="true" Inherits="management_frmImportNsdlCalendar" %>
<html>
<head runat="server">
    <title>NSDL Calendar Import</title>
    <script type="text/javascript" src="crm.js"></script>
</head>
<body>
    <form id="form1" runat="server">
        From <dx:ASPxDateEdit ID="txtstartDate" runat="server" />
        To <dx:ASPxDateEdit ID="txtendDate" runat="server" />
        <asp:FileUpload ID="FileUpload1" runat="server" />
        <asp:Button ID="btnImport" runat="server" Text="Import" OnClick="btnImport_Click" />
        <asp:Label ID="lblImportStatus" runat="server" />
    </form>
</body>
</html>
