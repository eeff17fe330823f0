<%@ Page Language="C#" AutoEventWireup="true" Inherits="nsVTLBWebsite.Default" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>nsVTLBWebsite</title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:TextBox ID="tbText" runat="server" TextMode="MultiLine" Rows="30" Columns="100" />
    </form>
</body>
</html>
