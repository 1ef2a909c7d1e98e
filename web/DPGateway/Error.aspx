<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head>
    <title>Error</title>
</head>
<body>
    <p>An error occurred while processing your request.</p>
    <p><a href="DPHoldingView.aspx">Back to DP Holding View</a></p>
</body>
</html>
