#pragma warning disable 1591

namespace Lansara.Windows.Forms.AdRotator.Lansara.AdService {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.Data;
    
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="BannersSoap", Namespace="http://www.adservice.example/Storage/")]
    public partial class Banners : System.Web.Services.Protocols.SoapHttpClientProtocol {
        /// <remarks/>
        public Banners() {
            // The app setting key is the proxy's full type name, so the endpoint can be changed in
            // configuration without touching code.
            string urlSetting = System.Configuration.ConfigurationSettings.AppSettings["Lansara.Windows.Forms.AdRotator.Lansara.AdService.Banners"];
            if ((urlSetting != null)) {
                this.Url = urlSetting + "";
            }
            else {
                // Used only when no setting exists at all; a present setting of any value wins
                // over this local default.
                this.Url = "http://localhost/lansara.AdService/banners.asmx";
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.adservice.example/Storage/ActivateUser", RequestNamespace="http://www.adservice.example/Storage/", ResponseNamespace="http://www.adservice.example/Storage/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string ActivateUser() {
            // ActivateUser takes no parameters, so an empty argument array is sent. The service's
            // single return value comes back as element 0 of the result array.
            object[] results = this.Invoke("ActivateUser", new object[0]);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginActivateUser(System.AsyncCallback callback, object asyncState) {
            // The callback and asyncState are passed through unchanged, and the returned
            // IAsyncResult must later be handed to EndActivateUser to get the result.
            return this.BeginInvoke("ActivateUser", new object[0], callback, asyncState);
        }
        
        /// <remarks/>
        public string EndActivateUser(System.IAsyncResult asyncResult) {
            // Finishes the call started by BeginActivateUser, waiting for it if it is still
            // running. Any SOAP fault from the service surfaces here rather than in the Begin
            // call.
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.adservice.example/Storage/GetUserBannersDataSet", RequestNamespace="http://www.adservice.example/Storage/", ResponseNamespace="http://www.adservice.example/Storage/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet GetUserBannersDataSet() {
            // The DataSet is deserialized from the response and is element 0 of the result array,
            // just as the string is for ActivateUser.
            object[] results = this.Invoke("GetUserBannersDataSet", new object[0]);
            return ((System.Data.DataSet)(results[0]));
        }

        /// <remarks/>
        public System.IAsyncResult BeginGetUserBannersDataSet(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetUserBannersDataSet", new object[0], callback, asyncState);
        }
        
        /// <remarks/>
        public System.Data.DataSet EndGetUserBannersDataSet(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((System.Data.DataSet)(results[0]));
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.adservice.example/Storage/ReportClick", RequestNamespace="http://www.adservice.example/Storage/", ResponseNamespace="http://www.adservice.example/Storage/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void ReportClick(int bannerId) {
            // The argument array must follow the service's parameter order; here bannerId is its
            // only element. The operation returns nothing, so the result array is ignored.
            this.Invoke("ReportClick", new object[] {
                        bannerId});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginReportClick(int bannerId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ReportClick", new object[] {
                        bannerId}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndReportClick(System.IAsyncResult asyncResult) {
            // Even with no return value, this call is what completes the operation and rethrows
            // any failure from BeginReportClick.
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.adservice.example/Storage/ReportPrints", RequestNamespace="http://www.adservice.example/Storage/", ResponseNamespace="http://www.adservice.example/Storage/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void ReportPrints(System.Data.DataSet printsDataSet) {
            // The whole DataSet is serialized into the request body as the single argument to
            // ReportPrints.
            this.Invoke("ReportPrints", new object[] {
                        printsDataSet});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginReportPrints(System.Data.DataSet printsDataSet, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ReportPrints", new object[] {
                        printsDataSet}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndReportPrints(System.IAsyncResult asyncResult) {
            // Completes the asynchronous ReportPrints call; skipping it would leave any service
            // error unobserved.
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.adservice.example/Storage/UpdateUserCategories", RequestNamespace="http://www.adservice.example/Storage/", ResponseNamespace="http://www.adservice.example/Storage/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void UpdateUserCategories(System.Data.DataSet userCategoriesChangesDataSet) {
            // The caller's DataSet is serialized and sent as the operation's only argument.
            this.Invoke("UpdateUserCategories", new object[] {
                        userCategoriesChangesDataSet});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginUpdateUserCategories(System.Data.DataSet userCategoriesChangesDataSet, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("UpdateUserCategories", new object[] {
                        userCategoriesChangesDataSet}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndUpdateUserCategories(System.IAsyncResult asyncResult) {
            // Pairs with BeginUpdateUserCategories; it discards the empty result array but still
            // surfaces any fault.
            this.EndInvoke(asyncResult);
        }
    }
}

#pragma warning restore 1591
