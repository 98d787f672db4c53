/*
 * Client proxy for the storage SOAP service. Each method passes its arguments, in parameter order,
 * to Invoke with the operation name and reads the response array. The first slot of that array
 * holds the return value and later slots hold the out parameters in order; a fault from the
 * service is thrown as SoapException. An upload calls AddFile to get a chunk count, chunk size and
 * upload id, then makes one Upload call per chunk. A download calls DownloadFile to get a chunk
 * count and download id, then makes one Download call per chunk.
 */
#pragma warning disable 1591

namespace Lansara.Windows.Forms.ColdStorage.Services {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ColdStorageWebServiceSoap", Namespace="http://www.storage-service.example/ColdStorage/")]
    public partial class ColdStorageWebService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        /// <remarks/>
        public ColdStorageWebService() {
            // The address comes from the application setting named after this class's full name,
            // with a fixed local default when the key is absent. LansaraStorageClient may
            // overwrite Url afterwards.
            string urlSetting = System.Configuration.ConfigurationSettings.AppSettings["Lansara.Windows.Forms.ColdStorage.Services.ColdStorageWebService"];
            if ((urlSetting != null)) {
                this.Url = urlSetting + "";
            }
            else {
                this.Url = "http://localhost:8090/storage/ColdStorageWebService.asmx";
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.storage-service.example/ColdStorage/GetServiceName", RequestNamespace="http://www.storage-service.example/ColdStorage/", ResponseNamespace="http://www.storage-service.example/ColdStorage/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetServiceName() {
            // An operation without arguments still sends an empty object array.
            object[] results = this.Invoke("GetServiceName", new object[0]);
            // LansaraStorageClient uses this name as the root node's text and in its status
            // messages.
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.storage-service.example/ColdStorage/CreateStorage", RequestNamespace="http://www.storage-service.example/ColdStorage/", ResponseNamespace="http://www.storage-service.example/ColdStorage/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void CreateStorage() {
            // LansaraStorageClient calls this when the first hierarchy load fails with a
            // SoapException, and then loads again.
            this.Invoke("CreateStorage", new object[0]);
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.storage-service.example/ColdStorage/DeleteStorage", RequestNamespace="http://www.storage-service.example/ColdStorage/", ResponseNamespace="http://www.storage-service.example/ColdStorage/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void DeleteStorage() {
            // Nothing is read from the response; the call either returns or throws.
            this.Invoke("DeleteStorage", new object[0]);
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.storage-service.example/ColdStorage/CreateFolder", RequestNamespace="http://www.storage-service.example/ColdStorage/", ResponseNamespace="http://www.storage-service.example/ColdStorage/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void CreateFolder(string parentFolder, string newFolderName) {
            // Both values go as strings, parent first. Both are strings, so a swapped order is not
            // caught here.
            this.Invoke("CreateFolder", new object[] {
                        parentFolder,
                        newFolderName});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.storage-service.example/ColdStorage/DeleteFolder", RequestNamespace="http://www.storage-service.example/ColdStorage/", ResponseNamespace="http://www.storage-service.example/ColdStorage/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void DeleteFolder(string folderName) {
            // Takes a single folder name string; no result is read.
            this.Invoke("DeleteFolder", new object[] {
                        folderName});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.storage-service.example/ColdStorage/DeleteFile", RequestNamespace="http://www.storage-service.example/ColdStorage/", ResponseNamespace="http://www.storage-service.example/ColdStorage/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void DeleteFile(string fileName) {
            // Takes a single file name string; no result is read.
            this.Invoke("DeleteFile", new object[] {
                        fileName});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.storage-service.example/ColdStorage/RenameFolder", RequestNamespace="http://www.storage-service.example/ColdStorage/", ResponseNamespace="http://www.storage-service.example/ColdStorage/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void RenameFolder(string oldName, string newName) {
            // The old name comes before the new name in the request.
            this.Invoke("RenameFolder", new object[] {
                        oldName,
                        newName});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.storage-service.example/ColdStorage/RenameFile", RequestNamespace="http://www.storage-service.example/ColdStorage/", ResponseNamespace="http://www.storage-service.example/ColdStorage/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void RenameFile(string oldName, string newName) {
            // Same order as RenameFolder: old name first, then new name.
            this.Invoke("RenameFile", new object[] {
                        oldName,
                        newName});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.storage-service.example/ColdStorage/CopyFolder", RequestNamespace="http://www.storage-service.example/ColdStorage/", ResponseNamespace="http://www.storage-service.example/ColdStorage/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void CopyFolder(string source, string destination) {
            // The source comes before the destination. Both are strings, so a swapped order still
            // serializes without error.
            this.Invoke("CopyFolder", new object[] {
                        source,
                        destination});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.storage-service.example/ColdStorage/CopyFile", RequestNamespace="http://www.storage-service.example/ColdStorage/", ResponseNamespace="http://www.storage-service.example/ColdStorage/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void CopyFile(string source, string destination) {
            // Same source-then-destination order as CopyFolder.
            this.Invoke("CopyFile", new object[] {
                        source,
                        destination});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.storage-service.example/ColdStorage/CopyFileToFolder", RequestNamespace="http://www.storage-service.example/ColdStorage/", ResponseNamespace="http://www.storage-service.example/ColdStorage/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void CopyFileToFolder(string sourceFile, string destinationFolder) {
            // The file comes first, then the folder it goes into.
            this.Invoke("CopyFileToFolder", new object[] {
                        sourceFile,
                        destinationFolder});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.storage-service.example/ColdStorage/MoveFolder", RequestNamespace="http://www.storage-service.example/ColdStorage/", ResponseNamespace="http://www.storage-service.example/ColdStorage/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void MoveFolder(string source, string destination) {
            // Same source-then-destination order as the copy calls.
            this.Invoke("MoveFolder", new object[] {
                        source,
                        destination});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.storage-service.example/ColdStorage/MoveFile", RequestNamespace="http://www.storage-service.example/ColdStorage/", ResponseNamespace="http://www.storage-service.example/ColdStorage/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void MoveFile(string source, string destination) {
            // Same source-then-destination order as MoveFolder.
            this.Invoke("MoveFile", new object[] {
                        source,
                        destination});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.storage-service.example/ColdStorage/AddFile", RequestNamespace="http://www.storage-service.example/ColdStorage/", ResponseNamespace="http://www.storage-service.example/ColdStorage/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("uploadCount")]
        public int AddFile(string destination, string filename, int fileSize, out int uploadChunkSize, out int uploadID) {
            // LansaraStorageClient passes the target folder path, the bare file name and the
            // file's length here.
            object[] results = this.Invoke("AddFile", new object[] {
                        destination,
                        filename,
                        fileSize});
            // The out values come from slots 1 and 2 in declaration order, because slot 0 holds
            // uploadCount.
            uploadChunkSize = ((int)(results[1]));
            uploadID = ((int)(results[2]));
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.storage-service.example/ColdStorage/Upload", RequestNamespace="http://www.storage-service.example/ColdStorage/", ResponseNamespace="http://www.storage-service.example/ColdStorage/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int Upload(int uploadID, int chunkID, int chunkSize, byte[] dataBuffer) {
            // chunkID counts from 1 in LansaraStorageClient's loop. chunkSize is the number of
            // bytes in dataBuffer, which is smaller for the last chunk.
            object[] results = this.Invoke("Upload", new object[] {
                        uploadID,
                        chunkID,
                        chunkSize,
                        dataBuffer});
            // The returned int is the first slot of the response.
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.storage-service.example/ColdStorage/DownloadFile", RequestNamespace="http://www.storage-service.example/ColdStorage/", ResponseNamespace="http://www.storage-service.example/ColdStorage/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("downloadChunkCount")]
        public int DownloadFile(string fileName, out int downloadId) {
            // Only the file name is sent; the response brings back the chunk count and the id that
            // the Download calls take.
            object[] results = this.Invoke("DownloadFile", new object[] {
                        fileName});
            // downloadId comes from slot 1 because slot 0 holds downloadChunkCount.
            downloadId = ((int)(results[1]));
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.storage-service.example/ColdStorage/Download", RequestNamespace="http://www.storage-service.example/ColdStorage/", ResponseNamespace="http://www.storage-service.example/ColdStorage/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public byte[] Download(int downloadID, int downloadChunkId, out int downloadChunkSize) {
            // Each call fetches one chunk, identified by the download id and the chunk number.
            object[] results = this.Invoke("Download", new object[] {
                        downloadID,
                        downloadChunkId});
            // The chunk's size comes back in slot 1, separately from the byte array in slot 0.
            downloadChunkSize = ((int)(results[1]));
            return ((byte[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.storage-service.example/ColdStorage/GetStorageHierarchy", RequestNamespace="http://www.storage-service.example/ColdStorage/", ResponseNamespace="http://www.storage-service.example/ColdStorage/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetStorageHierarchy() {
            // The hierarchy comes back as a single XML string rather than a DataSet;
            // LansaraStorageClient parses it with ReadXml into a ColdStorageDataSet.
            object[] results = this.Invoke("GetStorageHierarchy", new object[0]);
            return ((string)(results[0]));
        }
    }
}

#pragma warning restore 1591
