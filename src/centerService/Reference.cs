namespace Web.centerService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="AppendChunk", WrapperNamespace="http://exam.beldario.com.cn/", IsWrapped=true)]
    public partial class AppendChunkRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://exam.beldario.com.cn/", Order=0)]
        public string InstanceId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://exam.beldario.com.cn/", Order=1)]
        public long offset;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://exam.beldario.com.cn/", Order=2)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] buffer;
        
        public AppendChunkRequest() {
        }
        
        public AppendChunkRequest(string InstanceId, long offset, byte[] buffer) {
            this.InstanceId = InstanceId;
            this.offset = offset;
            this.buffer = buffer;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="DownLoadChunk", WrapperNamespace="http://exam.beldario.com.cn/", IsWrapped=true)]
    public partial class DownLoadChunkRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://exam.beldario.com.cn/", Order=0)]
        public string InstanceId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://exam.beldario.com.cn/", Order=1)]
        public long offset;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://exam.beldario.com.cn/", Order=2)]
        public int bufferSize;
        
        public DownLoadChunkRequest() {
        }
        
        public DownLoadChunkRequest(string InstanceId, long offset, int bufferSize) {
            this.InstanceId = InstanceId;
            this.offset = offset;
            this.bufferSize = bufferSize;
        }
    }
}
namespace Web.centerService {
    using System;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://exam.beldario.com.cn/")]
    public enum Enum_TransState {
        
        UnDownload,
        
        Downloading,
        
        Donwloaded,
        
        UnUpload,
        
        Uploading,
        
        Uploaded,
        
        Pause,
        
        Failed,
        
        Stop,
        
        Checking,
        
        CheckFailed,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://exam.beldario.com.cn/", ConfigurationName="centerService.CenterServiceSoap")]
    public interface CenterServiceSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://exam.beldario.com.cn/Login", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        string Login(string userName, string password, bool local, string version);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://exam.beldario.com.cn/Login", ReplyAction="*")]
        System.IAsyncResult BeginLogin(string userName, string password, bool local, string version, System.AsyncCallback callback, object asyncState);
        
        string EndLogin(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://exam.beldario.com.cn/CheckCenterOnline", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        bool CheckCenterOnline();
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://exam.beldario.com.cn/CheckCenterOnline", ReplyAction="*")]
        System.IAsyncResult BeginCheckCenterOnline(System.AsyncCallback callback, object asyncState);
        
        bool EndCheckCenterOnline(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://exam.beldario.com.cn/CheckAlive", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        bool CheckAlive(string instance);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://exam.beldario.com.cn/CheckAlive", ReplyAction="*")]
        System.IAsyncResult BeginCheckAlive(string instance, System.AsyncCallback callback, object asyncState);
        
        bool EndCheckAlive(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://exam.beldario.com.cn/GetExamCenterInfo", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        string GetExamCenterInfo(int examID, string instance);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://exam.beldario.com.cn/GetExamCenterInfo", ReplyAction="*")]
        System.IAsyncResult BeginGetExamCenterInfo(int examID, string instance, System.AsyncCallback callback, object asyncState);
        
        string EndGetExamCenterInfo(System.IAsyncResult result);

        [System.ServiceModel.OperationContractAttribute(Action = "http://exam.beldario.com.cn/GetExamInfo", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        string GetExamInfo(string instance,int rowsPerPage,int pageNum);

        [System.ServiceModel.OperationContractAttribute(AsyncPattern = true, Action = "http://exam.beldario.com.cn/GetExamInfo", ReplyAction = "*")]
        System.IAsyncResult BeginGetExamInfo(string instance, int rowsPerPage, int pageNum, System.AsyncCallback callback, object asyncState);

        string EndGetExamInfo(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://exam.beldario.com.cn/GetHashCode", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        string GetHashCode(string packageName);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://exam.beldario.com.cn/GetHashCode", ReplyAction="*")]
        System.IAsyncResult BeginGetHashCode(string packageName, System.AsyncCallback callback, object asyncState);
        
        string EndGetHashCode(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://exam.beldario.com.cn/CheckCanOpenExam", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        string CheckCanOpenExam(string instance, int examRoomId, string machineCode);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://exam.beldario.com.cn/CheckCanOpenExam", ReplyAction="*")]
        System.IAsyncResult BeginCheckCanOpenExam(string instance, int examRoomId, string machineCode, System.AsyncCallback callback, object asyncState);
        
        string EndCheckCanOpenExam(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://exam.beldario.com.cn/EnsureOpenExam", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        bool EnsureOpenExam(string instance, int examRoomId, string machineCode);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://exam.beldario.com.cn/EnsureOpenExam", ReplyAction="*")]
        System.IAsyncResult BeginEnsureOpenExam(string instance, int examRoomId, string machineCode, System.AsyncCallback callback, object asyncState);
        
        bool EndEnsureOpenExam(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://exam.beldario.com.cn/Initialize", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        string Initialize(int examID, int roomID, bool downLoad, ref string hashCode, string instance);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://exam.beldario.com.cn/Initialize", ReplyAction="*")]
        System.IAsyncResult BeginInitialize(int examID, int roomID, bool downLoad, ref string hashCode, string instance, System.AsyncCallback callback, object asyncState);
        
        string EndInitialize(ref string hashCode, System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://exam.beldario.com.cn/ReUpload", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        void ReUpload(string InstanceId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://exam.beldario.com.cn/ReUpload", ReplyAction="*")]
        System.IAsyncResult BeginReUpload(string InstanceId, System.AsyncCallback callback, object asyncState);
        
        void EndReUpload(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://exam.beldario.com.cn/AppendChunk", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        AppendChunkResponse AppendChunk(AppendChunkRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://exam.beldario.com.cn/AppendChunk", ReplyAction="*")]
        System.IAsyncResult BeginAppendChunk(AppendChunkRequest request, System.AsyncCallback callback, object asyncState);
        
        AppendChunkResponse EndAppendChunk(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://exam.beldario.com.cn/DownLoadChunk", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        DownLoadChunkResponse DownLoadChunk(DownLoadChunkRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://exam.beldario.com.cn/DownLoadChunk", ReplyAction="*")]
        System.IAsyncResult BeginDownLoadChunk(DownLoadChunkRequest request, System.AsyncCallback callback, object asyncState);
        
        DownLoadChunkResponse EndDownLoadChunk(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://exam.beldario.com.cn/RemoveInstance", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        void RemoveInstance(string InstanceId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://exam.beldario.com.cn/RemoveInstance", ReplyAction="*")]
        System.IAsyncResult BeginRemoveInstance(string InstanceId, System.AsyncCallback callback, object asyncState);
        
        void EndRemoveInstance(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://exam.beldario.com.cn/MarkTransfer", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        void MarkTransfer(int examid, int roomid, string instanceId, bool down, Enum_TransState state);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://exam.beldario.com.cn/MarkTransfer", ReplyAction="*")]
        System.IAsyncResult BeginMarkTransfer(int examid, int roomid, string instanceId, bool down, Enum_TransState state, System.AsyncCallback callback, object asyncState);
        
        void EndMarkTransfer(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://exam.beldario.com.cn/CheckUploadComplete", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        bool CheckUploadComplete(string InstanceId, string hashCode);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://exam.beldario.com.cn/CheckUploadComplete", ReplyAction="*")]
        System.IAsyncResult BeginCheckUploadComplete(string InstanceId, string hashCode, System.AsyncCallback callback, object asyncState);
        
        bool EndCheckUploadComplete(System.IAsyncResult result);
    }
}
