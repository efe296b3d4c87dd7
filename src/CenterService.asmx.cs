/*
 * Exposes SOAP web methods through which a client logs in to the central exam server, checks
 * whether an exam room may be opened, and moves exam and result packages chunk by chunk. Login
 * stores a CenterServiceInstance in a static synchronized Hashtable under a new GUID string. Every
 * later call passes that GUID back as its instance argument, and GetInstance maps it to a user ID.
 * An unknown instance yields "-login" or false, or is passed to CustomSoapException. Transfers use
 * a second identifier: Initialize creates a BufferedFileTranInstance and returns its Id, which the
 * chunk, reupload, completion and removal methods look up instead. Most failures come back as
 * strings starting with "-", which callers test for.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.Services;
using System.Web.Security;
using BELDARIO.Exam.Model;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Enum;
using DataAdapter;
using System.Web.UI;
using System.Net.NetworkInformation;
using System.Runtime.Serialization.Json;
using Newtonsoft.Json;
using System.Web.SessionState;
using System.Web.Configuration;
using BELDARIO.Exam.BLL.OtherComponents;

namespace Web
{
    /// <summary>
    /// CenterService 的摘要说明
    /// </summary>
    [WebService(Namespace = "http://exam.beldario.com.cn/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class CenterService : System.Web.Services.WebService
    {
        /// <summary>
        /// Shared by every request in the process, since ASMX builds a new service object for each
        /// call, and keyed by the GUID string Login returns. Hashtable.Synchronized makes adds from
        /// concurrent logins thread-safe.
        /// </summary>
        private static Hashtable instanceContainer = Hashtable.Synchronized(new Hashtable());
        /// <summary>
        /// Holds what a login instance records: the user it was issued for and when it was issued.
        /// </summary>
        class CenterServiceInstance
        {
            public DateTime loginTime { get; set; }
            public int UserID { get; set; }
        }


        /// <summary>
        /// 检查用户服务实例示例是否存在
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        private CenterServiceInstance GetInstance(string instance)
        {
            // The Hashtable indexer returns null for a missing key instead of throwing, so an
            // unknown instance simply maps to null.
            var ws = instanceContainer[instance];
            if (ws != null)
                return (CenterServiceInstance)ws;
            else
                return null;
        }

        /// <summary>
        /// 用户登录指定Service示例
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        public string Login(string userName, string password,bool local=false,string version="")
        {
            // Returns a new instance GUID on success. Every other outcome is a string starting
            // with "-": "-" plus the enum description for a refused login, "-locationError-" plus
            // the message for a wrong login location, or "-" plus any exception message, including
            // the forced-update messages below.
            var userBll = new UserBLL();
            BELDARIO.Exam.Model.Entity.UserInfo user=default(BELDARIO.Exam.Model.Entity.UserInfo);
            string errMessage = "";

            string serviceId = "";

            string result = "";

            try
            {
                // When a forced client version is configured, the caller must supply a version
                // that is at least that version; an empty setting turns the check off.
                string ver = SystemSettingsBLL.GetVolatileValue(SystemSettingsBLL.Enum_Key.专线客户端版本强制更新, false);
                if (!string.IsNullOrWhiteSpace(ver))
                {
                    if (string.IsNullOrWhiteSpace(version))
                    {
                        throw new ApplicationException("请先更新至" + ver + "后再试");
                    }
                    // The comparison goes component by component. With a required "2.1" and a
                    // client "2.0.5", 2.1 > 2.0.5, so the login is refused. A client version that
                    // Version.Parse cannot read throws and comes back through the generic catch.
                    if (Version.Parse(ver) > Version.Parse(version))
                    {
                        throw new ApplicationException("请先更新至" + ver + "后再试");
                    }

                }

                // Passes the caller's IP, the site root path and the local flag on to the login
                // logic.
                Enum_Result r = userBll.Login(userName, password, out user, UserState.IP, out serviceId,
                       out  errMessage, HttpContext.Current.Server.MapPath("~/"), "", false, local);

            
                // Only these three results count as logged in; any other value falls to the else
                // branch and is returned as text.
                if (r == Enum_Result.成功登录_存在班级 || r == Enum_Result.成功登录_当前无班级||
                    r== Enum_Result.开始密码)
                {
                    // The client must send this GUID string as instance on every later call.
                    // user.Id is read with .Value, so these results are expected to come with a
                    // user whose Id is set.
                    string instanceID = Guid.NewGuid().ToString();
                    instanceContainer.Add(instanceID, new CenterServiceInstance() { UserID = user .Id .Value ,loginTime =DateTime.Now });
                    return instanceID;

                }
                else
                {
                    // A refusal carries the enum's description text after the leading "-".
                    result =   "-" + EnumDescription.ToDescription(r);

                }
            }
            catch(LoginLocationWrongException e)
            {
                // This case gets its own prefix so the calling handler can tell a wrong location
                // apart and redirect. It must come before the general Exception clause, because
                // catch clauses are tried in order.
                result = "-locationError-"+e .Message ;

            }
            catch (Exception ex)
            {
                 result = "-"+ex.Message;
            }
            return result;


        }

        /// <summary>
        /// 检查 大考 中心服务器是否在线
        /// </summary>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        public bool CheckCenterOnline()
        {
            // Answers true unconditionally, so a caller learns that the center is reachable simply
            // because the call succeeds.
            return true;
        }

        /// <summary>
        /// 通过服务实例ID检查登录状态
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        public bool CheckAlive(string instance)
        {
            // Tests for null or empty first, because Hashtable's indexer throws
            // ArgumentNullException on a null key.
            return  (!string.IsNullOrEmpty(instance)) &&GetInstance(instance) != null;
        }

        /// <summary>
        /// 获取用户在考试中的考点信息
        /// </summary>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        public string GetExamCenterInfo(int examID, string instance)
        {
            // For a known instance, serializes the user's exam center record for this exam to
            // JSON.
            if (GetInstance(instance) == null) return "-login";
            (new ExamBLL()).RetrieveExamCenterInfoByUserID(examID  , GetInstance (instance ).UserID , out SchoolviewExamcenter list);

            return JsonProvider.ToJsonString(list);

        }


        /// <summary>
        /// 获取考试列表
        /// </summary>
        /// <param name="rowsPerPage"></param>
        /// <param name="pageNum"></param>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        public string GetExamInfo(string instance,int rowsPerPage, int pageNum)
        {
            // Paging values go straight to the BLL, which receives the user id both in its
            // constructor and as an argument.
            if (GetInstance(instance) == null) return "-login";
            var userId = GetInstance(instance).UserID;
            ExamBLL bll = new ExamBLL(userId);
            bll.RetrieveUserVisibleExamInfo(userId, rowsPerPage, pageNum, out var datalist);
            return JsonProvider.ToJsonString(datalist);

        }


        /// <summary>
        /// 获取数据包MD5hash 值
        /// </summary>
        /// <param name="packageName"></param>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        public string GetHashCode(string packageName)
        {

            // Needs no login instance; the hash of the named package comes from the PackageBLL
            // singleton.
            return PackageBLL.GetInstance.RetrieveHashCode(packageName, true);
        }


        /// <summary>
        /// 检查考试考场开考条件
        /// </summary>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        public string CheckCanOpenExam(
            string instance,int examRoomId,string machineCode
            )
        {
            // The BLL signals an unmet condition by throwing, and its message becomes the return
            // value. An empty string therefore means the room may be opened, and "-login" means
            // the instance is unknown.
            if (GetInstance(instance) == null) return "-login";
            var userId = GetInstance(instance).UserID;
            string er = "";
            try
            {
               PackageBLL. GetInstance.CheckCanOpenExam(examRoomId, userId,machineCode);
            }
            catch(Exception e)
            {
                er = e.Message; 
            }
            return er;

        }

        /// <summary>
        /// 确认开考
        /// </summary>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        public bool EnsureOpenExam(
            string instance, int examRoomId, string machineCode
            )
        {
            // Returns false for an unknown instance. Otherwise it returns the BLL's answer for
            // this room, user and machine code.
            if (GetInstance(instance) == null) return false;
            var userId = GetInstance(instance).UserID;
            return PackageBLL.GetInstance.EnsureOpenExam(examRoomId, userId,machineCode);
           

        }



        /// <summary>
        /// 打上传、下载
        /// </summary>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        public string Initialize(int examID, int roomID, bool downLoad, ref string hashCode, string instance)
        {

            // Stays "-login" when the instance is not alive, so that is what the caller gets back
            // in that case.
            string strResult = "-login";
         


            string filePath = null;
            // Downloads read from packages/exam and uploads write to packages/result, each in a
            // subfolder named after the exam id.
            string downPath = HttpContext.Current.Server.MapPath(@"~/packages/exam");
            string uploadPath = HttpContext.Current.Server.MapPath(@"~/packages/result");
            if (  (CheckAlive(instance)) )
            {
                int userId = GetInstance(instance).UserID;
                var bll = new ExamBLL();
                if (downLoad)//下载文件
                {
                    // The check's text is prefixed with "-", so a BLL answer of "ok" becomes "-ok"
                    // and any other answer reaches the caller as a "-" error. hashCode is filled
                    // by the check here and returns to the caller through the ref parameter.
                    strResult = "-" + PackageBLL.GetInstance .CheckUserCanDownLoadPackage(examID, roomID, userId, downPath, out filePath, out hashCode);

                    if (strResult == "-ok")
                    {
                        // Example: exam 12 and a returned name "p" give
                        // packages/exam/12/p.beldario under the site root.
                        filePath = downPath + "/" + examID + "/" + filePath + ".beldario";
                        
                        // On success the caller receives the transfer instance Id, which has no
                        // leading "-", instead of the check text.
                        strResult = new BufferedFileTranInstance(filePath, downLoad, 0).Initialize().Id;
                    }
                }
                else//上传数据
                {
                    long curSize;
                    // Here hashCode travels the other way: the caller's value is handed to the
                    // check, and curSize is the size the check reports for the upload file.
                    strResult = "-" + PackageBLL.GetInstance.CheckUserCanUpLoadPackage(examID, roomID, userId,  hashCode, uploadPath, out filePath, out curSize);
                    if (strResult == "-ok")
                    {
                        filePath = uploadPath + "/" + examID + "/" + filePath + ".beldario";
                        
                        // The third constructor argument is curSize here, where the download
                        // branch passes 0.
                        strResult = new BufferedFileTranInstance(filePath, downLoad, curSize).Initialize().Id;
                    }
                }
            }
            return strResult;
        }
     

        /// <summary>
        /// 数据文件重传
        /// </summary>
        /// <param name="InstanceId"></param>
        [WebMethod(EnableSession = true)]
        public void ReUpload(string InstanceId)
        {
            // Resets the transfer's next offset, which is the value AppendChunk compares incoming
            // offsets against.
            BufferedFileTranInstance.GetInstanceById(InstanceId).ReSetNextOffset();
        }
        /// <summary>
        /// 上传数据
        /// </summary>
        /// <param name="InstanceId"></param>
        /// <param name="offset"></param>
        /// <param name="buffer"></param>
        [WebMethod(EnableSession = true)]
        public long   AppendChunk(string InstanceId, long offset, byte[] buffer)
        {
            // Answers with the instance's NextOffset after the call, so the client always learns
            // where to continue.
            long nextOffset = 0;


            BufferedFileTranInstance bx = BufferedFileTranInstance.GetInstanceById(InstanceId); ;
            if (bx != null)
            {
                // A chunk at any other offset is dropped. With NextOffset 4096 and a resent chunk
                // at 0, nothing is written and 4096 is returned, so a repeated chunk is not
                // written twice.
                if (offset == bx.NextOffset)
                {
                    bx.AppendChunk(buffer);
                    nextOffset = bx.NextOffset;
                }
                else
                {
                    nextOffset = bx.NextOffset;
                }
            }
            else
            {
                BufferedFileTranInstance.CustomSoapException("Instance Not Found", InstanceId);
            }
            return nextOffset;
        }
        /// <summary>
        /// 下载数据
        /// </summary>
        /// <param name="InstanceId"></param>
        /// <param name="offset"></param>
        /// <param name="bufferSize"></param>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        public byte[] DownLoadChunk(string InstanceId, long offset, int bufferSize)
        {
            byte[] res = null;
            BufferedFileTranInstance bx = BufferedFileTranInstance.GetInstanceById(InstanceId); ;
            if (bx != null)
            {
                // The offset is passed to the instance unchecked, so the client chooses the read
                // position.
                res = bx.DownloadChunk(offset, bufferSize);
            }
            else
            {
                BufferedFileTranInstance.CustomSoapException("Instance Not Found", InstanceId);
            }
            return res;
        }
        /// <summary>
        /// 移除实例
        /// </summary>
        /// <param name="InstanceId"></param>
        [WebMethod(EnableSession = true)]
        public void RemoveInstance(string InstanceId)
        {
            // An unknown Id is ignored, so removing the same instance twice does nothing the
            // second time.
            BufferedFileTranInstance bx = BufferedFileTranInstance.GetInstanceById(InstanceId); 
            if(bx !=null)
                bx.RemoveFromSession();
        }

        /// <summary>
        /// 标记考试的传输状态
        /// </summary>
        /// <param name="examid"></param>
        /// <param name="state"></param>
        [WebMethod(EnableSession = true)]
        public void MarkTransfer(int examid,int roomid,string instanceId ,bool down,Enum_TransState state )
        {
            // Needs a live login instance, because the state is recorded against that user for the
            // exam and room. The down flag selects the download or upload side.
            if (GetInstance(instanceId) == null) BufferedFileTranInstance.CustomSoapException("-login", instanceId);
            int userId = GetInstance(instanceId).UserID;
            PackageBLL.GetInstance.MarkTransfer(examid,roomid, userId,down, state);
        }

        /// <summary>
        /// 检查文件是否已上传完成
        /// </summary>
        /// <param name="InstanceId"></param>
        /// <param name="hashCode"></param>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        public bool CheckUploadComplete(string InstanceId, string hashCode)
        {
            // Looks up the transfer by its own Id, not by the login instance, and lets it check
            // the received file against the caller's hash.
            if (BufferedFileTranInstance.GetInstanceById(InstanceId) == null) BufferedFileTranInstance.CustomSoapException("Instance Not Found", InstanceId);
            return BufferedFileTranInstance.GetInstanceById(InstanceId).CheckUploadCompletely(hashCode);
        }
    }
}
