/*
 * Checks permissions and state around exam packages. ExamBLL lists a manager's exam rooms with
 * their packages and pages the exams a user may manage. PackageBLL decides whether a user may
 * download a room's exam package or upload its result package, checks and performs opening a room
 * bound to one machine code, and records transfer states. Each download or upload check first
 * requires that the user manages the exam, then the configured time window, then the package
 * record.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BELDARIO.Exam.DAL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;

namespace BELDARIO.Exam.BLL
{
    /// <summary>登录地点不在账户允许的 IP 之内</summary>
    public class LoginLocationWrongException : ApplicationException
    {
        public LoginLocationWrongException(string message) : base(message) { }
    }

    public partial class ExamBLL
    {
        /// <summary>考点管理员可管理的考试中，该考试的考场与其考试包</summary>
        public void RetrieveExamCenterInfoByUserID(int examId, int userId, out DataAdapter.SchoolviewExamcenter info)
        {
            var exam = dal.Retrieve(examId);
            info = new DataAdapter.SchoolviewExamcenter { examId = examId, examName = exam == null ? null : exam.ExamName };
            // The exam name is returned even when the user may not manage the exam; rooms are
            // listed only for managers.
            if (exam == null || !RetrieveCanManageExamIdsByUserId(userId).Contains(examId)) return;
            var packages = new EntityDAL<Package>();
            foreach (var r in new EntityDAL<ExamRoom>().Retrieve(new { ExamID = examId }))
            {
                // A room without a package gets an empty one, so its package fields come back null
                // and its size 0.
                var p = packages.Retrieve(new { ExamID = examId, ExamRoomID = r.Id }).FirstOrDefault() ?? new Package();
                info.rooms.Add(new DataAdapter.SchoolviewRoom { id = r.Id.Value, name = r.RoomName, examCenterId = r.ExamCenterID, packageName = p.ExamPackageName, size = p.ExamPackageSize.GetValueOrDefault(), hashCode = p.ExamPackageHashCode, opened = r.Opened.GetValueOrDefault() });
            }
        }

        /// <summary>用户可管理的考试（一页）</summary>
        public void RetrieveUserVisibleExamInfo(int userId, int rowsPerPage, int pageNum, out DataAdapter.DataList<Exams> list)
        {
            list = Page(dal, new { Id_IN = RetrieveCanManageExamIdsByUserId(userId).ToArray() }, null, rowsPerPage, pageNum);
        }
    }

    /// <summary>考场的考试包：中心一侧供考点下载、收考点的结果包；考点一侧记下本机的传输状态</summary>
    public partial class PackageBLL
    {
        private static readonly EntityDAL<ExamRoom> rooms = new EntityDAL<ExamRoom>();

        /// <summary>考试包（名称可不带 .beldario）的 MD5</summary>
        public string RetrieveHashCode(string packageName, bool fromDataBase)
        {
            // Example: "12-3" and "12-3.beldario" both look up "12-3.beldario"; an unknown name
            // returns an empty string.
            var name = packageName.EndsWith(".beldario") ? packageName : packageName + ".beldario";
            var p = dal.Retrieve(new { ExamPackageName = name }).FirstOrDefault();
            return p == null ? "" : p.ExamPackageHashCode;
        }

        private static bool Manages(int examId, int userId)
        {
            return new ExamBLL().RetrieveCanManageExamIdsByUserId(userId).Contains(examId);
        }

        /// <summary>"ok" 与考试包的名称（不带扩展名）、MD5；否则不能下载的原因</summary>
        public string CheckUserCanDownLoadPackage(int examId, int roomId, int userId, string dir, out string name, out string hashCode)
        {
            name = null;
            hashCode = null;
            if (!Manages(examId, userId)) return "不是该考试的管理员";
            var exam = new EntityDAL<Exams>().Retrieve(examId);
            // A null bound compares as false, so a missing open or close time does not block;
            // otherwise now must lie within the window.
            if (exam.PackageDownloadOpenTime > DateTime.Now || exam.PackageDownloadCloseTime < DateTime.Now) return "不在考试包的下载时间内";
            var p = dal.Retrieve(new { ExamID = examId, ExamRoomID = roomId }).FirstOrDefault();
            // The record must say generated and the file must exist under dir/examId.
            if (p == null || p.GenerateState != Enum_DataPackageState.已生成 || !File.Exists(Path.Combine(dir, examId.ToString(), p.ExamPackageName))) return "考试包还未生成";
            // The name is returned without its extension, e.g. "12-3".
            name = Path.GetFileNameWithoutExtension(p.ExamPackageName);
            hashCode = p.ExamPackageHashCode;
            return "ok";
        }

        /// <summary>"ok" 与结果包的名称（不带扩展名）、已收到的字节数（同一 MD5 时续传）；否则不能上传的原因</summary>
        public string CheckUserCanUpLoadPackage(int examId, int roomId, int userId, string hashCode, string dir, out string name, out long size)
        {
            // Result packages are named by exam and room, e.g. exam 12 room 3 gives "12-3".
            name = examId + "-" + roomId;
            size = 0;
            if (!Manages(examId, userId)) return "不是该考试的管理员";
            var exam = new EntityDAL<Exams>().Retrieve(examId);
            if (exam.PackageUploadOpenTime > DateTime.Now || exam.PackageUploadCloseTime < DateTime.Now) return "不在结果包的上传时间内";
            var p = dal.Retrieve(new { ExamID = examId, ExamRoomID = roomId }).FirstOrDefault();
            if (p == null) return "该考场没有考试包";
            var file = Path.Combine(dir, examId.ToString(), name + ".beldario");
            // Resumable upload: if the same hash was announced before and the file exists, size is
            // its current length so the client can continue from there; a different hash starts at
            // 0. Example: the same hash with 4096 bytes on disk returns 4096.
            if (p.ExamResultPackageHashCode == hashCode && File.Exists(file)) size = new FileInfo(file).Length;
            // The announced hash and name are recorded each time the checks pass.
            dal.Update(new Package { Id = p.Id, ExamResultPackageHashCode = hashCode, ExamResultPackageName = name });
            return "ok";
        }

        /// <summary>不能开考时抛出原因：不是考试的管理员、考试包未下载完、考场已在另一台机器上开考</summary>
        public void CheckCanOpenExam(int examRoomId, int userId, string machineCode)
        {
            var room = rooms.Retrieve(examRoomId);
            if (room == null || !Manages(room.ExamID.Value, userId)) throw new ApplicationException("不是该考场的管理员");
            var p = dal.Retrieve(new { room.ExamID, ExamRoomID = examRoomId }).FirstOrDefault();
            if (p == null || p.DownloadState != Enum_TransState.已传输) throw new ApplicationException("考试包还未下载完成");
            // An empty machine code means the room is not yet bound; the machine already bound may
            // open it again.
            if (!string.IsNullOrEmpty(room.MachineCode) && room.MachineCode != machineCode) throw new ApplicationException("该考场已在另一台服务器上开考");
        }

        /// <summary>开考：考场记为已开，绑定本机的机器码</summary>
        public bool EnsureOpenExam(int examRoomId, int userId, string machineCode)
        {
            // Any refusal from the check becomes false; only after it passes is the room marked
            // opened and bound to this machine.
            try { CheckCanOpenExam(examRoomId, userId, machineCode); }
            catch (ApplicationException) { return false; }
            rooms.Update(new ExamRoom { Id = examRoomId, Opened = true, MachineCode = machineCode });
            return true;
        }

        /// <summary>中心记下考点报来的考试包（down）或结果包的传输状态</summary>
        public void MarkTransfer(int examId, int roomId, int userId, bool down, Enum_TransState state)
        {
            // Requests from non-managers are ignored without an error.
            if (!Manages(examId, userId)) return;
            foreach (var p in dal.Retrieve(new { ExamID = examId, ExamRoomID = roomId }))
                dal.Update(down ? new Package { Id = p.Id, DownloadState = state } : new Package { Id = p.Id, UploadState = state });
        }

        public Package RetrievePackageByExamRoomID(int examRoomId)
        {
            return dal.Retrieve(new { ExamRoomID = examRoomId }).FirstOrDefault();
        }

        public IList<Package> GetAllPackages()
        {
            return dal.Retrieve(null);
        }

        public void Create(Package package)
        {
            package.Id = dal.Create(package);
        }

        public void Update(Package package)
        {
            dal.Update(package);
        }

        /// <summary>考点一侧：setByRoom 时写考场考试包的下载状态，否则写考试结果包的上传状态</summary>
        public void SetState(int examId = 0, Enum_TransState state = Enum_TransState.未传输, bool setByRoom = false, int? examRoomId = null)
        {
            // With setByRoom, the room's packages get the download state; otherwise every package
            // of the exam gets the upload state.
            foreach (var p in setByRoom ? dal.Retrieve(new { ExamRoomID = examRoomId }) : dal.Retrieve(new { ExamID = examId }))
                dal.Update(setByRoom ? new Package { Id = p.Id, DownloadState = state } : new Package { Id = p.Id, UploadState = state });
        }
    }
}
