<%-- Stand-in device simulator manager web service: the code is GatewayServer.WSDeviceSimulatorManager in bin/GatewayServer.exe.
     It is in a folder of its own, so that the host names the gateway (the folder's one service) when it starts. --%>
<%@ WebService Language="C#" Class="GatewayServer.WSDeviceSimulatorManager, GatewayServer" %>
