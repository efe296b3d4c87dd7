/*
 * Moves exam packages between this host and a SOAP center service in chunks, and runs each upload
 * or download on its own thread. Upload reads a local file and pushes chunks with AppendChunk,
 * taking the next offset from the service's reply. Downloadfile pulls chunks with DownLoadChunk
 * and appends them to disk, resuming from the file's length. Both size each chunk with
 * GetBufferSize, which adapts to how long recent chunks took, and both report state to the center
 * through MarkTransfer and locally through PackageBLL. Progress lives in a static dictionary keyed
 * by file name; one shared background thread samples it every two seconds, and the static
 * progress, speed, time-left and stop methods read it.
 */
using Framework.Model;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Model.Entity;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BELDARIO.Exam.Enum;

namespace Web.FileTransfer
{
    public class FileTrans
    {
        const int KB = 1024;

        /// <summary>
        /// Live transfers keyed by bare file name (path stripped), shared by all instances and
        /// threads. Every access takes a lock on the dictionary itself, and that lock also guards
        /// the start and exit of the refresh thread.
        /// </summary>
        static Dictionary<string, TransmissionInfo> TransmissionInfos = new Dictionary<string, TransmissionInfo>();

        /// <summary>
        /// Keys of the form examId-roomId for downloads now running, so a second download of the
        /// same exam and room is turned away while one is in progress.
        /// </summary>
        static List<string> downLoadingJobs = new List<string>();
        static object downLoadingJobsLock = new object();

        /// <summary>
        /// Passed as the first argument to every ReUpload, AppendChunk, CheckUploadComplete and
        /// DownLoadChunk call on the service.
        /// </summary>
        private string instance;

        private centerService.CenterServiceSoapClient client;

        /// <summary>centerAddress: the service that gave the instance (the loop-back one in local mode); by default the center's</summary>
        public FileTrans(string instance, string centerAddress = null)
        {
            this.instance = instance;
            client = new centerService.CenterServiceSoapClient("CenterServiceSoap", centerAddress ?? BELDARIO.Exam.BLL.SystemInfo.CenterServerIPAddress);
        }

        /// <summary>
        /// Returns at once, and the transfer runs on a new thread through Upload. The arguments are
        /// packed into one struct because a ParameterizedThreadStart takes a single object.
        /// </summary>
        public void UploadExamPackage(int examid, string fileName, int roomid, string hashCode, string centerServiceInstance, bool reUpload)
        {
            Thread t = new Thread(new ParameterizedThreadStart(Upload));
            fileNameAndHash fn = new fileNameAndHash() { FileName = fileName, HashCode = hashCode, ExamId = examid, CenterServiceInstance = centerServiceInstance, RoomId = roomid, ReUpload = reUpload };
            t.Start(fn);
        }

        private struct fileNameAndHash
        {
            public int ExamId { get; set; }
            public string FileName { get; set; }
            public string HashCode { get; set; }
            public string CenterServiceInstance { get; set; }
            public int RoomId { get; set; }
            public bool ReUpload { get; set; }
        }

