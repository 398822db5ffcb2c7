<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage" %>
<!DOCTYPE html>
<html>
<head><title>SoldeNor</title></head>
<body>
    <h1>SoldeNor</h1>
    <p>Custom trips: travellers ask operators for a trip, operators answer with offers. The API is under /api.</p>
</body>
</html>
