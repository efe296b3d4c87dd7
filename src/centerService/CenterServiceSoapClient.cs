namespace Web.centerService {
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class CenterServiceSoapClient : System.ServiceModel.ClientBase<CenterServiceSoap>, CenterServiceSoap {
        
        private BeginOperationDelegate onBeginLoginDelegate;
        
        private EndOperationDelegate onEndLoginDelegate;
        
        private System.Threading.SendOrPostCallback onLoginCompletedDelegate;
        
        private BeginOperationDelegate onBeginCheckCenterOnlineDelegate;
        
        private EndOperationDelegate onEndCheckCenterOnlineDelegate;
        
        private System.Threading.SendOrPostCallback onCheckCenterOnlineCompletedDelegate;
        
        private BeginOperationDelegate onBeginCheckAliveDelegate;
        
        private EndOperationDelegate onEndCheckAliveDelegate;
        
        private System.Threading.SendOrPostCallback onCheckAliveCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetExamCenterInfoDelegate;
        
        private EndOperationDelegate onEndGetExamCenterInfoDelegate;
        
        private System.Threading.SendOrPostCallback onGetExamCenterInfoCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetExamInfoDelegate;
        
        private EndOperationDelegate onEndGetExamInfoDelegate;

        private System.Threading.SendOrPostCallback onGetExamInfoCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetHashCodeDelegate;
        
        private EndOperationDelegate onEndGetHashCodeDelegate;
        
        private System.Threading.SendOrPostCallback onGetHashCodeCompletedDelegate;
        
        private BeginOperationDelegate onBeginCheckCanOpenExamDelegate;
        
        private EndOperationDelegate onEndCheckCanOpenExamDelegate;
        
        private System.Threading.SendOrPostCallback onCheckCanOpenExamCompletedDelegate;
        
        private BeginOperationDelegate onBeginEnsureOpenExamDelegate;
        
        private EndOperationDelegate onEndEnsureOpenExamDelegate;
        
        private System.Threading.SendOrPostCallback onEnsureOpenExamCompletedDelegate;
        
        private BeginOperationDelegate onBeginInitializeDelegate;
        
        private EndOperationDelegate onEndInitializeDelegate;
        
        private System.Threading.SendOrPostCallback onInitializeCompletedDelegate;
        
        private BeginOperationDelegate onBeginReUploadDelegate;
        
        private EndOperationDelegate onEndReUploadDelegate;
        
        private System.Threading.SendOrPostCallback onReUploadCompletedDelegate;
        
        private BeginOperationDelegate onBeginAppendChunkDelegate;
        
        private EndOperationDelegate onEndAppendChunkDelegate;
        
        private System.Threading.SendOrPostCallback onAppendChunkCompletedDelegate;
        
        private BeginOperationDelegate onBeginDownLoadChunkDelegate;
        
        private EndOperationDelegate onEndDownLoadChunkDelegate;
        
        private System.Threading.SendOrPostCallback onDownLoadChunkCompletedDelegate;
        
        private BeginOperationDelegate onBeginRemoveInstanceDelegate;
        
        private EndOperationDelegate onEndRemoveInstanceDelegate;
        
        private System.Threading.SendOrPostCallback onRemoveInstanceCompletedDelegate;
        
        private BeginOperationDelegate onBeginMarkTransferDelegate;
        
        private EndOperationDelegate onEndMarkTransferDelegate;
        
        private System.Threading.SendOrPostCallback onMarkTransferCompletedDelegate;
        
        private BeginOperationDelegate onBeginCheckUploadCompleteDelegate;
        
        private EndOperationDelegate onEndCheckUploadCompleteDelegate;
        
        private System.Threading.SendOrPostCallback onCheckUploadCompleteCompletedDelegate;

        public CenterServiceSoapClient() {
        }
        
        public CenterServiceSoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public CenterServiceSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public CenterServiceSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public CenterServiceSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public event System.EventHandler<LoginCompletedEventArgs> LoginCompleted;
        
        public event System.EventHandler<CheckCenterOnlineCompletedEventArgs> CheckCenterOnlineCompleted;
        
        public event System.EventHandler<CheckAliveCompletedEventArgs> CheckAliveCompleted;
        
        public event System.EventHandler<GetExamCenterInfoCompletedEventArgs> GetExamCenterInfoCompleted;
        
        public event System.EventHandler<GetExamInfoCompletedEventArgs> GetExamInfoCompleted;
        
        public event System.EventHandler<GetHashCodeCompletedEventArgs> GetHashCodeCompleted;
        
        public event System.EventHandler<CheckCanOpenExamCompletedEventArgs> CheckCanOpenExamCompleted;
        
        public event System.EventHandler<EnsureOpenExamCompletedEventArgs> EnsureOpenExamCompleted;
        
        public event System.EventHandler<InitializeCompletedEventArgs> InitializeCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> ReUploadCompleted;
        
        public event System.EventHandler<AppendChunkCompletedEventArgs> AppendChunkCompleted;
        
        public event System.EventHandler<DownLoadChunkCompletedEventArgs> DownLoadChunkCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> RemoveInstanceCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> MarkTransferCompleted;
        
        public event System.EventHandler<CheckUploadCompleteCompletedEventArgs> CheckUploadCompleteCompleted;

        public string Login(string userName, string password, bool local, string version) {
            return base.Channel.Login(userName, password, local, version);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginLogin(string userName, string password, bool local, string version, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginLogin(userName, password, local, version, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string EndLogin(System.IAsyncResult result) {
            return base.Channel.EndLogin(result);
        }
        
        private System.IAsyncResult OnBeginLogin(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string userName = ((string)(inValues[0]));
            string password = ((string)(inValues[1]));
            bool local = ((bool)(inValues[2]));
            string version = ((string)(inValues[3]));
            return this.BeginLogin(userName, password, local, version, callback, asyncState);
        }
        
        private object[] OnEndLogin(System.IAsyncResult result) {
            string retVal = this.EndLogin(result);
            return new object[] {
                    retVal};
        }
        
        private void OnLoginCompleted(object state) {
            if ((this.LoginCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.LoginCompleted(this, new LoginCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void LoginAsync(string userName, string password, bool local, string version) {
            this.LoginAsync(userName, password, local, version, null);
        }
        
        public void LoginAsync(string userName, string password, bool local, string version, object userState) {
            if ((this.onBeginLoginDelegate == null)) {
                this.onBeginLoginDelegate = new BeginOperationDelegate(this.OnBeginLogin);
            }
            if ((this.onEndLoginDelegate == null)) {
                this.onEndLoginDelegate = new EndOperationDelegate(this.OnEndLogin);
            }
            if ((this.onLoginCompletedDelegate == null)) {
                this.onLoginCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnLoginCompleted);
            }
            base.InvokeAsync(this.onBeginLoginDelegate, new object[] {
                        userName,
                        password,
                        local,
                        version}, this.onEndLoginDelegate, this.onLoginCompletedDelegate, userState);
        }
        
        public bool CheckCenterOnline() {
            return base.Channel.CheckCenterOnline();
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginCheckCenterOnline(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginCheckCenterOnline(callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public bool EndCheckCenterOnline(System.IAsyncResult result) {
            return base.Channel.EndCheckCenterOnline(result);
        }
        
        private System.IAsyncResult OnBeginCheckCenterOnline(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return this.BeginCheckCenterOnline(callback, asyncState);
        }
        
        private object[] OnEndCheckCenterOnline(System.IAsyncResult result) {
            bool retVal = this.EndCheckCenterOnline(result);
            return new object[] {
                    retVal};
        }
        
        private void OnCheckCenterOnlineCompleted(object state) {
            if ((this.CheckCenterOnlineCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.CheckCenterOnlineCompleted(this, new CheckCenterOnlineCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void CheckCenterOnlineAsync() {
            this.CheckCenterOnlineAsync(null);
        }
        
        public void CheckCenterOnlineAsync(object userState) {
            if ((this.onBeginCheckCenterOnlineDelegate == null)) {
                this.onBeginCheckCenterOnlineDelegate = new BeginOperationDelegate(this.OnBeginCheckCenterOnline);
            }
            if ((this.onEndCheckCenterOnlineDelegate == null)) {
                this.onEndCheckCenterOnlineDelegate = new EndOperationDelegate(this.OnEndCheckCenterOnline);
            }
            if ((this.onCheckCenterOnlineCompletedDelegate == null)) {
                this.onCheckCenterOnlineCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCheckCenterOnlineCompleted);
            }
            base.InvokeAsync(this.onBeginCheckCenterOnlineDelegate, null, this.onEndCheckCenterOnlineDelegate, this.onCheckCenterOnlineCompletedDelegate, userState);
        }
        
        public bool CheckAlive(string instance) {
            return base.Channel.CheckAlive(instance);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginCheckAlive(string instance, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginCheckAlive(instance, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public bool EndCheckAlive(System.IAsyncResult result) {
            return base.Channel.EndCheckAlive(result);
        }
        
        private System.IAsyncResult OnBeginCheckAlive(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string instance = ((string)(inValues[0]));
            return this.BeginCheckAlive(instance, callback, asyncState);
        }
        
        private object[] OnEndCheckAlive(System.IAsyncResult result) {
            bool retVal = this.EndCheckAlive(result);
            return new object[] {
                    retVal};
        }
        
        private void OnCheckAliveCompleted(object state) {
            if ((this.CheckAliveCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.CheckAliveCompleted(this, new CheckAliveCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void CheckAliveAsync(string instance) {
            this.CheckAliveAsync(instance, null);
        }
        
        public void CheckAliveAsync(string instance, object userState) {
            if ((this.onBeginCheckAliveDelegate == null)) {
                this.onBeginCheckAliveDelegate = new BeginOperationDelegate(this.OnBeginCheckAlive);
            }
            if ((this.onEndCheckAliveDelegate == null)) {
                this.onEndCheckAliveDelegate = new EndOperationDelegate(this.OnEndCheckAlive);
            }
            if ((this.onCheckAliveCompletedDelegate == null)) {
                this.onCheckAliveCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCheckAliveCompleted);
            }
            base.InvokeAsync(this.onBeginCheckAliveDelegate, new object[] {
                        instance}, this.onEndCheckAliveDelegate, this.onCheckAliveCompletedDelegate, userState);
        }

        public string GetExamCenterInfo(int examID, string instance) {
            return base.Channel.GetExamCenterInfo(examID, instance);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetExamCenterInfo(int examID, string instance, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetExamCenterInfo(examID, instance, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string EndGetExamCenterInfo(System.IAsyncResult result) {
            return base.Channel.EndGetExamCenterInfo(result);
        }
        
        private System.IAsyncResult OnBeginGetExamCenterInfo(object[] inValues, System.AsyncCallback callback, object asyncState) {
            int examID = ((int)(inValues[0]));
            string instance = ((string)(inValues[1]));
            return this.BeginGetExamCenterInfo(examID, instance, callback, asyncState);
        }
        
        private object[] OnEndGetExamCenterInfo(System.IAsyncResult result) {
            string retVal = this.EndGetExamCenterInfo(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetExamCenterInfoCompleted(object state) {
            if ((this.GetExamCenterInfoCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetExamCenterInfoCompleted(this, new GetExamCenterInfoCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetExamCenterInfoAsync(int examID, string instance) {
            this.GetExamCenterInfoAsync(examID, instance, null);
        }
        
        public void GetExamCenterInfoAsync(int examID, string instance, object userState) {
            if ((this.onBeginGetExamCenterInfoDelegate == null)) {
                this.onBeginGetExamCenterInfoDelegate = new BeginOperationDelegate(this.OnBeginGetExamCenterInfo);
            }
            if ((this.onEndGetExamCenterInfoDelegate == null)) {
                this.onEndGetExamCenterInfoDelegate = new EndOperationDelegate(this.OnEndGetExamCenterInfo);
            }
            if ((this.onGetExamCenterInfoCompletedDelegate == null)) {
                this.onGetExamCenterInfoCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetExamCenterInfoCompleted);
            }
            base.InvokeAsync(this.onBeginGetExamCenterInfoDelegate, new object[] {
                        examID,
                        instance}, this.onEndGetExamCenterInfoDelegate, this.onGetExamCenterInfoCompletedDelegate, userState);
        }
        
        public string GetExamInfo(string instance, int rowsPerPage, int pageNum) {
            return base.Channel.GetExamInfo(instance, rowsPerPage, pageNum);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetExamInfo(string instance, int rowsPerPage, int pageNum, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetExamInfo(instance, rowsPerPage, pageNum, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string EndGetExamInfo(System.IAsyncResult result) {
            return base.Channel.EndGetExamInfo(result);
        }
        
        private System.IAsyncResult OnBeginGetExamInfo(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string instance = ((string)(inValues[0]));
            int rowsPerPage = ((int)(inValues[1]));
            int pageNum = ((int)(inValues[2]));
            return this.BeginGetExamInfo(instance, rowsPerPage, pageNum, callback, asyncState);
        }
        
        private object[] OnEndGetExamInfo(System.IAsyncResult result) {
            string retVal = this.EndGetExamInfo(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetExamInfoCompleted(object state) {
            if ((this.GetExamInfoCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetExamInfoCompleted(this, new GetExamInfoCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetExamInfoAsync(string instance, int rowsPerPage, int pageNum) {
            this.GetExamInfoAsync(instance, rowsPerPage, pageNum, null);
        }
        
        public void GetExamInfoAsync(string instance, int rowsPerPage, int pageNum, object userState) {
            if ((this.onBeginGetExamInfoDelegate == null)) {
                this.onBeginGetExamInfoDelegate = new BeginOperationDelegate(this.OnBeginGetExamInfo);
            }
            if ((this.onEndGetExamInfoDelegate == null)) {
                this.onEndGetExamInfoDelegate = new EndOperationDelegate(this.OnEndGetExamInfo);
            }
            if ((this.onGetExamInfoCompletedDelegate == null)) {
                this.onGetExamInfoCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetExamInfoCompleted);
            }
            base.InvokeAsync(this.onBeginGetExamInfoDelegate, new object[] {
                        instance,
                        rowsPerPage,
                        pageNum}, this.onEndGetExamInfoDelegate, this.onGetExamInfoCompletedDelegate, userState);
        }
        
        public string GetHashCode(string packageName) {
            return base.Channel.GetHashCode(packageName);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetHashCode(string packageName, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetHashCode(packageName, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string EndGetHashCode(System.IAsyncResult result) {
            return base.Channel.EndGetHashCode(result);
        }
        
        private System.IAsyncResult OnBeginGetHashCode(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string packageName = ((string)(inValues[0]));
            return this.BeginGetHashCode(packageName, callback, asyncState);
        }
        
        private object[] OnEndGetHashCode(System.IAsyncResult result) {
            string retVal = this.EndGetHashCode(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetHashCodeCompleted(object state) {
            if ((this.GetHashCodeCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetHashCodeCompleted(this, new GetHashCodeCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetHashCodeAsync(string packageName) {
            this.GetHashCodeAsync(packageName, null);
        }
        
        public void GetHashCodeAsync(string packageName, object userState) {
            if ((this.onBeginGetHashCodeDelegate == null)) {
                this.onBeginGetHashCodeDelegate = new BeginOperationDelegate(this.OnBeginGetHashCode);
            }
            if ((this.onEndGetHashCodeDelegate == null)) {
                this.onEndGetHashCodeDelegate = new EndOperationDelegate(this.OnEndGetHashCode);
            }
            if ((this.onGetHashCodeCompletedDelegate == null)) {
                this.onGetHashCodeCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetHashCodeCompleted);
            }
            base.InvokeAsync(this.onBeginGetHashCodeDelegate, new object[] {
                        packageName}, this.onEndGetHashCodeDelegate, this.onGetHashCodeCompletedDelegate, userState);
        }
        
        public string CheckCanOpenExam(string instance, int examRoomId, string machineCode) {
            return base.Channel.CheckCanOpenExam(instance, examRoomId, machineCode);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginCheckCanOpenExam(string instance, int examRoomId, string machineCode, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginCheckCanOpenExam(instance, examRoomId, machineCode, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string EndCheckCanOpenExam(System.IAsyncResult result) {
            return base.Channel.EndCheckCanOpenExam(result);
        }
        
        private System.IAsyncResult OnBeginCheckCanOpenExam(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string instance = ((string)(inValues[0]));
            int examRoomId = ((int)(inValues[1]));
            string machineCode = ((string)(inValues[2]));
            return this.BeginCheckCanOpenExam(instance, examRoomId, machineCode, callback, asyncState);
        }
        
        private object[] OnEndCheckCanOpenExam(System.IAsyncResult result) {
            string retVal = this.EndCheckCanOpenExam(result);
            return new object[] {
                    retVal};
        }
        
        private void OnCheckCanOpenExamCompleted(object state) {
            if ((this.CheckCanOpenExamCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.CheckCanOpenExamCompleted(this, new CheckCanOpenExamCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void CheckCanOpenExamAsync(string instance, int examRoomId, string machineCode) {
            this.CheckCanOpenExamAsync(instance, examRoomId, machineCode, null);
        }
        
        public void CheckCanOpenExamAsync(string instance, int examRoomId, string machineCode, object userState) {
            if ((this.onBeginCheckCanOpenExamDelegate == null)) {
                this.onBeginCheckCanOpenExamDelegate = new BeginOperationDelegate(this.OnBeginCheckCanOpenExam);
            }
            if ((this.onEndCheckCanOpenExamDelegate == null)) {
                this.onEndCheckCanOpenExamDelegate = new EndOperationDelegate(this.OnEndCheckCanOpenExam);
            }
            if ((this.onCheckCanOpenExamCompletedDelegate == null)) {
                this.onCheckCanOpenExamCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCheckCanOpenExamCompleted);
            }
            base.InvokeAsync(this.onBeginCheckCanOpenExamDelegate, new object[] {
                        instance,
                        examRoomId,
                        machineCode}, this.onEndCheckCanOpenExamDelegate, this.onCheckCanOpenExamCompletedDelegate, userState);
        }
        
        public bool EnsureOpenExam(string instance, int examRoomId, string machineCode) {
            return base.Channel.EnsureOpenExam(instance, examRoomId, machineCode);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginEnsureOpenExam(string instance, int examRoomId, string machineCode, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginEnsureOpenExam(instance, examRoomId, machineCode, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public bool EndEnsureOpenExam(System.IAsyncResult result) {
            return base.Channel.EndEnsureOpenExam(result);
        }
        
        private System.IAsyncResult OnBeginEnsureOpenExam(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string instance = ((string)(inValues[0]));
            int examRoomId = ((int)(inValues[1]));
            string machineCode = ((string)(inValues[2]));
            return this.BeginEnsureOpenExam(instance, examRoomId, machineCode, callback, asyncState);
        }
        
        private object[] OnEndEnsureOpenExam(System.IAsyncResult result) {
            bool retVal = this.EndEnsureOpenExam(result);
            return new object[] {
                    retVal};
        }
        
        private void OnEnsureOpenExamCompleted(object state) {
            if ((this.EnsureOpenExamCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.EnsureOpenExamCompleted(this, new EnsureOpenExamCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void EnsureOpenExamAsync(string instance, int examRoomId, string machineCode) {
            this.EnsureOpenExamAsync(instance, examRoomId, machineCode, null);
        }
        
        public void EnsureOpenExamAsync(string instance, int examRoomId, string machineCode, object userState) {
            if ((this.onBeginEnsureOpenExamDelegate == null)) {
                this.onBeginEnsureOpenExamDelegate = new BeginOperationDelegate(this.OnBeginEnsureOpenExam);
            }
            if ((this.onEndEnsureOpenExamDelegate == null)) {
                this.onEndEnsureOpenExamDelegate = new EndOperationDelegate(this.OnEndEnsureOpenExam);
            }
            if ((this.onEnsureOpenExamCompletedDelegate == null)) {
                this.onEnsureOpenExamCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnEnsureOpenExamCompleted);
            }
            base.InvokeAsync(this.onBeginEnsureOpenExamDelegate, new object[] {
                        instance,
                        examRoomId,
                        machineCode}, this.onEndEnsureOpenExamDelegate, this.onEnsureOpenExamCompletedDelegate, userState);
        }
        
        public string Initialize(int examID, int roomID, bool downLoad, ref string hashCode, string instance) {
            return base.Channel.Initialize(examID, roomID, downLoad, ref hashCode, instance);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginInitialize(int examID, int roomID, bool downLoad, ref string hashCode, string instance, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginInitialize(examID, roomID, downLoad, ref hashCode, instance, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string EndInitialize(ref string hashCode, System.IAsyncResult result) {
            return base.Channel.EndInitialize(ref hashCode, result);
        }
        
        private System.IAsyncResult OnBeginInitialize(object[] inValues, System.AsyncCallback callback, object asyncState) {
            int examID = ((int)(inValues[0]));
            int roomID = ((int)(inValues[1]));
            bool downLoad = ((bool)(inValues[2]));
            string hashCode = ((string)(inValues[3]));
            string instance = ((string)(inValues[4]));
            return this.BeginInitialize(examID, roomID, downLoad, ref hashCode, instance, callback, asyncState);
        }
        
        private object[] OnEndInitialize(System.IAsyncResult result) {
            string hashCode = this.GetDefaultValueForInitialization<string>();
            string retVal = this.EndInitialize(ref hashCode, result);
            return new object[] {
                    hashCode,
                    retVal};
        }

        private void OnInitializeCompleted(object state) {
            if ((this.InitializeCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.InitializeCompleted(this, new InitializeCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void InitializeAsync(int examID, int roomID, bool downLoad, string hashCode, string instance) {
            this.InitializeAsync(examID, roomID, downLoad, hashCode, instance, null);
        }
        
        public void InitializeAsync(int examID, int roomID, bool downLoad, string hashCode, string instance, object userState) {
            if ((this.onBeginInitializeDelegate == null)) {
                this.onBeginInitializeDelegate = new BeginOperationDelegate(this.OnBeginInitialize);
            }
            if ((this.onEndInitializeDelegate == null)) {
                this.onEndInitializeDelegate = new EndOperationDelegate(this.OnEndInitialize);
            }
            if ((this.onInitializeCompletedDelegate == null)) {
                this.onInitializeCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnInitializeCompleted);
            }
            base.InvokeAsync(this.onBeginInitializeDelegate, new object[] {
                        examID,
                        roomID,
                        downLoad,
                        hashCode,
                        instance}, this.onEndInitializeDelegate, this.onInitializeCompletedDelegate, userState);
        }
        
        public void ReUpload(string InstanceId) {
            base.Channel.ReUpload(InstanceId);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginReUpload(string InstanceId, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginReUpload(InstanceId, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public void EndReUpload(System.IAsyncResult result) {
            base.Channel.EndReUpload(result);
        }
        
        private System.IAsyncResult OnBeginReUpload(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string InstanceId = ((string)(inValues[0]));
            return this.BeginReUpload(InstanceId, callback, asyncState);
        }
        
        private object[] OnEndReUpload(System.IAsyncResult result) {
            this.EndReUpload(result);
            return null;
        }
        
        private void OnReUploadCompleted(object state) {
            if ((this.ReUploadCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.ReUploadCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void ReUploadAsync(string InstanceId) {
            this.ReUploadAsync(InstanceId, null);
        }
        
        public void ReUploadAsync(string InstanceId, object userState) {
            if ((this.onBeginReUploadDelegate == null)) {
                this.onBeginReUploadDelegate = new BeginOperationDelegate(this.OnBeginReUpload);
            }
            if ((this.onEndReUploadDelegate == null)) {
                this.onEndReUploadDelegate = new EndOperationDelegate(this.OnEndReUpload);
            }
            if ((this.onReUploadCompletedDelegate == null)) {
                this.onReUploadCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnReUploadCompleted);
            }
            base.InvokeAsync(this.onBeginReUploadDelegate, new object[] {
                        InstanceId}, this.onEndReUploadDelegate, this.onReUploadCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        AppendChunkResponse CenterServiceSoap.AppendChunk(AppendChunkRequest request) {
            return base.Channel.AppendChunk(request);
        }
        
        public long AppendChunk(string InstanceId, long offset, byte[] buffer) {
            AppendChunkRequest inValue = new AppendChunkRequest();
            inValue.InstanceId = InstanceId;
            inValue.offset = offset;
            inValue.buffer = buffer;
            AppendChunkResponse retVal = ((CenterServiceSoap)(this)).AppendChunk(inValue);
            return retVal.AppendChunkResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult CenterServiceSoap.BeginAppendChunk(AppendChunkRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginAppendChunk(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginAppendChunk(string InstanceId, long offset, byte[] buffer, System.AsyncCallback callback, object asyncState) {
            AppendChunkRequest inValue = new AppendChunkRequest();
            inValue.InstanceId = InstanceId;
            inValue.offset = offset;
            inValue.buffer = buffer;
            return ((CenterServiceSoap)(this)).BeginAppendChunk(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        AppendChunkResponse CenterServiceSoap.EndAppendChunk(System.IAsyncResult result) {
            return base.Channel.EndAppendChunk(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public long EndAppendChunk(System.IAsyncResult result) {
            AppendChunkResponse retVal = ((CenterServiceSoap)(this)).EndAppendChunk(result);
            return retVal.AppendChunkResult;
        }
        
        private System.IAsyncResult OnBeginAppendChunk(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string InstanceId = ((string)(inValues[0]));
            long offset = ((long)(inValues[1]));
            byte[] buffer = ((byte[])(inValues[2]));
            return this.BeginAppendChunk(InstanceId, offset, buffer, callback, asyncState);
        }
        
        private object[] OnEndAppendChunk(System.IAsyncResult result) {
            long retVal = this.EndAppendChunk(result);
            return new object[] {
                    retVal};
        }
        
        private void OnAppendChunkCompleted(object state) {
            if ((this.AppendChunkCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.AppendChunkCompleted(this, new AppendChunkCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void AppendChunkAsync(string InstanceId, long offset, byte[] buffer) {
            this.AppendChunkAsync(InstanceId, offset, buffer, null);
        }
        
        public void AppendChunkAsync(string InstanceId, long offset, byte[] buffer, object userState) {
            if ((this.onBeginAppendChunkDelegate == null)) {
                this.onBeginAppendChunkDelegate = new BeginOperationDelegate(this.OnBeginAppendChunk);
            }
            if ((this.onEndAppendChunkDelegate == null)) {
                this.onEndAppendChunkDelegate = new EndOperationDelegate(this.OnEndAppendChunk);
            }
            if ((this.onAppendChunkCompletedDelegate == null)) {
                this.onAppendChunkCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnAppendChunkCompleted);
            }
            base.InvokeAsync(this.onBeginAppendChunkDelegate, new object[] {
                        InstanceId,
                        offset,
                        buffer}, this.onEndAppendChunkDelegate, this.onAppendChunkCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DownLoadChunkResponse CenterServiceSoap.DownLoadChunk(DownLoadChunkRequest request) {
            return base.Channel.DownLoadChunk(request);
        }
        
        public byte[] DownLoadChunk(string InstanceId, long offset, int bufferSize) {
            DownLoadChunkRequest inValue = new DownLoadChunkRequest();
            inValue.InstanceId = InstanceId;
            inValue.offset = offset;
            inValue.bufferSize = bufferSize;
            DownLoadChunkResponse retVal = ((CenterServiceSoap)(this)).DownLoadChunk(inValue);
            return retVal.DownLoadChunkResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult CenterServiceSoap.BeginDownLoadChunk(DownLoadChunkRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginDownLoadChunk(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginDownLoadChunk(string InstanceId, long offset, int bufferSize, System.AsyncCallback callback, object asyncState) {
            DownLoadChunkRequest inValue = new DownLoadChunkRequest();
            inValue.InstanceId = InstanceId;
            inValue.offset = offset;
            inValue.bufferSize = bufferSize;
            return ((CenterServiceSoap)(this)).BeginDownLoadChunk(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DownLoadChunkResponse CenterServiceSoap.EndDownLoadChunk(System.IAsyncResult result) {
            return base.Channel.EndDownLoadChunk(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public byte[] EndDownLoadChunk(System.IAsyncResult result) {
            DownLoadChunkResponse retVal = ((CenterServiceSoap)(this)).EndDownLoadChunk(result);
            return retVal.DownLoadChunkResult;
        }
        
        private System.IAsyncResult OnBeginDownLoadChunk(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string InstanceId = ((string)(inValues[0]));
            long offset = ((long)(inValues[1]));
            int bufferSize = ((int)(inValues[2]));
            return this.BeginDownLoadChunk(InstanceId, offset, bufferSize, callback, asyncState);
        }
        
        private object[] OnEndDownLoadChunk(System.IAsyncResult result) {
            byte[] retVal = this.EndDownLoadChunk(result);
            return new object[] {
                    retVal};
        }
        
        private void OnDownLoadChunkCompleted(object state) {
            if ((this.DownLoadChunkCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.DownLoadChunkCompleted(this, new DownLoadChunkCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void DownLoadChunkAsync(string InstanceId, long offset, int bufferSize) {
            this.DownLoadChunkAsync(InstanceId, offset, bufferSize, null);
        }
        
        public void DownLoadChunkAsync(string InstanceId, long offset, int bufferSize, object userState) {
            if ((this.onBeginDownLoadChunkDelegate == null)) {
                this.onBeginDownLoadChunkDelegate = new BeginOperationDelegate(this.OnBeginDownLoadChunk);
            }
            if ((this.onEndDownLoadChunkDelegate == null)) {
                this.onEndDownLoadChunkDelegate = new EndOperationDelegate(this.OnEndDownLoadChunk);
            }
            if ((this.onDownLoadChunkCompletedDelegate == null)) {
                this.onDownLoadChunkCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnDownLoadChunkCompleted);
            }
            base.InvokeAsync(this.onBeginDownLoadChunkDelegate, new object[] {
                        InstanceId,
                        offset,
                        bufferSize}, this.onEndDownLoadChunkDelegate, this.onDownLoadChunkCompletedDelegate, userState);
        }
        
        public void RemoveInstance(string InstanceId) {
            base.Channel.RemoveInstance(InstanceId);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginRemoveInstance(string InstanceId, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginRemoveInstance(InstanceId, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public void EndRemoveInstance(System.IAsyncResult result) {
            base.Channel.EndRemoveInstance(result);
        }
        
        private System.IAsyncResult OnBeginRemoveInstance(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string InstanceId = ((string)(inValues[0]));
            return this.BeginRemoveInstance(InstanceId, callback, asyncState);
        }
        
        private object[] OnEndRemoveInstance(System.IAsyncResult result) {
            this.EndRemoveInstance(result);
            return null;
        }
        
        private void OnRemoveInstanceCompleted(object state) {
            if ((this.RemoveInstanceCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.RemoveInstanceCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void RemoveInstanceAsync(string InstanceId) {
            this.RemoveInstanceAsync(InstanceId, null);
        }
        
        public void RemoveInstanceAsync(string InstanceId, object userState) {
            if ((this.onBeginRemoveInstanceDelegate == null)) {
                this.onBeginRemoveInstanceDelegate = new BeginOperationDelegate(this.OnBeginRemoveInstance);
            }
            if ((this.onEndRemoveInstanceDelegate == null)) {
                this.onEndRemoveInstanceDelegate = new EndOperationDelegate(this.OnEndRemoveInstance);
            }
            if ((this.onRemoveInstanceCompletedDelegate == null)) {
                this.onRemoveInstanceCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnRemoveInstanceCompleted);
            }
            base.InvokeAsync(this.onBeginRemoveInstanceDelegate, new object[] {
                        InstanceId}, this.onEndRemoveInstanceDelegate, this.onRemoveInstanceCompletedDelegate, userState);
        }
        
        public void MarkTransfer(int examid, int roomid, string instanceId, bool down, Enum_TransState state) {
            base.Channel.MarkTransfer(examid, roomid, instanceId, down, state);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginMarkTransfer(int examid, int roomid, string instanceId, bool down, Enum_TransState state, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginMarkTransfer(examid, roomid, instanceId, down, state, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public void EndMarkTransfer(System.IAsyncResult result) {
            base.Channel.EndMarkTransfer(result);
        }
        
        private System.IAsyncResult OnBeginMarkTransfer(object[] inValues, System.AsyncCallback callback, object asyncState) {
            int examid = ((int)(inValues[0]));
            int roomid = ((int)(inValues[1]));
            string instanceId = ((string)(inValues[2]));
            bool down = ((bool)(inValues[3]));
            Enum_TransState state = ((Enum_TransState)(inValues[4]));
            return this.BeginMarkTransfer(examid, roomid, instanceId, down, state, callback, asyncState);
        }
        
        private object[] OnEndMarkTransfer(System.IAsyncResult result) {
            this.EndMarkTransfer(result);
            return null;
        }
        
        private void OnMarkTransferCompleted(object state) {
            if ((this.MarkTransferCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.MarkTransferCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void MarkTransferAsync(int examid, int roomid, string instanceId, bool down, Enum_TransState state) {
            this.MarkTransferAsync(examid, roomid, instanceId, down, state, null);
        }
        
        public void MarkTransferAsync(int examid, int roomid, string instanceId, bool down, Enum_TransState state, object userState) {
            if ((this.onBeginMarkTransferDelegate == null)) {
                this.onBeginMarkTransferDelegate = new BeginOperationDelegate(this.OnBeginMarkTransfer);
            }
            if ((this.onEndMarkTransferDelegate == null)) {
                this.onEndMarkTransferDelegate = new EndOperationDelegate(this.OnEndMarkTransfer);
            }
            if ((this.onMarkTransferCompletedDelegate == null)) {
                this.onMarkTransferCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnMarkTransferCompleted);
            }
            base.InvokeAsync(this.onBeginMarkTransferDelegate, new object[] {
                        examid,
                        roomid,
                        instanceId,
                        down,
                        state}, this.onEndMarkTransferDelegate, this.onMarkTransferCompletedDelegate, userState);
        }
        
        public bool CheckUploadComplete(string InstanceId, string hashCode) {
            return base.Channel.CheckUploadComplete(InstanceId, hashCode);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginCheckUploadComplete(string InstanceId, string hashCode, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginCheckUploadComplete(InstanceId, hashCode, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public bool EndCheckUploadComplete(System.IAsyncResult result) {
            return base.Channel.EndCheckUploadComplete(result);
        }
        
        private System.IAsyncResult OnBeginCheckUploadComplete(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string InstanceId = ((string)(inValues[0]));
            string hashCode = ((string)(inValues[1]));
            return this.BeginCheckUploadComplete(InstanceId, hashCode, callback, asyncState);
        }
        
        private object[] OnEndCheckUploadComplete(System.IAsyncResult result) {
            bool retVal = this.EndCheckUploadComplete(result);
            return new object[] {
                    retVal};
        }
        
        private void OnCheckUploadCompleteCompleted(object state) {
            if ((this.CheckUploadCompleteCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.CheckUploadCompleteCompleted(this, new CheckUploadCompleteCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void CheckUploadCompleteAsync(string InstanceId, string hashCode) {
            this.CheckUploadCompleteAsync(InstanceId, hashCode, null);
        }
        
        public void CheckUploadCompleteAsync(string InstanceId, string hashCode, object userState) {
            if ((this.onBeginCheckUploadCompleteDelegate == null)) {
                this.onBeginCheckUploadCompleteDelegate = new BeginOperationDelegate(this.OnBeginCheckUploadComplete);
            }
            if ((this.onEndCheckUploadCompleteDelegate == null)) {
                this.onEndCheckUploadCompleteDelegate = new EndOperationDelegate(this.OnEndCheckUploadComplete);
            }
            if ((this.onCheckUploadCompleteCompletedDelegate == null)) {
                this.onCheckUploadCompleteCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCheckUploadCompleteCompleted);
            }
            base.InvokeAsync(this.onBeginCheckUploadCompleteDelegate, new object[] {
                        InstanceId,
                        hashCode}, this.onEndCheckUploadCompleteDelegate, this.onCheckUploadCompleteCompletedDelegate, userState);
        }
    }
}
