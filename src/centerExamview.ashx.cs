/*
 * Handles JSON requests from the exam pages, picking an action from the "method" request value and
 * forwarding most work to a center server through the generated CenterServiceSoapClient. Each
 * request first aims that client at this site's own centerService.asmx on localhost or at the
 * configured center address. It logs in again when the stored UserState.CenterServiceID is missing
 * or no longer alive. The private methods then use the same client and service id to query exam
 * data, start package transfers through FileTransfer.FileTrans, report their progress, import
 * downloaded packages and stream exported spreadsheets. Errors surface as small JSON objects:
 * either a BasicResult with ok false, or a result field the page checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using Newtonsoft.Json;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.BLL.OtherComponents;
using BELDARIO.Exam.Enum;
using DataAdapter;
using BELDARIO.Exam.Model.Entity;
using System.IO;
using System.Data.Common;
using System.Web.Configuration;
using System.ServiceModel;

namespace Web
{
    /// <summary>
    /// IRequiresSessionState gives the handler read-write session access, which the downloadStatus
    /// entry written by Download relies on.
    /// </summary>
    public class centerExamview : IHttpHandler, IRequiresSessionState
    {
        #region Json-Class
        /// <summary>
        /// Shape of the JSON answer from Login: result is "no", "ok" or "-redirect", and msg
        /// carries the error text or the redirect address.
        /// </summary>
        [Serializable]
        class LoginResult
        {
            [DataMember]
            public string result;
            [DataMember]
            public string msg;
        }
        #endregion

        /// <summary>
        /// Set anew on every request by ProcessRequest, and replaced by Login when a remote address
        /// is typed; all the private methods call through it.
        /// </summary>
        private centerService.CenterServiceSoapClient center;

        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/json";
            string strJson = "";
            Object Json = null; ;
            bool LocalMode;
            string action = context.Request["method"];
            // The three actions that still use the remote center address in 本校考试 mode and trigger
            // a re-login there.
            string[] actions = new string[] { "upload", "checkCanOpenExam","ensureOpenExam" };
            try
            {
                // Local path: the 专用版 build, or 本校考试 mode for any action outside the list. In this
                // case the client talks to this same site through localhost on the request's port.
                if (SystemInfo.Version == SystemInfo.VersionType.专用版 ||
                    (SystemInfo.SchoolMode == SystemInfo.SchoolExamMode.本校考试 && !actions.Contains(action)
                        ))  //专用版 或 本校考试的考试中心专线
                {
                    string baseUrl = "http://" + "localhost" + ":" + HttpContext.Current.Request.Url.Port;
                    baseUrl += "/centerService.asmx";
                    center = new centerService.CenterServiceSoapClient("CenterServiceSoap", baseUrl);
                    {
                        // Logs in again when there is no service id or the center no longer knows
                        // it, using the stored user name and password with local set to true. If
                        // the user cannot be found, the old id is kept.
                        if (string.IsNullOrEmpty(UserState.CenterServiceID) || !center.CheckAlive(UserState.CenterServiceID))
                        {
                            BELDARIO.Exam.Model.Entity.UserInfo user;
                            (new UserBLL()).Retrieve(UserState.ID, out user);
                            if (user != null)
                                UserState.CenterServiceID = center.Login(user.UserName, user.Password, true, VersionHelper.Current);
                        }
                    }
                    LocalMode = true;
                }
                else
                {
                    // Remote path: the center address comes from configuration, and a re-login
                    // happens only for the three listed actions; other actions keep whatever
                    // service id the session holds.
                    center = new centerService.CenterServiceSoapClient("CenterServiceSoap", SystemInfo.CenterServerIPAddress);
                    {
                        if (actions.Contains(action))
                        {
                            BELDARIO.Exam.Model.Entity.UserInfo user;
                            (new UserBLL()).Retrieve(UserState.ID, out user);
                            if (string.IsNullOrEmpty(UserState.CenterServiceID) || !center.CheckAlive(UserState.CenterServiceID))
                            {
                                UserState.CenterServiceID = center.Login(user.UserName, user.Password, false, VersionHelper.Current);
                            }
                        }
                    }
                    LocalMode = false;
                }

                // Every action except login needs a valid session and a service id that the center
                // still accepts, which costs one CheckAlive call per request. Otherwise the page
                // is told to log in.
                if (action == "login" ||( UserState.IsValid && center.CheckAlive(UserState.CenterServiceID)))
                {
                    // Number parameters go through Convert.ToInt32, so a missing one becomes 0.
                    // long.Parse and a missing keep value throw instead, and that error ends in
                    // the generic catch below. An unknown method leaves strJson empty, so nothing
                    // is written.
                    switch (action)
                    {
                        case "getcenterinfo":
                            strJson = GetCenterInfo(Convert.ToInt32(context.Request["examid"]));
                            break;
                        case "login":
                            strJson = Login(context.Request["username"], context.Request["password"], context.Request["centerUrl"], LocalMode);
                            break;
                        case "download":
                            strJson = Download(Convert.ToInt32(context.Request["examid"]), Convert.ToInt32(context.Request["roomid"]), context, long.Parse(context.Request["totalSize"]));
                            break;
                        case "import":
                            strJson = Import(context.Request["filename"], Convert.ToInt32(context.Request["examid"]),context.Request["packageName"]);
                            break;
                        case "ExportResultPackage":
                            strJson = ExportResultPackage(Convert.ToInt32(context.Request["examid"]));
                            break;
                        case "upload":
                            strJson = UploadResultPackage(Convert.ToInt32(context.Request["examid"]));
                            break;
                        case "checkDownload":
                            strJson = CheckFileExist(Convert.ToInt32(context.Request["examid"]), Convert.ToInt32(context.Request["roomid"]), context, Convert.ToInt32( context.Request["totalSize"]),bool.Parse(context.Request["keep"].ToString()));
                            break;
                        case "checkResultPackage":
                            strJson = CheckResultpackage(Convert.ToInt32(context.Request["examid"]), bool.Parse(context.Request["keep"].ToString()));
                            break;
                        case "downLoadAccount":
                            strJson = DownLoadAccount(Convert.ToInt32(context.Request["examid"]),Convert.ToInt32(context.Request["roomid"]),Convert.ToBoolean(context.Request["isStudent"]), context);
                            break;
                        case "downloadExamCenterExamInfo":
                            strJson = downloadExamCenterExamInfo(Convert.ToInt32(context.Request["examCenterId"]), context);
                            break;
                        case "checkCanOpenExam":
                            strJson = CheckCanOpenExam(Convert.ToInt32( context.Request["roomid"]));
                            break;
                        case "ensureOpenExam":
                            strJson = EnsureOpenExam(Convert.ToInt32(context.Request["roomid"]));
                            break;
                    }
                    if (Json != null)
                    {
                        context.Response.Write(Json);
                    }
                    else if (strJson != "")
                    {
                        // An empty strJson is also what the file-streaming actions return, because
                        // they have already written the file to the response.
                        context.Response.Write(strJson);
                    }
                }
                else
                {
                    context.Response.Write("{\"result\":\"login\"}");
                }
            }
            catch (EndpointNotFoundException ex)
            {
                // The center could not be reached, so the answer is ok false with no message.
                BasicResult jsonObj = new BasicResult();
                jsonObj.ok = false;
                context.Response.Write(JsonProvider.ToJsonString(jsonObj));
            }
            catch (Exception ex)
            {
                // Any other failure, including bad request values, is returned with its exception
                // message.
                BasicResult<object> jsonObj = new BasicResult<object>();
                jsonObj.ok = false;
                jsonObj.msg = ex.Message;
                context.Response.Write(JsonProvider.ToJsonString(jsonObj));
            }
        }

        /// <summary>
        /// Returning false means a new handler object serves each request, so the center field is
        /// never shared between requests.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

        #region 私有方法
        /// <summary>
        /// Stores the returned id in UserState.CenterServiceID even when it is an error string. In
        /// local mode the client built in ProcessRequest is used as it is; otherwise a new client
        /// is aimed at the typed address.
        /// </summary>
        private string Login(string userName, string psw,string centerUrl, bool local)
        {
            string strResult = "";
            LoginResult result = new LoginResult() { result = "no" };

            try
            {
                string iP = null, port = null, centerAddress = SystemInfo.CenterServerIPAddress;
                if (!local)
                {
                    if (string.IsNullOrWhiteSpace(centerUrl))
                    {
                        throw new ApplicationException("请填写中心服务器地址");
                    }
                    // centerUrl has the form host or host:port. "center:8080" gives iP "center"
                    // and port "8080"; "center" alone gives port "80".
                    string[] cs = centerUrl.Split(':');
                    iP = cs[0];
                    port = cs.Length == 1 ? "80" : cs[1];
                    centerAddress = "http://" + iP + ":" + port + "/centerService.asmx";
                    center = new centerService.CenterServiceSoapClient("CenterServiceSoap", centerAddress);
                }
                // The password goes through Security.MD5.Encrypt before it is sent. The answer
                // follows the service's convention: an instance id, or text starting with "-".
                string serviceId = center.Login(userName, BELDARIO.Exam.BLL.Security.MD5.Encrypt(psw), local, VersionHelper.Current);
                UserState.CenterServiceID = serviceId;
                strResult = serviceId;
                if (!strResult.StartsWith("-"))
                {
                    // The address typed becomes the site's center only once that center has taken the login.
                    if (!local && centerAddress != SystemInfo.CenterServerIPAddress)
                    {
                        SystemBiz.ChangeMode(
                            SystemInfo.SchoolExamMode.级联考试服务器,
                        iP, port);
                    }
                    // After a successful login, the session holds userName with id -1 and the
                    // fixed values shown.
                    UserState.Set(userName, -1, string.Empty, "RandAccount", Enum_Sex.男, "", "", "");
                    result.result = "ok";
                }
                else
                {
                    // A wrong-location answer becomes a redirect. The center address is
                    // lower-cased so the "/centerservice.asmx" suffix matches whatever its case,
                    // and that suffix is replaced with "/t". Any other error drops its leading
                    // "-", and a bare "-" becomes "出错".
                    if (strResult.StartsWith("-locationError"))
                    {
                        result.result = "-redirect";
                        result.msg = centerAddress.ToLower().Replace("/centerservice.asmx", "/t");
                    }
                    else
                        result.msg = strResult.Length > 1 ? strResult.Substring(1) : "出错";
                }
            }
            catch (EndpointNotFoundException)
            {
                // An unreachable center gets a fixed message asking the user to check the network
                // connection or the configured address.
                strResult = "无法连接中心服务器。\n请检查是否连接外网或中心服务器地址是否配置错误";
                result.msg = strResult;
            }
            catch (Exception e)
            {
                strResult =e .Message  ;
                result.msg = strResult ;
            }
            return JsonProvider.ToJsonString(result);
        }

        /// <summary>
        /// Returns the center's JSON unchanged, or "-login" if the center does not know the service
        /// id.
        /// </summary>
        private string GetCenterInfo(int examID)
        {
            return center.GetExamCenterInfo(examID, UserState.CenterServiceID);
        }

        /// <summary>
        /// Reports download progress for one room's package, combining the local package record
        /// with live FileTrans figures, and stops the transfer unless keep is true.
        /// </summary>
        private string CheckFileExist(int examId, int roomId, HttpContext context, int totalSize, bool keep)
        {
            PackageState state = new PackageState();
            // The name examId-roomId.beldario is the key FileTrans uses for this transfer. Slashes
            // are turned into backslashes so that LastIndexOf('\\') finds the name.
            string path = HttpContext.Current.Server.MapPath("~/packages/exam") + "/" + examId + "-" + roomId + ".beldario";
            path = path.Replace('/', '\\');
            string fileName = path.Substring(path.LastIndexOf('\\') + 1);
            Package package = PackageBLL.GetInstance.RetrievePackageByExamRoomID(roomId);
            // A missing package record counts as 未传输.
            Enum_TransState downLoadState = package == null ? Enum_TransState.未传输 : package.DownloadState.GetValueOrDefault(Enum_TransState.未传输);
            if (downLoadState == Enum_TransState.传输中 || downLoadState == Enum_TransState.已传输)
            {
                long total = 0;
                state.percentage = "0";
                if (downLoadState == Enum_TransState.传输中)
                {
                    // total is always 0, so live figures are read only when the caller passed a
                    // nonzero totalSize.
                    if (totalSize != total)
                    {
                        state.percentage = (FileTransfer.FileTrans.GetTransmissionProgress(fileName)).ToString();
                        state.speed = FileTransfer.FileTrans.GetTransmissionSpeed(fileName);
                        state.leftTime = (long)(FileTransfer.FileTrans.GetLeftTransmissionTime(fileName)).TotalSeconds;
                        state.bufferSize = FileTransfer.FileTrans.GetCurrentBufferSize(fileName);
                        state.fileName = fileName;
                    }
                    // With keep false, the running transfer is stopped right after its figures are
                    // read.
                    if (!keep)
                    {
                        FileTransfer.FileTrans.Stop(fileName);
                    }
                }
            }
            state.size = totalSize;
            state.download = downLoadState.ToDescription();
            state.msg = EnumDescription.ToDescription(downLoadState);
            return JsonProvider.ToJsonString(state);
        }

        private string Download(int examid, int roomID, HttpContext context, long totalSize)
        {
            string hashCode = string.Empty;
            // Stays "no" when the center returns an empty id.
            string strResult = "{\"result\":\"no\"}";
            // Asks the center to open a download transfer. hashCode comes back through ref and is
            // handed to DownLoadExamPackage together with the expected total size.
            string serverId = center.Initialize(examid, roomID, true,ref hashCode, UserState.CenterServiceID);
            if (!string.IsNullOrEmpty(serverId))
            {
                // A first character other than '-' means serverId is a transfer id. FileTrans uses
                // it with the same center address the client used.
                if (serverId[0] != '-')
                {
                    FileTransfer.FileTrans trans = new FileTransfer.FileTrans(serverId, center.Endpoint.Address.Uri.ToString());
                    string path = HttpContext.Current.Server.MapPath("~/packages/exam") + "/" + examid;
                    // The file is saved as packages/exam/<examid>/<examid>-<roomid>.beldario, for
                    // example 12-3.beldario for exam 12, room 3.
                    string fileName = examid + "-" + roomID + ".beldario";
                    trans.DownLoadExamPackage(path + "/" + fileName, examid, roomID,UserState.CenterServiceID,totalSize,hashCode);
                    strResult = "{\"result\":\"ok\",\"filename\":\"" + fileName + "\"}";
                    context.Session["downloadStatus"] = Enum_TransState.传输中;
                }
                else
                {
                    // The center's error text follows the leading "-" and is placed in the JSON
                    // unchanged.
                    strResult = "{\"result\":\"no\",\"message\":\"" + serverId.Substring(1) + "\"}";
                }
            }
            return strResult;
        }

        /// <summary>
        /// Imports a downloaded package using the hash the center reports for packageName. On
        /// success it switches the session to the first room administrator returned.
        /// </summary>
        private string Import(string fileName, int examID,string packageName)
        {
            string hashCode = center.GetHashCode(packageName);
            BasicResult result = new BasicResult() { ok = false };
            string examDir = Path.GetFullPath(Path.Combine(HttpContext.Current.Server.MapPath("~/packages/exam"), examID.ToString()));
            // fileName is resolved against the exam folder and must stay strictly inside it. With
            // examDir ending in exam\12, "..\123\p.beldario" resolves into exam\123, which does
            // not start with "exam\12\" and is refused. Appending the separator is what keeps
            // folder 123 from passing as folder 12.
            string packagePath = Path.GetFullPath(Path.Combine(examDir, fileName ?? string.Empty));
            bool insideExamDir = packagePath.StartsWith(examDir.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
            if (insideExamDir && File.Exists(packagePath))
            {
                PackageMgr mgr = new PackageMgr(HttpContext.Current.Server.MapPath("~/packages/exam"), HttpContext.Current.Server.MapPath("~/DBBackup"));
                try
                {
                    mgr.ImportExamPackage(examID, fileName, hashCode);
                    IList<BigExamAdmin> d = (new BigExamAdminBLL()).RetrieveRoomAdmin() ;
                    // d[0] needs at least one room admin; an empty list throws, and the error is
                    // reported through result.msg.
                    UserState.Set(UserState.Name, d[0].UserID.Value, UserState.SN, "RandAccount", "2");
                    result.ok = true;
                }
                catch (Exception ex)
                {
                    result.msg = ex.Message;
                }
            }
            else
            {
                result.msg = "数据包文件不存在，请重新下载";
            }
            return JsonProvider.ToJsonString(result);
        }

        /// <summary>
        /// Builds the exam's result package under packages/result; any exception becomes ok false
        /// with its message.
        /// </summary>
        private string ExportResultPackage(int examID)
        {
            BasicResult result = new BasicResult();
            PackageMgr mgr = new PackageMgr(HttpContext.Current.Server.MapPath("~/packages/result"), "");
            try
            {
                mgr.ExportExamResultPakcageFile(examID);
                result.ok = true;
            }
            catch (Exception ex)
            {
                result.ok = false;
                result.msg = ex.Message;
            }
            return JsonProvider.ToJsonString(result);
        }

        /// <summary>
        /// Collects the generation state and upload state of the exam's result package for a
        /// polling page.
        /// </summary>
        private string CheckResultpackage(int examId, bool keep)
        {
            PackageBLL packageBll = new PackageBLL();
            PackageState state = new PackageState();
            state.generate = (packageBll.CheckResultPackage(examId, HttpContext.Current.Server.MapPath("~/packages/result")).ToString());
            Enum_TransState uploadState = packageBll.CheckUploadResultPackage(examId);
            state.upload = (uploadState.ToDescription());
            state.msg = uploadState.ToDescription();
            // The record is fetched with a null room id; a missing record throws on the next line
            // and ends in ProcessRequest's generic error.
            Package package = packageBll.RetrievePackageByExamIdAndExamRoomID(examId, null);
            string resultFileName = package.ExamResultPackageName + ".beldario";
            // Live upload figures are read only while the upload runs. If FileTrans has no data
            // for the file, the percentage falls back to "0".
            if (uploadState == Enum_TransState.Uploading)
            {
                try
                {
                    state.percentage = (FileTransfer.FileTrans.GetTransmissionProgress(resultFileName)).ToString();
                    state.speed = FileTransfer.FileTrans.GetTransmissionSpeed(resultFileName);
                    state.leftTime = (long)(FileTransfer.FileTrans.GetLeftTransmissionTime(resultFileName)).TotalSeconds;
                    state.bufferSize = FileTransfer.FileTrans.GetCurrentBufferSize(resultFileName);
                    state.fileName = resultFileName;
                }
                catch
                {
                    state.percentage = "0";
                }
                if (!keep)
                {
                    FileTransfer.FileTrans.Stop(resultFileName);
                }
            }
            // The generation state decides the final percentage. A generated package reports its
            // size and keeps any upload percentage. 生成中 or 生成失败 overwrite it with generation
            // progress, and any other state reports "100".
            Enum_DataPackageState packageState = package.GenerateState.GetValueOrDefault(Enum_DataPackageState.未生成);
            if (packageState == Enum_DataPackageState.已生成)
            {
                state.size = package.ResultPackageSize.GetValueOrDefault();
            }
            else if (packageState == Enum_DataPackageState.生成中 || packageState == Enum_DataPackageState.生成失败)
            {
                
                state.percentage = PackageMgr.GetGenerateProgress(examId).ToString();
            }
            else
            {
                state.percentage = "100";
            }
            return JsonProvider.ToJsonString(state);
        }

        /// <summary>
        /// Starts uploading the exam's result package for the room recorded in the package.
        /// </summary>
        private string UploadResultPackage( int examid)
        {
            PackageBLL packageBll = new PackageBLL();
            var package = packageBll.RetrievePackageByExamIdAndExamRoomID(examid, null);
            var roomid = package.ExamRoomID.Value;
            var packageName = package.ExamResultPackageName + ".beldario";
            var hashCode = package.ExamResultPackageHashCode;
            // The upload is flagged as a recovery when the previous one ended 异常 or 中止; the flag
            // goes to UploadExamPackage.
            var recover = package.UploadState == Enum_TransState.异常 || package.UploadState == Enum_TransState.中止;
            DataToPage data = new DataToPage() { result = false };
            // The stored package hash is passed to the center's upload check.
            string serverId = center.Initialize(examid, roomid, false, ref hashCode, UserState.CenterServiceID);
            if (!string.IsNullOrEmpty(serverId))
            {
                if (serverId[0] != '-')
                {
                    FileTransfer.FileTrans trans = new FileTransfer.FileTrans(serverId, center.Endpoint.Address.Uri.ToString());
                    // The state is set to 等待传输 before the transfer starts, so a status poll sees
                    // the upload waiting.
                    packageBll.SetState(examid, Enum_TransState.等待传输, false, null);
                    trans.UploadExamPackage(examid, HttpContext.Current.Server.MapPath("~/packages/result") + "/" + examid + "/" + packageName, roomid, hashCode, UserState.CenterServiceID, recover);
                    data.result = true;
                }
                else
                {
                    data.result = false;
                    data.message = serverId.Substring(1);
                }
            }
            return JsonProvider.ToJsonString(data);
        }

        /// <summary>
        /// Streams the first exported spreadsheet as an attachment: the room administrator export,
        /// or with isStudnet the student export for the room.
        /// </summary>
        private string DownLoadAccount(int examid,int roomid,bool isStudnet,HttpContext context)
        {
            List<string> files = new List<string>();
            string name;
            if (!isStudnet)
            {
                files = (new ExamBLL(UserState.ID).ExportExamRoomAdminInfo(roomid, HttpContext.Current.Server.MapPath("~/temp"))).ToList();
                name = "考场管理员及监考账号.xls";
            }
            else
            {
                 name = "考生分配信息.xls";
                 files = (new StudentUserBLL(UserState.ID ).ExportExamStudent(examid, HttpContext.Current.Server.MapPath("~/temp"), true, null, roomid,ExportExcel.FileExtensionName.Excel2003)).ToList();
            }
            if (files.Count > 0)
            {
                context.Response.ContentType = "application/octet-stream";
                // The file name is URL-encoded as UTF-8 so that a non-ASCII name survives the
                // header.
                context.Response.AddHeader("Content-Disposition", "attachment;filename=" + HttpUtility.UrlEncode(name, System.Text.Encoding.UTF8));
                context.Response.WriteFile(files[0]);
            }
            // Returns an empty string so ProcessRequest writes nothing after the file.
            return "";
        }

        private string downloadExamCenterExamInfo(int examCenterId, HttpContext context)
        {
            string path = (new ExamBLL()).ExportAllExamRoomAdminAndStudentsInfoByExamCenterId(
          examCenterId, HttpContext.Current.Server.MapPath("~/temp"), true, true);
            // Separators are normalised to '/' so the text after the last one is the file name
            // used in the header.
            path = path.Replace("\\", "/");
            string name = path.Substring(path.LastIndexOf('/') + 1);
            context.Response.ContentType = "application/octet-stream";
            context.Response.AddHeader("Content-Disposition", "attachment;filename=" + HttpUtility.UrlEncode(name, System.Text.Encoding.UTF8));
            context.Response.WriteFile(path);
            return "";
        }

        private string CheckCanOpenExam(int examRoomId)
        {
            string result;
            // The center answers with an empty string when the room can be opened and with the
            // reason otherwise; the reason is put into msg. This machine's code is sent with the
            // request.
            string err = center.CheckCanOpenExam(UserState.CenterServiceID, examRoomId, MachineCode.GetMachineCode());
            if (
                string.IsNullOrWhiteSpace(err)
                )
            {
                result = "{\"result\":\"yes\"}";
            }
            else
            {
                result = "{\"result\":\"no\",\"msg\":\"" + err + "\"}";
            }
            return result;

        }


        /// <summary>
        /// Stays "no" unless the center confirms opening the room for this machine's code.
        /// </summary>
        private string EnsureOpenExam(int examRoomId)
        {
            string result =  "{\"result\":\"no\"}";

            var localMcc = MachineCode.GetMachineCode();
            
            if (center.EnsureOpenExam(UserState.CenterServiceID, examRoomId, localMcc))
            {
                result = "{\"result\":\"yes\"}";
            }
            return result;

        }


        #endregion
    }
}
