<%@ Page Language="C#" AutoEventWireup="true" Inherits="management_frmnsdlslipIssuedPOA" %>
<html>
<head id="Head1" runat="server">
    <title>Slips Issued For POA</title>
    <script type="text/javascript" src="crm.js"></script>
    <script type="text/javascript">
        function PageLoad() {
            if (grid.cpEND == '3') alert('Record Deleted Successfully');
            else if (grid.cpEND == '2') alert('Record Could Not Be Deleted');
            else return;
            document.getElementById('hdnID').value = '';
        }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager" runat="server" />
        <input type="button" value="Filter" onclick="grid.PerformCallback('s')" />
        <input type="button" value="All Records" onclick="grid.PerformCallback('All')" />
        <asp:Label ID="lblMessage" runat="server" />
        <dx:ASPxGridView ID="gridStcokIssue" runat="server" ClientInstanceName="grid" KeyFieldName="DpSlipsIssued_ID"
            OnCustomCallback="gridStcokIssue_CustomCallback" OnCustomJSProperties="gridStcokIssue_CustomJSProperties"
            OnProcessColumnAutoFilter="gridStcokIssue_ProcessColumnAutoFilter"
            OnRowDeleting="gridStcokIssue_RowDeleting" OnRowDeleted="gridStcokIssue_RowDeleted">
            <Columns>
                <dx:GridViewDataTextColumn FieldName="DpSlipsIssued_BenID" Caption="Account" EditFormCaption="Account" />
                <dx:GridViewDataTextColumn FieldName="strDpSlipsIssued_SlipType" Caption="Slip Type" EditFormCaption="Slip Type" />
                <dx:GridViewDataTextColumn FieldName="benName" Caption="Name" EditFormCaption="Name" />
                <dx:GridViewDataTextColumn FieldName="DpSlipsIssued_SlipFrom" Caption="Slip From" EditFormCaption="Slip From" />
                <dx:GridViewDataTextColumn FieldName="DpSlipsIssued_SlipTo" Caption="Slip To" EditFormCaption="Slip To" />
                <dx:GridViewDataTextColumn FieldName="DpSlipsIssued_TotalBooks" Caption="Total Books" EditFormCaption="Total Books" />
                <dx:GridViewDataTextColumn FieldName="DpSlipsIssued_ForPOA" Caption="Used For POA" EditFormCaption="Used For POA" />
                <dx:GridViewDataTextColumn FieldName="DpSlipsUsage_IssueDate" Caption="Issue Date" EditFormCaption="Issue Date" />
                <dx:GridViewCommandColumn Caption="Delete" />
            </Columns>
            <SettingsText ConfirmDelete="Do You Want To Delete This Record ???" />
        </dx:ASPxGridView>
        <asp:HiddenField ID="hdnID" runat="server" />
        <asp:HiddenField ID="hdnSeg" runat="server" />
        <asp:SqlDataSource ID="SqlDataSource1" runat="server" />
    </form>
</body>
</html>
