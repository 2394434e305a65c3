// The client class of the device simulator manager web service, in the form a web reference generates.
// The service's namespace is the ASP.NET default, http://tempuri.org/.
namespace DalreNia.GpstrackingServer.Geteways.DeviceSimulator.WSDeviceSimulatorManagerService {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.17929")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="WSDeviceSimulatorManagerSoap", Namespace="http://tempuri.org/")]
    public partial class WSDeviceSimulatorManager : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public WSDeviceSimulatorManager() {
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetDevicesByAPIKey", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetDevicesByAPIKey(string userName, string password, string apiKey) {
            object[] results = this.Invoke("GetDevicesByAPIKey", new object[] {
                        userName,
                        password,
                        apiKey});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetCurrentLocationByDevice", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetCurrentLocationByDevice(string userName, string password, string imei) {
            object[] results = this.Invoke("GetCurrentLocationByDevice", new object[] {
                        userName,
                        password,
                        imei});
            return ((string)(results[0]));
        }
    }
}