        public void Upload(object fileInfo)
        {
            fileNameAndHash fn = (fileNameAndHash)fileInfo;
            // Forward slashes become backslashes, so the text after the last backslash can serve
            // as the TransmissionInfos key; e.g. "pkg/a/x.zip" gives the key "x.zip".
            var fileName = fn.FileName.Replace('/', '\\');
            var hashCode = fn.HashCode;
            var centerServiceInstance = fn.CenterServiceInstance;
            var reUpload = fn.ReUpload;
            int roomid = fn.RoomId;
            // The first chunk size, 24 KB; GetBufferSize reshapes it once timing samples come in.
            int BufferSize = KB * 24; //24KB
            byte[] buffer = new byte[BufferSize / 2]; //12KB
            FileStream read = null;
            PackageBLL packageBLL = new PackageBLL();
            var examId = fn.ExamId;

            string examPackageName = fileName.Substring(fileName.LastIndexOf('\\') + 1);
            long end = 0;
            try
            {
                if (reUpload)
                {
                    // With reUpload set, the service is told through ReUpload before the file is
                    // opened or any chunk is sent; an error here goes to the catch and the
                    // transfer is recorded as failed.
                    client.ReUpload(instance);
                }

                // FileShare.ReadWrite lets other handles keep the file open for writing while it
                // is read here.
                read = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                lock (TransmissionInfos)
                {
                    // Any older entry of the same name is dropped first, so a second transfer of
                    // that name takes over the progress, speed and stop flag that every thread
                    // looks up by name.
                    if (TransmissionInfos.ContainsKey(examPackageName))
                    {
                        TransmissionInfos.Remove(examPackageName);
                    }

                    TransmissionInfos.Add(examPackageName, new TransmissionInfo() { FileName = examPackageName, TotalSize = read.Length, IsUpload = true });
                }
                // Called after the entry is added, because the refresh thread quits when it finds
                // the dictionary empty.
                OpenRefreshSpeed();

                bool marked = false;

                // Stop is checked before each chunk, so a stop request takes effect after the
                // chunk in flight.
                while (end < read.Length && !Info(examPackageName).Stop)
                {
                    if (!marked)
                    {
                        // Uploading is reported to the center only when the first chunk is about
                        // to go, so an empty file or an already stopped transfer never reports it.
                        client.MarkTransfer(examId, roomid, centerServiceInstance, false, centerService.Enum_TransState.Uploading);
                        marked = true; //标识此过程只执行一次
                    }

                    // The adapted size is also published so GetCurrentBufferSize can report it.
                    Info(examPackageName).CurrentBufferSize = BufferSize = GetBufferSize(BufferSize);

                    // Clamps the last chunk to what is left; e.g. with length 100 KB, end 90 KB
                    // and a 25 KB chunk, the chunk becomes 10 KB.
                    if (end + BufferSize >= read.Length)
                    {
                        BufferSize = (int)(read.Length - end);
                    }

                    buffer = null;
                    buffer = new byte[BufferSize];
                    // Seeking to end on every pass lets the service steer the offset: AppendChunk
                    // returns the offset to continue from, which need not be end plus the chunk
                    // length.
                    read.Position = end;

                    read.Read(buffer, 0, BufferSize);

                    end = client.AppendChunk(instance, end, buffer);
                    Info(examPackageName).CurrentTransmissionSize = end;
                }

                // The loop can stop short of the length only when Stop was set, so the transfer is
                // recorded as paused both locally and at the center.
                if (end < read.Length)//暂停
                {
                    packageBLL.SetState(examId, Enum_TransState.Uploading_Pause, setByRoom: false);
                    client.MarkTransfer(examId, roomid, centerServiceInstance, false, centerService.Enum_TransState.Pause);
                }
                else
                {
                    // After a full send, the service checks the data against hashCode, and the
                    // local state reaches NotDownload only if that check passes.
                    client.MarkTransfer(examId, roomid, centerServiceInstance, false, centerService.Enum_TransState.Checking);
                    packageBLL.SetState(examId, Enum_TransState.Uploading_Checking, setByRoom: false);
                    if (client.CheckUploadComplete(instance, hashCode))
                    {
                        client.MarkTransfer(examId, roomid, centerServiceInstance, false, centerService.Enum_TransState.Uploaded);
                        packageBLL.SetState(examId, Enum_TransState.Uploading_NotDownload, setByRoom: false);
                    }
                    else
                    {
                        packageBLL.SetState(examId, Enum_TransState.Uploading_Failed, setByRoom: false);
                        client.MarkTransfer(examId, roomid, centerServiceInstance, false, centerService.Enum_TransState.CheckFailed);
                    }
                }
            }
            catch
            {
                // Any exception, including one from the center calls above, ends here. The nested
                // try keeps a failed Failed report from escaping the thread, where an unhandled
                // exception would end the process.
                packageBLL.SetState(examId, Enum_TransState.Uploading_Exception, setByRoom: false);
                try
                {
                    client.MarkTransfer(examId, roomid, centerServiceInstance, false, centerService.Enum_TransState.Failed);
                }
                catch
                {

                }
            }
            finally
            {
                if (read != null)
                {
                    read.Close();
                }
                // The entry is removed on every path, so progress lookups after the transfer return 0.
                lock (TransmissionInfos)
                {
                    if (TransmissionInfos.ContainsKey(examPackageName))
                    {
                        TransmissionInfos.Remove(examPackageName);
                    }
                }

                GC.Collect();
            }
        }
        
