<%@ Page Language="C#" AutoEventWireup="true" Inherits="management_frmProductDetails" %>
<html>
<head runat="server">
    <title>Offered Products</title>
    <script type="text/javascript" src="crm.js"></script>
    <script type="text/javascript">
        function height1() { height(); }
        function FillValues(count) { document.getElementById('productCount').innerHTML = count + ' product(s)'; }
        function fillPlaces(id, addresses) {
            var sel = window.parent.document.getElementById(id);
            sel.options.length = 0;
            var items = addresses.split('||');
            for (var i = 0; i < items.length - 1; i++) {
                var parts = items[i].split('@@@@');
                sel.options[sel.options.length] = new Option(parts[0], parts[1]);
            }
        }
        function saveAddressString(addresses) { fillPlaces('drpVisitPlace', addresses); }
        function saveAddressString123(addresses) { fillPlaces('drpNextVisitPlace', addresses); }
        function CallDhtlForms(mode, query) { document.getElementById('productForm').innerHTML = mode + ': ' + query; }
        function chkclicked(chk, id) { chk.parentNode.parentNode.style.background = chk.checked ? '#ffd' : ''; }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <span id="productCount"></span>
        <asp:GridView ID="grdProducts" runat="server" AutoGenerateColumns="false" OnRowDataBound="grdProducts_RowDataBound">
            <Columns>
                <asp:TemplateField>
                    <ItemTemplate>
                        <asp:CheckBox ID="chkProd" runat="server" />
                        <asp:Label ID="lblProdId" runat="server" Text='<%# Eval("Offered Id") %>' Visible="false" />
                        <asp:Label ID="lblCompanyID" runat="server" Text='<%# Eval("Company ID") %>' Visible="false" />
                        <asp:Label ID="lblIntPID" runat="server" Text='<%# Eval("ProdIndID") %>' Visible="false" />
                    </ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField HeaderText="Product Type"><ItemTemplate><asp:Label ID="lblProductType" runat="server" Text='<%# Eval("Product Type") %>' /></ItemTemplate></asp:TemplateField>
                <asp:TemplateField HeaderText="Product"><ItemTemplate><asp:Label ID="lblProduct" runat="server" Text='<%# Eval("Product") %>' /></ItemTemplate></asp:TemplateField>
                <asp:TemplateField HeaderText="Amount"><ItemTemplate><asp:Label ID="lblProductAmount" runat="server" Text='<%# Eval("Product Amount") %>' /></ItemTemplate></asp:TemplateField>
                <asp:TemplateField HeaderText="Company"><ItemTemplate><asp:Label ID="lblCompany" runat="server" Text='<%# Eval("Company Name") %>' /></ItemTemplate></asp:TemplateField>
            </Columns>
        </asp:GridView>
        <asp:Button ID="btnUpdateProd" runat="server" Text="Update" OnClick="btnUpdateProd_Click" />
        <asp:Button ID="btnDelete" runat="server" Text="Delete" OnClick="btnDelete_Click" />
        <div id="productForm"></div>
        Visit place <select id="drpVisitPlace"></select>
        Next visit place <select id="drpNextVisitPlace"></select>
    </form>
</body>
</html>
