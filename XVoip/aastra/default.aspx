<%@ Page Language="C#" AutoEventWireup="true" Inherits="aastra_default" %>
<html>
<head><title>X-VOIP</title></head>
<body>
    <form id="form1" runat="server">
        <a href="Config.aspx">Configurazione</a>
        <a href="addPhone.aspx" target="_blank">Aggiungi telefono</a><br />
        IP del telefono <asp:TextBox ID="TextBox1" runat="server" />
        <asp:Button ID="Button1" runat="server" Text="Riavvia" OnClick="Button1_Click" />
        <asp:Button ID="Button2" runat="server" Text="Ripristina impostazioni di fabbrica" OnClick="Button2_Click" />
    </form>
</body>
</html>