        /// <summary>
        /// The entry of the transfer of that file, read under the lock that guards the shared
        /// entries; null for a finished or unknown transfer.
        /// </summary>
        private static TransmissionInfo Info(string fileName)
        {
            lock (TransmissionInfos)
            {
                return TransmissionInfos.TryGetValue(fileName, out var info) ? info : null;
            }
        }

        public static double GetTransmissionProgress(string fileName)
        {
            // A finished or unknown transfer gives 0.
            var info = Info(fileName);
            if (info != null)
                return info.Progress;
            return 0;
        }

        /// <summary>
        /// 传输速度（/s）
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static double GetTransmissionSpeed(string fileName)
        {
            // Speed comes from the two samples the refresh thread last stored, so it changes only
            // every two seconds; an unknown or finished name gives 0.
            var info = Info(fileName);
            if (info != null)
                return info.Speed;
            return 0;
        }

        /// <summary>
        /// Only sets the flag, and an unknown name does nothing. The transfer thread sees the flag
        /// at its next check, which comes before the next upload chunk or after the current
        /// download chunk is written, and then records a pause.
        /// </summary>
        public static void Stop(string fileName)
        {
            var info = Info(fileName);
            if (info != null)
                info.Stop = true;
        }

        /// <summary>
        /// Bytes, as last chosen by GetBufferSize; 0 once the transfer has ended.
        /// </summary>
        public static int GetCurrentBufferSize(string fileName)
        {
            var info = Info(fileName);
            if (info != null)
                return info.CurrentBufferSize;
            return 0;
        }

        public static TimeSpan GetLeftTransmissionTime(string fileName)
        {
            var speed = GetTransmissionSpeed(fileName);
            var info = Info(fileName);
            // Seconds left are bytes left over speed; with no speed yet (the first two seconds or a
            // stall) no time is told.
            if (speed == 0)
                return TimeSpan.Zero;
            // E.g. a total of 1,000,000 bytes with 400,000 sent at 20,000 B/s gives 30 s. The
            // seconds are cut to a whole number before being turned into ticks.
            return new TimeSpan((long)((info == null ? 0 : info.TotalSize - info.CurrentTransmissionSize) / speed) * TimeSpan.TicksPerSecond);
        }

        /// <summary>
        /// Per-transfer record. The transfer thread writes the sizes and buffer size, the refresh
        /// thread shifts the two samples, Stop sets the flag, and the static getters read it.
        /// </summary>
        class TransmissionInfo
        {
            public string FileName { get; set; }
            /// <summary>
            /// Percent to one decimal; e.g. 512 of 2048 bytes gives 25. A zero TotalSize with
            /// nothing sent gives NaN rather than an exception, because the division is done in
            /// double.
            /// </summary>
            public double Progress
            {
                get
                {
                    return Math.Round(CurrentTransmissionSize * 100.0 / TotalSize, 1);
                }
            }

            /// <summary>
            /// 字节
            /// </summary>
            public long TotalSize { get; set; }
            public bool IsUpload { get; set; }

            //两秒前的传输量
            public long LastTwoSecondTransmissonSize { get; set; }
            //前一秒的传输量
            public long LastSecondTransmissonSize { get; set; }
            /// <summary>
            /// 已传输量（字节）
            /// </summary>
            public long CurrentTransmissionSize { get; set; }

            public int CurrentBufferSize { get; set; }
            /// <summary>
            ///正在进行的传输是否终止
            /// </summary>
            public bool Stop { get; set; }
            /// <summary>
            /// 当前传输速度（byte/s）
            /// </summary>
            public double Speed
            {
                get
                {
                    // The samples are taken two seconds apart, so their difference is halved to
                    // get bytes per second; e.g. 100,000 then 140,000 gives 20,000. The long
                    // division truncates before the result becomes a double, and before the first
                    // refresh both samples are 0, so the speed is 0.
                    return ((LastSecondTransmissonSize - LastTwoSecondTransmissonSize) / 2);
                }
            }
        }

