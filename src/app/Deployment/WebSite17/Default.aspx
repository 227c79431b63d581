<%@ Page Language="C#" AutoEventWireup="true" EnableSessionState="False" CodeBehind="Default.aspx.cs" Inherits="Test._Default" %>
<%@ Register TagPrefix="bk" Namespace="BK.Util" Assembly="WebSite17" %>
<html>
<head runat="server"></head>
<body>
    <form id="form1" runat="server">
        <asp:Table ID="Table1" runat="server">
            <asp:TableRow>
                <asp:TableCell><bk:GridControlCometAjax ID="GridControlCometAjax1" runat="server" /></asp:TableCell>
            </asp:TableRow>
        </asp:Table>
        <asp:Table ID="Table2" runat="server">
            <asp:TableRow>
                <asp:TableCell><bk:GridControlCometAjax ID="GridControlCometAjax2" runat="server" /></asp:TableCell>
            </asp:TableRow>
        </asp:Table>
    </form>
</body>
</html>
