<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Sign in</title>
</head>
<body>
    <form id="LoginForm" runat="server">
        <asp:Login ID="SignIn" runat="server" />
    </form>
</body>
</html>
