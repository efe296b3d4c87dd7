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
