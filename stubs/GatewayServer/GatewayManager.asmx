<%-- Stand-in gateway web service: the code is GatewayServer.GatewayManager in bin/GatewayServer.exe. --%>
<%@ WebService Language="C#" Class="GatewayServer.GatewayManager, GatewayServer" %>
