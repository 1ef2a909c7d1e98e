<%@ Control Language="C#" Inherits="UserControls_DPNavigator" %>
<div>Holdings</div>
