/*
 * Each event args type carries the reply of one asynchronous center-service call, and the two
 * message contracts carry the wrapped replies of the chunk upload and download operations. The
 * client fills a completed-args object with the decoded reply values, the exception and the cancel
 * flag, and raises it to the caller's handler. Every Result getter checks the outcome first and
 * only then casts the stored slot, so reading a result from a failed or cancelled call throws
 * instead of returning a value. The message contracts give the SOAP wrapper element its name and
 * fix where the single returned value sits inside it.
 */
namespace Web.centerService {
    // Results of the asynchronous calls of CenterServiceSoapClient, and the wrapped replies of AppendChunk and DownLoadChunk.

    public partial class LoginCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        /// <summary>
        /// The decoded reply values in the order the service returned them; the getters read them
        /// by index and never change them.
        /// </summary>
        private object[] results;

        /// <summary>
        /// Exception and cancelled go to the base class, which the getters consult before they
        /// touch the array.
        /// </summary>
        public LoginCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public string Result {
            // RaiseExceptionIfNecessary throws InvalidOperationException when the call was
            // cancelled, and TargetInvocationException wrapping the error when it failed, so the
            // cast below runs only on a successful reply.
            get { base.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); }
        }
    }

    public partial class CheckCenterOnlineCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;

        public CheckCenterOnlineCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public bool Result {
            // The cast unboxes slot 0, so the array must hold a boolean there; any other type
            // throws InvalidCastException.
            get { base.RaiseExceptionIfNecessary(); return ((bool)(this.results[0])); }
        }
    }

    public partial class CheckAliveCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;

        public CheckAliveCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public bool Result {
            get { base.RaiseExceptionIfNecessary(); return ((bool)(this.results[0])); }
        }
    }

    public partial class GetExamCenterInfoCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;

        public GetExamCenterInfoCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public string Result {
            get { base.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); }
        }
    }

    public partial class GetExamInfoCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;

        public GetExamInfoCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public string Result {
            // Same pattern as Login: the call's string reply is slot 0 of the decoded values.
            get { base.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); }
        }
    }

    public partial class GetHashCodeCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;

        public GetHashCodeCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public string Result {
            get { base.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); }
        }
    }

    public partial class CheckCanOpenExamCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;

        public CheckCanOpenExamCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public string Result {
            get { base.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); }
        }
    }

    public partial class EnsureOpenExamCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;

        public EnsureOpenExamCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public bool Result {
            // Read by callers as the answer to whether the room was opened on this server.
            get { base.RaiseExceptionIfNecessary(); return ((bool)(this.results[0])); }
        }
    }

    public partial class InitializeCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;

        public InitializeCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        /// <summary>
        /// Initialize returns a string and also fills a ref parameter, and that parameter comes
        /// back in slot 0, ahead of the return value.
        /// </summary>
        public string hashCode {
            get { base.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); }
        }

        public string Result {
            // The return value of Initialize sits after the ref value, at slot 1, unlike every
            // other args type here.
            get { base.RaiseExceptionIfNecessary(); return ((string)(this.results[1])); }
        }
    }

    public partial class AppendChunkCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;

        public AppendChunkCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public long Result {
            // The stored length after the append, as a 64-bit count, so a value beyond the int
            // range still fits.
            get { base.RaiseExceptionIfNecessary(); return ((long)(this.results[0])); }
        }
    }

    public partial class DownLoadChunkCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;

        public DownLoadChunkCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public byte[] Result {
            // The chunk bytes as received; in the synchronous client a null chunk marks the end of
            // the data.
            get { base.RaiseExceptionIfNecessary(); return ((byte[])(this.results[0])); }
        }
    }

    public partial class CheckUploadCompleteCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;

        public CheckUploadCompleteCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public bool Result {
            get { base.RaiseExceptionIfNecessary(); return ((bool)(this.results[0])); }
        }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="AppendChunkResponse", WrapperNamespace="http://exam.beldario.com.cn/", IsWrapped=true)]
    public partial class AppendChunkResponse {

        /// <summary>
        /// Order 0 makes this the first and only child of the AppendChunkResponse wrapper element.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://exam.beldario.com.cn/", Order=0)]
        public long AppendChunkResult;

        public AppendChunkResponse() {
        }

        /// <summary>
        /// Lets the reply be built with its value in one step; the parameterless constructor above
        /// is the one a serializer uses.
        /// </summary>
        public AppendChunkResponse(long AppendChunkResult) {
            this.AppendChunkResult = AppendChunkResult;
        }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="DownLoadChunkResponse", WrapperNamespace="http://exam.beldario.com.cn/", IsWrapped=true)]
    public partial class DownLoadChunkResponse {

        /// <summary>
        /// The base64Binary data type sends the byte array as base64 text in the SOAP body.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://exam.beldario.com.cn/", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] DownLoadChunkResult;

        public DownLoadChunkResponse() {
        }

        public DownLoadChunkResponse(byte[] DownLoadChunkResult) {
            this.DownLoadChunkResult = DownLoadChunkResult;
        }
    }

}
