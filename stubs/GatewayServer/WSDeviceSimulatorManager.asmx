<%-- Stand-in device simulator manager web service: the code is GatewayServer.WSDeviceSimulatorManager in bin/GatewayServer.exe. --%>
<%@ WebService Language="C#" Class="GatewayServer.WSDeviceSimulatorManager, GatewayServer" %>
