/*
 * Serves one file to or from an exam site in chunks and keeps each transfer alive across separate
 * web service calls. Initialize opens the file and registers the instance under a fresh GUID.
 * Later calls find the instance with GetInstanceById and then append or read chunks.
 * CheckUploadCompletely or RemoveFromSession ends the transfer by closing the file and
 * unregistering the instance. Each instance locks on itself, so concurrent calls on one transfer
 * run one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.Services.Protocols;

namespace Web
{
    /// <summary>
    /// 中心一侧一个文件的分块传输。按 Id 存在进程内的表里：考点的代理不带 cookie，
    /// 且 FileTrans 用的代理不是调用 Initialize 的那一个，所以不能放在 Session 里。
    /// </summary>
    public class BufferedFileTranInstance
    {
        private static readonly Dictionary<string, BufferedFileTranInstance> instances = new Dictionary<string, BufferedFileTranInstance>();

        private readonly string filePath;
        private readonly bool downLoad;
        private FileStream stream;

        public string Id { get; private set; }

        /// <summary>已存下的字节数，即下一块的位置</summary>
        public long NextOffset { get; private set; }

        public BufferedFileTranInstance(string filePath, bool downLoad, long startOffset)
        {
            this.filePath = filePath;
            this.downLoad = downLoad;
            NextOffset = startOffset;
        }

        /// <summary>打开文件（下载时只读；上传时从 startOffset 续写）并登记</summary>
        public BufferedFileTranInstance Initialize()
        {
            if (downLoad)
                stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            else
            {
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                stream = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                // Truncates to startOffset so a resumed upload drops bytes past the agreed point:
                // with 5000 bytes on disk and a resume at 4096, the file is cut to 4096.
                stream.SetLength(NextOffset);
            }
            Id = Guid.NewGuid().ToString();
            lock (instances) instances[Id] = this;
            return this;
        }

        public static BufferedFileTranInstance GetInstanceById(string id)
        {
            BufferedFileTranInstance bx;
            // TryGetValue throws on a null key, so null is looked up as an empty string, which
            // never matches a GUID Id, and the result is null.
            lock (instances) instances.TryGetValue(id ?? "", out bx);
            return bx;
        }

        public void AppendChunk(byte[] buffer)
        {
            lock (this)
            {
                // Writes at NextOffset, not at the stream's current position, since other calls
                // move Position. Example: NextOffset 8192 plus a 4096-byte chunk leaves 12288.
                stream.Position = NextOffset;
                stream.Write(buffer, 0, buffer.Length);
                stream.Flush();
                NextOffset += buffer.Length;
            }
        }

        /// <summary>从 offset 起至多 size 个字节；到了文件尾为 null</summary>
        public byte[] DownloadChunk(long offset, int size)
        {
            lock (this)
            {
                if (offset >= stream.Length) return null;
                // The last chunk is shorter: a length of 10000, offset 8192 and size 4096 give
                // 1808 bytes.
                var buffer = new byte[Math.Min(size, stream.Length - offset)];
                stream.Position = offset;
                var read = 0;
                while (read < buffer.Length) read += stream.Read(buffer, read, buffer.Length - read);
                return buffer;
            }
        }

        /// <summary>重传：丢弃已收到的部分</summary>
        public void ReSetNextOffset()
        {
            lock (this)
            {
                stream.SetLength(0);
                NextOffset = 0;
            }
        }

        /// <summary>收完的文件与 MD5 相符否；之后实例关闭</summary>
        public bool CheckUploadCompletely(string hashCode)
        {
            string hash;
            lock (this)
            {
                stream.Position = 0;
                hash = BELDARIO.Exam.BLL.Security.MD5.Encrypt(stream);
            }
            // After a mismatch the instance is gone too, so the site must start a new transfer
            // through Initialize.
            RemoveFromSession();
            return hash == hashCode;
        }

        public void RemoveFromSession()
        {
            stream.Close();
            lock (instances) instances.Remove(Id);
        }

        /// <summary>以 SOAP 错误回给考点</summary>
        public static void CustomSoapException(string message, string instanceId)
        {
            throw new SoapException(message + ": " + instanceId, SoapException.ClientFaultCode);
        }
    }
}