        /// <summary>
        /// Works in whole KB. It records the time since its previous call in a five-slot ring and,
        /// on every fifth call, compares the ring's average with the previous average. The first
        /// evaluation adds 1 KB; a rise of more than THRESHOLD halves the size, never below 1 KB;
        /// otherwise the size grows by 10%, rounded up. E.g. at 25 KB with averages of 8 ms then 11
        /// ms, 11 &gt; 10 gives 12 KB; with 10 ms it grows to 28 KB.
        /// </summary>
        private int GetBufferSize(int currentBufferSize, int? maxBufferSize = null)
        {
            DateTime currentTime = DateTime.Now;
            currentBufferSize = currentBufferSize / KB;

            int result = currentBufferSize;
            // The very first call records no sample, so the first evaluation averages in one slot
            // that is still 0.
            if (lastTime != null)
            {
                times = times % SAMPLE_Size;
                this.delays[times] = (currentTime - lastTime.Value).TotalMilliseconds;
            }

            if (++times == SAMPLE_Size)
            {
                double average = delays.Average();
                if (lastAverage == null)
                {
                    result = currentBufferSize + 1;
                }
                else if (average > (THRESHOLD + 1) * lastAverage)
                {
                    result = currentBufferSize / 2;
                    if (result < 1) result = 1;
                }
                else if (!(maxBufferSize != null && currentBufferSize >= maxBufferSize / KB))
                {
                    result = (int)Math.Ceiling(currentBufferSize * 1.1);
                }
                lastAverage = average;
            }

            lastTime = currentTime;
            return result * KB;
        }

        /// <summary>
        /// times, delays, lastAverage and lastTime belong to the instance, so every transfer
        /// started on the same FileTrans feeds one shared timing history.
        /// </summary>
        private int times = 0;

        private const int SAMPLE_Size = 5;
        private double[] delays = new double[SAMPLE_Size];
        private double? lastAverage = null;
        /// <summary>
        /// Shrink trigger: the new average must exceed 1.25 times the old one, a slowdown of more
        /// than 25%.
        /// </summary>
        private const double THRESHOLD = 0.25;

        private DateTime? lastTime = null;

        /// <summary>
        /// Prepares the room's package record and returns once the download thread has started. A
        /// room with no record gets one holding the new hash. A room whose last download completed
        /// is marked for redownload, which makes Downloadfile discard any local file and start at
        /// offset 0.
        /// </summary>
        public void DownLoadExamPackage(string localFileName, int examid, int roomId, string serviceId,long size, string hashCode)
        {
            bool redown = false;
            PackageBLL packageBLL = BLL_Root<PackageBLL>.GetInstance;
            BELDARIO.Exam.Model.Entity.Package package = packageBLL.RetrievePackageByExamRoomID(roomId);

            if (package == null)
            {
                package = new Package()
                {
                    ExamRoomID = roomId,
                    ExamPackageHashCode = hashCode,
                };
                packageBLL.Create(package);
            }
            else
            {
                redown = package.DownloadState ==  Enum_TransState.Downloading_Completed;
            }

            packageBLL.SetState(state: Enum_TransState.Downloading_Downloading, setByRoom: true, examRoomId: roomId);

            Thread t = new Thread(new ParameterizedThreadStart(Downloadfile));
            DownLoadParam para = new DownLoadParam() { ExamID = examid, ServiceID = serviceId, LocalFileName = localFileName, Size = size, RoomId = roomId, HashCode = hashCode, ReDownload = redown };
            t.Start(para);
        }

        private struct DownLoadParam
        {
            public string LocalFileName { get; set; }
            public int ExamID { get; set; }
            public string ServiceID { get; set; }
            public int RoomId { get; set; }
            public long Size { get; set; }
            public string HashCode {get;set;}
            public bool ReDownload { get; set; }
        }

