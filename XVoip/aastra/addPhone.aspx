<%@ Page Language="C#" AutoEventWireup="true" Inherits="aastra_addPhone" %>
<html>
<head><title>X-VOIP - Aggiungi telefono</title></head>
<body>
    <form id="form1" runat="server">
        IP del telefono <asp:TextBox ID="TextBox1" runat="server" />
        <asp:Button ID="Button1" runat="server" Text="Aggiungi" OnClick="Button1_Click" />
        <asp:Literal ID="Literal1" runat="server" />
    </form>
</body>
</html>
