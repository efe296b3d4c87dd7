namespace Web.centerService {
    using System;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://exam.beldario.example/")]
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
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://exam.beldario.example/", ConfigurationName="centerService.CenterServiceSoap")]
    public interface CenterServiceSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://exam.beldario.example/Login", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        string Login(string userName, string password, bool local, string version);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://exam.beldario.example/Login", ReplyAction="*")]
        System.IAsyncResult BeginLogin(string userName, string password, bool local, string version, System.AsyncCallback callback, object asyncState);
        
        string EndLogin(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://exam.beldario.example/CheckCenterOnline", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        bool CheckCenterOnline();
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://exam.beldario.example/CheckCenterOnline", ReplyAction="*")]
        System.IAsyncResult BeginCheckCenterOnline(System.AsyncCallback callback, object asyncState);
        
        bool EndCheckCenterOnline(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://exam.beldario.example/CheckAlive", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        bool CheckAlive(string instance);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://exam.beldario.example/CheckAlive", ReplyAction="*")]
        System.IAsyncResult BeginCheckAlive(string instance, System.AsyncCallback callback, object asyncState);
        
        bool EndCheckAlive(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://exam.beldario.example/GetExamCenterInfo", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        string GetExamCenterInfo(int examID, string instance);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://exam.beldario.example/GetExamCenterInfo", ReplyAction="*")]
        System.IAsyncResult BeginGetExamCenterInfo(int examID, string instance, System.AsyncCallback callback, object asyncState);
        
        string EndGetExamCenterInfo(System.IAsyncResult result);

        [System.ServiceModel.OperationContractAttribute(Action = "http://exam.beldario.example/GetExamInfo", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        string GetExamInfo(string instance,int rowsPerPage,int pageNum);

        [System.ServiceModel.OperationContractAttribute(AsyncPattern = true, Action = "http://exam.beldario.example/GetExamInfo", ReplyAction = "*")]
        System.IAsyncResult BeginGetExamInfo(string instance, int rowsPerPage, int pageNum, System.AsyncCallback callback, object asyncState);

        string EndGetExamInfo(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://exam.beldario.example/GetHashCode", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        string GetHashCode(string packageName);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://exam.beldario.example/GetHashCode", ReplyAction="*")]
        System.IAsyncResult BeginGetHashCode(string packageName, System.AsyncCallback callback, object asyncState);
        
        string EndGetHashCode(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://exam.beldario.example/CheckCanOpenExam", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        string CheckCanOpenExam(string instance, int examRoomId, string machineCode);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://exam.beldario.example/CheckCanOpenExam", ReplyAction="*")]
        System.IAsyncResult BeginCheckCanOpenExam(string instance, int examRoomId, string machineCode, System.AsyncCallback callback, object asyncState);
        
        string EndCheckCanOpenExam(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://exam.beldario.example/EnsureOpenExam", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        bool EnsureOpenExam(string instance, int examRoomId, string machineCode);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://exam.beldario.example/EnsureOpenExam", ReplyAction="*")]
        System.IAsyncResult BeginEnsureOpenExam(string instance, int examRoomId, string machineCode, System.AsyncCallback callback, object asyncState);
        
        bool EndEnsureOpenExam(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://exam.beldario.example/Initialize", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        string Initialize(int examID, int roomID, bool downLoad, ref string hashCode, string instance);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://exam.beldario.example/Initialize", ReplyAction="*")]
        System.IAsyncResult BeginInitialize(int examID, int roomID, bool downLoad, ref string hashCode, string instance, System.AsyncCallback callback, object asyncState);
        
        string EndInitialize(ref string hashCode, System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://exam.beldario.example/ReUpload", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        void ReUpload(string InstanceId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://exam.beldario.example/ReUpload", ReplyAction="*")]
        System.IAsyncResult BeginReUpload(string InstanceId, System.AsyncCallback callback, object asyncState);
        
        void EndReUpload(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://exam.beldario.example/AppendChunk", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        AppendChunkResponse AppendChunk(AppendChunkRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://exam.beldario.example/AppendChunk", ReplyAction="*")]
        System.IAsyncResult BeginAppendChunk(AppendChunkRequest request, System.AsyncCallback callback, object asyncState);
        
        AppendChunkResponse EndAppendChunk(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://exam.beldario.example/DownLoadChunk", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        DownLoadChunkResponse DownLoadChunk(DownLoadChunkRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://exam.beldario.example/DownLoadChunk", ReplyAction="*")]
        System.IAsyncResult BeginDownLoadChunk(DownLoadChunkRequest request, System.AsyncCallback callback, object asyncState);
        
        DownLoadChunkResponse EndDownLoadChunk(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://exam.beldario.example/RemoveInstance", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        void RemoveInstance(string InstanceId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://exam.beldario.example/RemoveInstance", ReplyAction="*")]
        System.IAsyncResult BeginRemoveInstance(string InstanceId, System.AsyncCallback callback, object asyncState);
        
        void EndRemoveInstance(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://exam.beldario.example/MarkTransfer", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        void MarkTransfer(int examid, int roomid, string instanceId, bool down, Enum_TransState state);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://exam.beldario.example/MarkTransfer", ReplyAction="*")]
        System.IAsyncResult BeginMarkTransfer(int examid, int roomid, string instanceId, bool down, Enum_TransState state, System.AsyncCallback callback, object asyncState);
        
        void EndMarkTransfer(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://exam.beldario.example/CheckUploadComplete", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        bool CheckUploadComplete(string InstanceId, string hashCode);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://exam.beldario.example/CheckUploadComplete", ReplyAction="*")]
        System.IAsyncResult BeginCheckUploadComplete(string InstanceId, string hashCode, System.AsyncCallback callback, object asyncState);
        
        bool EndCheckUploadComplete(System.IAsyncResult result);
    }
}
