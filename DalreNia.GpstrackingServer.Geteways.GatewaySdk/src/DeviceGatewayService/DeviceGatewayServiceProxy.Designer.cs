namespace DalreNia.GpstrackingServer.Geteways.GatewaySdk.DeviceGatewayService {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.17929")]
    public delegate void GetDeviceCommandsForAccountCompletedEventHandler(object sender, GetDeviceCommandsForAccountCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.17929")]
    public delegate void GetDeviceCommandsForApplicationCompletedEventHandler(object sender, GetDeviceCommandsForApplicationCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.17929")]
    public delegate void UpdateDeviceCommandStatusCompletedEventHandler(object sender, UpdateDeviceCommandStatusCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.17929")]
    public delegate void PostDeviceMessageCompletedEventHandler(object sender, PostDeviceMessageCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.17929")]
    public delegate void LogDeviceErrorCompletedEventHandler(object sender, LogDeviceErrorCompletedEventArgs e);
}
