#pragma warning disable 1591

namespace Lansara.Security.WebServices {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="AccountManagerSoap", Namespace="http://accounts.example/AccountManager/")]
    public partial class AccountManager : System.Web.Services.Protocols.SoapHttpClientProtocol {
        /// <remarks/>
        public AccountManager() {
            // The service address comes from the application setting named after this class's full
            // name. When that key is absent the lookup yields null and the fixed local default is
            // used instead.
            string urlSetting = System.Configuration.ConfigurationSettings.AppSettings["Lansara.Security.WebServices.AccountManager"];
            if ((urlSetting != null)) {
                this.Url = urlSetting + "";
            }
            else {
                this.Url = "http://localhost:8090/account/AccountManager.asmx";
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://accounts.example/AccountManager/Login", RequestNamespace="http://accounts.example/AccountManager/", ResponseNamespace="http://accounts.example/AccountManager/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void Login(string name, string password, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] out byte[] key) {
            // Login returns void, so the response array holds only the out parameter, and
            // results[0] is the key. A fault from the service is thrown from Invoke, so key is
            // never assigned.
            object[] results = this.Invoke("Login", new object[] {
                        name,
                        password});
            key = ((byte[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginLogin(string name, string password, System.AsyncCallback callback, object asyncState) {
            // Starts the same request without waiting. The callback runs when the response
            // arrives, and EndLogin must then be called with the returned IAsyncResult to get the
            // key or the failure.
            return this.BeginInvoke("Login", new object[] {
                        name,
                        password}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndLogin(System.IAsyncResult asyncResult, out byte[] key) {
            // EndInvoke rethrows any failure of the call at this point, which is why LansaraLogin
            // wraps EndLogin in a try block.
            object[] results = this.EndInvoke(asyncResult);
            key = ((byte[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://accounts.example/AccountManager/Logout", RequestNamespace="http://accounts.example/AccountManager/", ResponseNamespace="http://accounts.example/AccountManager/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void Logout(string name, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] token) {
            // No result is read: Logout either returns or throws.
            this.Invoke("Logout", new object[] {
                        name,
                        token});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://accounts.example/AccountManager/CreateNewLogin", RequestNamespace="http://accounts.example/AccountManager/", ResponseNamespace="http://accounts.example/AccountManager/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void CreateNewLogin(string name, string password, int languagePref, string emailAddress) {
            // languagePref travels as an int; CreateAccountForm fills it from an up-down control
            // limited to 0 to 65535.
            this.Invoke("CreateNewLogin", new object[] {
                        name,
                        password,
                        languagePref,
                        emailAddress});
        }
    }
}

#pragma warning restore 1591
