<%@ Page Language="C#" AutoEventWireup="true" Inherits="frm_MCEXContracts" %>
<html>
<head runat="server">
    <title>Contracts Import</title>
    <script type="text/javascript" src="crm.js"></script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:FileUpload ID="MCXSelectFile" runat="server" />
        <asp:Button ID="BtnSave" runat="server" Text="Import" OnClick="BtnSave_Click" />
    </form>
</body>
</html>