        private void Downloadfile(Object param)
        {
            DownLoadParam downLoad = (DownLoadParam)param;
            var localFileName = downLoad.LocalFileName.Replace('/', '\\');

            string examPackageName = localFileName.Substring(localFileName.LastIndexOf('\\') + 1);
            int examID = downLoad.ExamID;
            string serviceID = downLoad.ServiceID;

            int roomId = downLoad.RoomId;
            long size = downLoad.Size;
            string hashCode = downLoad.HashCode;
            bool redown = downLoad.ReDownload;

            int BufferSize = KB * 12;
            byte[] buffer;
            long end = 0;
            // Job key such as "12-3" for exam 12, room 3.
            string downloadJobIdentity = examID.ToString() + "-" + roomId.ToString();
            bool isValidJob = true;

            bool jobStoped = false;

            lock (TransmissionInfos)
            {
                if (TransmissionInfos.ContainsKey(examPackageName))
                {
                    TransmissionInfos.Remove(examPackageName);
                }

                // TotalSize is the size the caller passed, not a measured one; progress and time
                // left both rely on it.
                TransmissionInfos.Add(examPackageName, new TransmissionInfo() { FileName = examPackageName, TotalSize = size, IsUpload = false });
            }

            var package = BLL_Root<PackageBLL>.GetInstance.RetrievePackageByExamRoomID(roomId);
            OpenRefreshSpeed();

            lock (downLoadingJobs)
            {
                // If a job is already running for the same exam and room, this call ends without
                // transferring anything.
                if (downLoadingJobs.Exists(item => item == downloadJobIdentity))
                {
                    isValidJob = false;
                }
                else
                {
                    downLoadingJobs.Add(downloadJobIdentity);
                }
            }

            if (isValidJob)
            {
                try
                {
                    FileInfo parentDir = new FileInfo(localFileName);

                    if (!Directory.Exists(parentDir.DirectoryName))
                    {
                        Directory.CreateDirectory(parentDir.DirectoryName);
                    }
                    BLL_Root<PackageBLL>.GetInstance.SetState(state: Enum_TransState.Downloading_Downloading, setByRoom: true, examRoomId: roomId);

                    // If the stored hash differs from the new one, or this is a redownload, the
                    // local file is stale: it is deleted, the new hash is recorded, and the
                    // download starts at 0. Otherwise an existing file is resumed from its length;
                    // e.g. 307,200 bytes on disk requests the next chunk at offset 307,200.
                    if (package.ExamPackageHashCode != hashCode || (redown == true) )
                    {
                        if (end == 0 && File.Exists(localFileName))
                        {
                            File.Delete(localFileName);
                        }

                        package = new Package(package.Id.Value) { ExamPackageHashCode = hashCode };
                        BLL_Root<PackageBLL>.GetInstance.Update(package);
                    }
                    else if (File.Exists(localFileName))
                    {
                        end = new FileInfo(localFileName).Length;
                    }

                    while (!jobStoped)
                    {
                        Info(examPackageName).CurrentBufferSize = BufferSize = GetBufferSize(BufferSize);
                        // The service returns null once nothing is left after end; that and Stop
                        // are the only ways out of the loop.
                        buffer = client.DownLoadChunk(instance, end, BufferSize);

                        if (buffer == null)
                        {
                            break;
                        }

                        // Opening in append mode and closing after each chunk keeps the file's
                        // length equal to end, so a later resume can read the offset back from the
                        // file.
                        FileStream write = new FileStream(localFileName, FileMode.Append);
                        write.Write(buffer, 0, buffer.Length);
                        write.Close();

                        end += buffer.Length;

                        Info(examPackageName).CurrentTransmissionSize = end;

                        // Stop is read after each chunk is written, so at least one chunk is
                        // fetched even when a stop is requested at once.
                        jobStoped = Info(examPackageName).Stop;
                    }

                    // The partial file stays on disk, so the next call with the same hash resumes
                    // from its length.
                    if (jobStoped)
                    {
                        client.MarkTransfer(examID, roomId, serviceID, true, centerService.Enum_TransState.Pause);
                        BLL_Root<PackageBLL>.GetInstance.SetState(state: Enum_TransState.Downloading_Pause, setByRoom: true, examRoomId: roomId);
                    }
                    else
                    {
                        client.MarkTransfer(examID, roomId, serviceID, true, centerService.Enum_TransState.Checking);
                        BLL_Root<PackageBLL>.GetInstance.SetState(state: Enum_TransState.Downloading_Checking, setByRoom: true, examRoomId: roomId);

                        // The download counts as completed only if the MD5 of the whole local file
                        // matches hashCode. On a mismatch the file is deleted so the next try
                        // starts from 0.
                        if (GetLocalFileHashCode(localFileName) == hashCode)
                        {
                            client.MarkTransfer(examID, roomId, serviceID, true, centerService.Enum_TransState.Donwloaded);
                            BLL_Root<PackageBLL>.GetInstance.SetState(state: Enum_TransState.Downloading_Completed, setByRoom: true, examRoomId: roomId);
                        }
                        else
                        {
                            client.MarkTransfer(examID, roomId, serviceID, true, centerService.Enum_TransState.CheckFailed);
                            BLL_Root<PackageBLL>.GetInstance.SetState(state: Enum_TransState.Downloading_Failed, setByRoom: true, examRoomId: roomId);
                            File.Delete(localFileName);
                        }
                    }
                }
                catch
                {
                    // As in Upload, the Failed report is guarded so a second error cannot escape
                    // the thread.
                    BLL_Root<PackageBLL>.GetInstance.SetState(state: Enum_TransState.Downloading_Exception, setByRoom: true, examRoomId: roomId);
                    try
                    {
                        client.MarkTransfer(examID, roomId, serviceID, true, centerService.Enum_TransState.Failed);
                    }
                    catch
                    {

                    }
                }
                finally
                {
                    // The job key and the entry are released on every path, so the same exam and
                    // room can be downloaded again.
                    lock (downLoadingJobs)
                    {
                        downLoadingJobs.Remove(downloadJobIdentity);
                    }
                    lock (TransmissionInfos)
                    {
                        if (TransmissionInfos.ContainsKey(examPackageName))
                        {
                            TransmissionInfos.Remove(examPackageName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The result is compared with hashCode by exact string equality, so it must be in the same
        /// textual form.
        /// </summary>
        private string GetLocalFileHashCode(string localFileName)
        {
            string hash;

            using (FileStream read = new FileStream(localFileName, FileMode.Open, FileAccess.Read))
            {
                hash = BELDARIO.Exam.BLL.Security.MD5.Encrypt(read);
                read.Close();
            }

            return hash;
        }

        /// <summary>
        /// The single sampling thread shared by all transfers; null when none has started or it has
        /// stopped.
        /// </summary>
        static Thread RefreshSpeed = null;

        /// <summary>
        /// Runs under the dictionary lock, the same lock RefreshData holds when it clears
        /// RefreshSpeed and exits. A thread that has quit is therefore replaced by a new Thread
        /// object rather than restarted, which a finished Thread cannot be.
        /// </summary>
        private static void OpenRefreshSpeed()
        {
            lock (TransmissionInfos)
            {
                if (RefreshSpeed == null)
                {
                    RefreshSpeed = new Thread(new ThreadStart(RefreshData));
                }
                if (!RefreshSpeed.IsAlive)
                {
                    RefreshSpeed.Start();
                }
            }
        }

        /// <summary>
        /// Two seconds, which matches the halving in TransmissionInfo.Speed.
        /// </summary>
        const int SPEED_REFRESH_INTERVAL = 2 * SECOND;

        const int SECOND = 1000;

        /// <summary>
        /// On each interval it moves every entry's current size into the last sample and the last
        /// sample into the older one. The thread stops once no transfer is left.
        /// </summary>
        private static void RefreshData()
        {
            while (true)
            {
                Thread.Sleep(SPEED_REFRESH_INTERVAL);
                // The catch keeps an exception from ending the sampling loop early.
                lock (TransmissionInfos)
                try
                {
                    if (TransmissionInfos.Count > 0)
                    {
                        foreach (var info in TransmissionInfos.Values)
                        {
                            info.LastTwoSecondTransmissonSize = info.LastSecondTransmissonSize;
                            info.LastSecondTransmissonSize = info.CurrentTransmissionSize;
                        }
                    }
                    else
                    {
                        RefreshSpeed = null;
                        break;
                    }
                }
                catch
                {

                }
            }
        }
    }
}
