<%@ WebService Language="C#" Class="NorbeTra.Net.WebService" %>
