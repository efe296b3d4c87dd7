/*
 * Serves the exam system's browser client as an ASMX script service returning JSON. It covers
 * teacher and student login and logout, start-up session info, passwords, user, teacher and
 * student lists, roles and permissions, organization, school, campus, area and grade trees,
 * classes, profile resumes and code dictionaries. Login puts the user into UserState, and almost
 * every other method reads it back. Those methods first check UserState.IsValid and usually
 * AuthorizationBLL.Authenticate for 系统管理, then build filter or entity objects, call a BLL obtained
 * through Service<T>.Load() or constructed directly, and map the results to DataAdapter shapes.
 * Several getters emit composite "id:name" strings that the matching savers split on ':' to
 * recover the id, so both sides must keep that format.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Policy;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.Script.Services;
using System.Web.Security;
using System.Web.Services;
using System.Web.SessionState;
using System.Web.UI;
using DataAdapter;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.BLL.OtherComponents;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using System.Threading;
using System.Collections;
using System.Linq;
using System.Transactions;
using System.Configuration;
using Web.Utility;

namespace Web
{
    /// <summary>
    /// User 的摘要说明
    /// </summary>
    [WebService(Namespace = "http://exam.beldario.com.cn/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
     [System.Web.Script.Services.ScriptService]
    public class User : System.Web.Services.WebService, IRequiresSessionState
    {

        #region login/logout
        /// <summary>
        /// Hashes the input with MD5 through FormsAuthentication and lowercases the hex digest.
        /// Every teacher password sent to UserBLL goes through this helper: login, change, check
        /// and reset. Stored and compared hashes therefore share one lowercase form. SaveUserInfo
        /// repeats the same call inline instead of calling this helper, so any change to the
        /// hashing must be made in both places.
        /// </summary>
        private string md5(string input)
        {
            return FormsAuthentication.HashPasswordForStoringInConfigFile(input, "MD5").ToLower();
        }

        /// <summary>
        /// 老师登录(包括各级管理员和一般老师)
        /// </summary>
        /// <param name="name"></param>
        /// <param name="password"></param>
        /// <param name="mode">login方式login/restore</param>
        /// <returns>BasicResult</returns>
        [WebMethod(EnableSession = true, Description = "老师登录")]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json, XmlSerializeString = false), Authorization("ok")]
        public BasicResult TeacherLogin(string name, string password, string mode)
        {
            // Authenticates a teacher or administrator through UserBLL.Login and, on 成功, fills the
            // session through UserState.Set. Every other result leaves ok false as initialised and
            // maps the Enum_Result to a message. mode is passed to Login only as the boolean mode
            // == "restore", and the last argument is always true. Any exception goes to the single
            // catch and becomes msg. That includes a failed org lookup during session setup, after
            // Login has already succeeded.
            BELDARIO.Exam.Model.Entity.UserInfo userInfo;
            BasicResult res = new BasicResult(){ok=false};
            string loginBrowerID = "";
            string loginIP = "";
            string ip = UserState.IP;
            if(ip=="::1")
            {
              ip = "127.0.0.1";
            }
            try
            {

                // The password is hashed before the call, and the site root path and this
                // request's browser id go along. loginBrowerID and loginIP come back describing
                // the session that already holds the account or browser. They are read only in the
                // two already-logged-in branches below.
                Enum_Result r = Service<UserBLL>.Load().Login(name, md5(password), out userInfo,
                     ip, out loginBrowerID,out loginIP, Server.MapPath("~/"), Context.Request.Browser.Id, mode == "restore", true);

                switch (r)
                {
                    case Enum_Result.成功:
                        // Session setup has three shapes. In the 重庆 version outside 本校考试, the
                        // overload that takes RandomType is used with the user id. Otherwise
                        // ordinary users get the eight-argument overload with their login name as
                        // the sixth argument. 学校管理员 and 年级组长 accounts get their org and parent-org
                        // names, and Group_ID is stored as the session id in place of the user id.
                        if(SystemInfo.Version==SystemInfo.VersionType.重庆 && SystemInfo.SchoolMode!=SystemInfo.SchoolExamMode.本校考试)
                        UserState.Set(userInfo.RealName, userInfo.Id.Value, userInfo.PersonNumber, userInfo.Type.Value.ToString(),userInfo.RandomType);
                        else
                        {
                        if (userInfo.Type.Value != Enum_UserType.学校管理员 && userInfo.Type.Value != Enum_UserType.年级组长)
                        {
                            UserState.Set(userInfo.RealName, userInfo.Id.Value, userInfo.PersonNumber, userInfo.Type.Value.ToString(), Enum_Sex.男, name, "", "");

                        }
                        else
                        {
                            // For these two account types the org is looked up by the login name
                            // itself, so the login name must match a ComGroup the BLL can find. A
                            // null org makes org.Name throw, and the login then reports that
                            // exception message. A null Parent_ID becomes 0 before the parent
                            // lookup, and a missing parent leaves parentOrgName empty.
                            ComGroup org = Service<ComGroupBLL>.Load().Retrieve(name);
                            int parentId = org.Parent_ID.GetValueOrDefault();
                            ComGroup parent = Service<ComGroupBLL>.Load().Retrieve(parentId);
                            string parentOrgName = string.Empty;
                            if (parent != null)
                            {
                                parentOrgName = parent.Name;
                            }
                            UserState.Set(userInfo.RealName, userInfo.Group_ID.Value, userInfo.PersonNumber, userInfo.Type.Value.ToString(), Enum_Sex.男, org.Name, parentOrgName, name);
                        }
                        }
                        // RandomType is written again after whichever branch ran, so the session
                        // holds it even where the chosen Set overload does not take it.
                        UserState.RandomType = userInfo.RandomType;
                        res.ok = true;
                        break;
                    // The plain failure results each map to one fixed message, and ok stays false.
                    case Enum_Result.失败:
                        res.msg = "登录失败";
                        break;
                    case Enum_Result.禁止登录:
                        res.msg = "禁止在此IP上登录";
                        break;
                    case Enum_Result.密码错误:
                        res.msg = "密码错误";
                        break;
                    case Enum_Result.用户不存在:
                        res.msg = "不存在的用户名";
                        break;
                    case Enum_Result.账户锁定:
                        res.msg = "帐户被锁定";
                        break;

                    case Enum_Result.用户已经登陆:
                        if (loginIP != "" && loginIP != ip)
                        {
                            if (loginIP == "127.0.0.1")
                            {
                                res.msg = "该账号已经在“当前服务器”上登录";
                            }
                            else
                            {
                                res.msg = "当前账号已经在IP为“" + loginIP + "”的机器上登录";
                            }
                        }
                        else if (loginIP == ip && Context.Request.Browser.Id != loginBrowerID)
                        {
                            res.msg = "当前账号已经在本机的“" + GetBrowserName(loginBrowerID) + "”浏览器上登录";
                        }
                        else
                        {
                            res.msg = "当前账号已经在其他地方登录";
                        }




                        break;
                    // Handles the mirror case, where this browser already holds a different
                    // account. Only a non-empty stored IP equal to this request's IP with a
                    // different stored browser id produces the named-browser message; everything
                    // else gets the generic client message.
                    case Enum_Result.浏览器已经登陆:
                        if (loginIP != "" && loginIP == ip && Context.Request.Browser.Id != loginBrowerID)
                        {
                            res.msg = "本机的“" + GetBrowserName(loginBrowerID) + "”浏览器已经有其他账号登录";
                        }
                        else
                        {
                            res.msg = "当前客户端已经有其他账户登录";
                        }
                        break;
                    // 加密成功 and 未知错误 fall through with no message, so the client receives ok false
                    // with a null msg.
                    case Enum_Result.加密成功:
                        break;
                    case Enum_Result.未知错误:
                        break;
                    case Enum_Result.加密不成功:
                        res.msg = "产品未授权，加密狗未连接或无效，请与系统管理员联系";
                        break;
                    default:
                        break;
                }

            }
            catch (Exception ex)
            {
                res.msg = ex.Message;
            }

            return res;
        }

        /// <summary>
        /// 学生登录
        /// </summary>
        /// <param name="name"></param>
        /// <param name="password"></param>
        /// <param name="idCard">身份证登录可传null</param>
        /// <returns></returns>
        [WebMethod(EnableSession = true, Description = "学生登录")]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json, XmlSerializeString = false)]
        public object StudentLogin(string name, string password,string idCard=null)
        {
            // Logs a student in with name and password, or with idCard alone when idCard is
            // non-null. StudentUserBLL returns a list of ids whose first element is passed as the
            // exam id argument of the ExamStudent lookup. The student found there supplies the
            // session values. Results other than 成功 and 用户名或密码错误 leave ok false with no message.
            // An empty ids list or a null ExamStudent throws, and its message comes back through
            // the catch.
            BasicResult<IEnumerable<int>> res = new BasicResult<IEnumerable<int>>() { ok = false };
            StudentUserBLL bll = new StudentUserBLL();
            try
            {
               
                IEnumerable<int> ids;
                Enum_Result r;
                if (idCard == null)
                    r = bll.Login(name, password, out ids);
                else
                    r = bll.Login(idCard, out ids);
                switch (r)
                {
                    case Enum_Result.成功:
                        string testName = name;
                        // In the 重庆 version under 本校考试, the lookup uses the password argument
                        // instead of name as the test card name.
                        if (SystemInfo.Version == SystemInfo.VersionType.重庆 && SystemInfo.SchoolMode == SystemInfo.SchoolExamMode.本校考试)
                        {
                            testName = password;
                        }

                        //查找这个学生的详细信息
                        ExamStudent exStu;
                        // With a non-blank idCard the student is matched by idCard through the
                        // student-number lookup; otherwise the match is by test card name. Both
                        // lookups use ids.ElementAt(0).
                        if (!string.IsNullOrWhiteSpace(idCard))
                            exStu = Service<ExamStudentBLL>.Load().RetrieveStudentByExamIdAndStudentNumber(ids.ElementAt(0), idCard);
                        else
                            exStu = Service<ExamStudentBLL>.Load().RetrieveStudentByExamIdAndTestCardName(ids.ElementAt(0), testName);
                        //保存这个学生的登陆信息
                        UserState.Set(exStu.RealName, exStu.UserID.Value, exStu.StudentNum, Enum_UserType.学生.ToString(), exStu.Gender.GetValueOrDefault(Enum_Sex.男),
                    exStu.SchoolName, "", "");

                        // data carries every id the login matched, not only the first one used to
                        // fill the session.
                        res.data = ids;
                        res.ok = true;
                        break;
                    case Enum_Result.用户名或密码错误:
                        res.msg = "用户名或密码错误";
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                res.msg = ex.Message;
            }
            return res;
        }

        /// <summary>
        /// Turns a browser id into a display name by case-insensitive substring match, tested in
        /// the order ie, chrome, firefox. An id containing "ie" is returned uppercased, for example
        /// "ie8" becomes "IE8". Ids containing chrome or firefox map to fixed names, and anything
        /// else is returned unchanged. Because "ie" is tested first, any id containing those two
        /// letters takes that branch. A null id throws.
        /// </summary>
        private string GetBrowserName(string BrowserID)
        {
            if (BrowserID.ToLower().Contains("ie"))
            {
                return BrowserID.ToUpper();
            }
            else if (BrowserID.ToLower().Contains("chrome"))
            {
                return "Chrome";
            }
            else if (BrowserID.ToLower().Contains("firefox"))
            {
                return "火狐";
            }
            return BrowserID;
        }

        /// <summary>
        /// Releases the re-login record for the current UserState.ID and clears CenterServiceID.
        /// Only then does it clear and abandon the session, so the id is read while the session
        /// still holds it. No session check runs, and the result is always ok true.
        /// </summary>
        [WebMethod(EnableSession = true, Description = "用户注销")]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public BasicResult Logout()
        {
            ReLoginManager.Logout(UserState.ID);
            UserState.CenterServiceID = null;
            Session.Clear();
            Session.Abandon();
            return new BasicResult() { ok = true };
        }

        #endregion
        /// <summary>
        /// Shape of the object GetInfo returns to the script client. Its lowercase property names
        /// are the names that appear in the serialized result. It is a private struct used only by
        /// GetInfo.
        /// </summary>
        private struct login_info
        {
            public string realname
            {
                get;
                set;
            }
            public string remoteUrl
            {
                get;
                set;
            }
            public int id
            {
                get;
                set;
            }
            public int version
            {
                get;
                set;
            }
            public string mode
            {
                get;
                set;
            }
            public string school
            {
                get;
                set;
            }
            public string product
            {
                get;
                set;
            }
            public string userType
            {
                get;
                set;
            }
            public string randomType
            {
                get;
                set;
            }
            /// <summary>
            /// Computed in GetInfo: true for the two org-admin type strings, for holders of 系统管理,
            /// and in 重庆 外校联合考试 mode for sessions whose RandomType is "2".
            /// </summary>
            public bool deny
            {
                get;
                set;
            }
            public string examName { get; set; }

            /// <summary>
            /// Permission code string: 29 '0' characters for the two org-admin types, otherwise
            /// whatever UserRoleRangeBindInfosBLL.GetPermisionCode(true) returns. It is left unset
            /// for an invalid session.
            /// </summary>
            public string access
            {
                get;
                set;
            }
            /// <summary>
            /// Copied from UserState.Code in both the logged-in and the anonymous result.
            /// </summary>
            public string code
            {
                get;
                set;
            }

        }

        #region teacher-right-menu--通过登录帐户LoginName获取用户信息
        /// <summary>
        /// 获取用户本人的用户信息
        /// </summary>
        /// <returns>UserInfo</returns>
        [WebMethod(EnableSession = true)]
        [ScriptMethod]
        public object GetInfo()
        {
            // Builds the client's start-up info in two stages. version, mode, school, product and
            // examName are computed from SystemInfo and the session for every caller. An invalid
            // session then returns early with only those values; otherwise permissions and
            // identity are added. version is 0 only for the 普通 version and 1 for every other, and
            // mode stays empty outside 重庆.
            string mode = "";
            int version = SystemInfo.Version == SystemInfo.VersionType.普通 ? 0 : 1;
            string school = string.Empty;
            string product = SystemSettingsBLL.GetProductName();
            string examName = string.Empty;
            //获取版本,如果是重庆版则查询模式
            if (SystemInfo.Version == SystemInfo.VersionType.重庆)
            {
                // In 重庆, mode is the name of the school exam mode, and the school label depends on
                // it. 外校异地考试 shows a fixed label. 外校联合考试 takes the first exam center name and the
                // first exam name. Any other mode reads this school's name through
                // RetrieveSchoolName.
                mode = SystemInfo.SchoolMode.ToString();
                //查询登陆中心
                if (SystemInfo.SchoolMode == SystemInfo.SchoolExamMode.外校异地考试)//中心对接模式，显示中心名称
                {
                    school = "中心考试对接模式";
                }
                else if (SystemInfo.SchoolMode == SystemInfo.SchoolExamMode.外校联合考试)//联合模式，只取第一个中心名称
                {
                    // Only index 0 of each list is read. An empty center list or exam list leaves
                    // school or examName empty rather than failing.
                    IList<ExamCenter> center = Service<ExamCenterBLL>.Load().RetrieveAll().ToList();
                    if (center.Count > 0)
                    {
                        school = center[0].Name;
                    }
                    IList<Exams> list = Service<ExamBLL>.Load().RetrieveAll();
                    if (list.Count > 0)
                    {
                        examName = list[0].ExamName;
                    }
                }
                else//本校考试，获取本校名称
                {
                    Service<ComGroupBLL>.Load().RetrieveSchoolName(out school);
                }

            }
            else
            {
                //如果是学校管理员或者年级管理员，获取机构名称
                if (UserState.Type == Enum_UserType.学校管理员.ToString() || UserState.Type == Enum_UserType.年级组长.ToString())
                {
                    // Outside 重庆, school and grade administrators see 中心版 with their school name
                    // in the label. 年级组长 also get '>' and the parent org name, so SchoolName A and
                    // ParentOrgName B give 中心版（A>B). product is overwritten with the same label,
                    // while every other user gets plain 中心版 and product keeps the configured name.
                    var s = "中心版（" + UserState.SchoolName;
                     if(UserState.Type ==Enum_UserType.年级组长.ToString())
                     {
                       s=s+">"+UserState.ParentOrgName;
                     }
                     product = school = s+")";
                }
                else
                {
                    school = "中心版";
                }
            }

            UserRoleRangeBindInfosBLL bll = Service<UserRoleRangeBindInfosBLL>.Load();

            //没登录，为了初始化模块，给个空信息
            if (!UserState.IsValid)
            {
                return new login_info()
                {
                    version = version,
                    remoteUrl = !string.IsNullOrWhiteSpace(SystemInfo.CenterServerIPAddress) ? SystemInfo.CenterServerIPAddress.ToLower().Replace("http://", "").Replace("/centerservice.asmx", "") : "",
                    mode = mode,
                    school = school,
                    product = product,
                    userType = null,
                    examName = examName,
                    code = UserState.Code
                }.ToEntity();
            }

            //登陆成功，正常的初始化信息
            string strPermissionCode = string.Empty;
            bool deny;
            // The two org-admin types are recognised by their literal type strings. They get a
            // permission code of 29 '0' characters and deny true without asking the BLL.
            if (UserState.Type == "OrgnizationAdmin" || UserState.Type == "CompanyAdmin")
            {
                for (int i = 0; i < 29; i++)//权限码的位数是29位
                {
                    strPermissionCode += "0";
                }
                deny = true;
            }
            else
            {
                //获取用户权限码
                strPermissionCode = bll.GetPermisionCode(true);

                // For everyone else, deny is true when the user passes the 系统管理 check. It is also
                // true when the system runs the 重庆 version in 外校联合考试 mode and the session
                // RandomType is exactly "2".
                deny =
                    AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID) ||
                    (SystemInfo.Version == SystemInfo.VersionType.重庆 && SystemInfo.SchoolMode == SystemInfo.SchoolExamMode.外校联合考试 && UserState.RandomType == "2");
            }

            // The logged-in result is returned as the struct itself, not through ToEntity. On top
            // of the anonymous fields it adds access, realname, id, userType, deny and randomType,
            // all from the session.
            return new login_info()
            {
                access = strPermissionCode,
                remoteUrl = !string.IsNullOrWhiteSpace(SystemInfo.CenterServerIPAddress) ? SystemInfo.CenterServerIPAddress.ToLower().Replace("http://", "").Replace("/centerservice.asmx", "") : "",
                realname = UserState.Name,
                id = UserState.ID,
                version = version,
                mode = mode,
                school = school,
                product = product,
                examName = examName,
                userType = UserState.Type,
                deny = deny,
                randomType = UserState.RandomType,
                code = UserState.Code
            };
        }
        #endregion

        #region teacher-right-menu--修改登录账户密码  --新功能
        /// <summary>
        /// 修改密码
        /// </summary>
        /// <param name="passA">旧密码</param>
        /// <param name="passB">新密码</param>
        /// <returns>BasicResult</returns>
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object ChangePassword(string passA, string passB)
        {
            // Both passwords are hashed with md5 before they reach UserBLL. The two org-admin type
            // strings route to ChangeOrgAdminPassword and every other type to ChangePassword. A
            // BLL exception comes back as ok false carrying its message; otherwise the shared
            // BasicResult.OK is returned.
            if (!UserState.IsValid)
            {
                return DataAdapter.BasicResult.LoginTimeout.ToEntity();
            }
            try
            {
                if (UserState.Type == "CompanyAdmin" || UserState.Type == "OrgnizationAdmin")
                {
                    Service<UserBLL>.Load().ChangeOrgAdminPassword(md5(passA), md5(passB));
                }
                else
                {
                    Service<UserBLL>.Load().ChangePassword(md5(passA), md5(passB));
                }

                return BasicResult.OK;
            }
            catch (Exception ex)
            {
                return new BasicResult() { ok = false, msg = ex.Message };
            }
        }
        #endregion

        #region 暂时无统一规划
        /// <summary>
        /// 重置用户登录密码
        /// </summary>
        /// <param name="orgId"></param>
        /// <returns></returns>
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object ResetPassWord(int orgId)
        {
            // Requires a session and the 系统管理 right. It stores the hash of a fixed default for
            // orgId through UserBLL.ResetPassword and returns the unhashed value in data.
            if (!UserState.IsValid)
            {
                return DataAdapter.BasicResult.LoginTimeout.ToEntity();
            }
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID)) return DataAdapter.BasicResult.AccessDeny.ToEntity();
            try
            {
                //重置默认密码
                string pwd = "123456";
                Service<UserBLL>.Load().ResetPassword(orgId, md5(pwd));
                return new BasicResult<string>() { ok = true, data = pwd };

               
            }
            catch (Exception ex)
            {
                return new BasicResult() { ok = false, msg = ex.Message };
            }

        }
        #endregion

        #region teacher-right-menu--用户角色获取  --新功能
        /// <summary>
        /// 验证老师密码
        /// </summary>
        /// <param name="password">老师密码</param>
        /// <returns>BasicResult</returns>
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object CheckPassWord(string password)
        {
            // ok only says the check ran without an exception; the match itself is in data. A
            // wrong password therefore gives ok true with data false.
            if (!UserState.IsValid)
            {
                return DataAdapter.BasicResult.LoginTimeout.ToEntity();
            }
            try
            {
                bool successed = Service<UserBLL>.Load().CheckPassword(md5(password));
                return new BasicResult<bool>() { ok = true, data = successed };
            }
            catch (Exception ex)
            {
                return new BasicResult() { ok = false, msg = ex.Message };
            }
        }
        #endregion

        #region teacher-manage
        /// <summary>
        /// 获取老师列表
        /// </summary>
        /// <returns>UserInfo</returns>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json, XmlSerializeString = false)]
        public DataList GetUserList(int page, int limit, string query, int status, string searchtype, int type)
        {
            // Lists users page by page for holders of 系统管理. Two filters go to UserBLL.Retrieve. f
            // carries the search text, applied to both UserName_MM and RealName_MM. s carries
            // exact conditions: the user type when type is above -1, and UserName_NE "admin",
            // which keeps that account out of every page. query must be non-null; an empty string
            // means no text filter.
            if (!UserState.IsValid) return DataList<object>.EmptyList.ToEntity();
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID)) return DataList<object>.EmptyList.ToEntity();

            Filter_UserInfo f = new Filter_UserInfo();

            if (!query.Equals(""))
            {
                f.UserName_MM = query;
                f.RealName_MM = query;
            }

            Filter_UserInfo s = new Filter_UserInfo();
            if (type > -1)
            {
                s.Type = (Enum_UserType)type;
            }
            s.UserName_NE = "admin";
            DataList<BELDARIO.Exam.Model.Entity.UserInfo> temp;
            Service<UserBLL>.Load().Retrieve(s, limit, page, out temp, f, false);
            var bll = Service<StudentUserBLL>.Load();
            var res = new DataList<DataAdapter.UserInfo>();
            res.count = temp.count;
            // Rows are mapped one at a time. A missing Type counts as 教师管理员, so only rows
            // explicitly typed 学生 trigger an extra StudentUserBLL.RetrieveByID call per row to add
            // grade and class ids and names. Every other user gets its organization as an
            // "id:name" string from getOrganizeInfo. count is the BLL's total, not the number of
            // rows on this page.
            temp.data.rows.ForEach(x =>
            {
                if (x.Type.GetValueOrDefault(Enum_UserType.教师管理员) == Enum_UserType.学生)//如果是学生，返回额外信息
                {
                    var student = bll.RetrieveByID(x.Id.Value);
                    res.data.rows.Add(new DataAdapter.StudentInfo()
                    {
                        grade = student.GroupIDOfSchool.GetValueOrDefault(0),
                        gradeName = student.GradeName,
                        klass = student.ClassID.GetValueOrDefault(0),
                        klassName = student.ClassName,
                        id = student.Id.Value,
                        username = x.UserName,
                        usertype=(int)Enum_UserType.学生,
                        realname = student.RealName,
                        status = (int)x.Active_Flag.GetValueOrDefault(Enum_ActiveFlag.正常)  
                    });
                }
                else
                {
                    res.data.rows.Add(new DataAdapter.UserInfo(x)
                    {
                        organization = getOrganizeInfo(x.Group_ID)
                    });
                }
            });
            return res.ToEntity();
        }



        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json, XmlSerializeString = false)]
        public DataList GetStudentList(int page, int limit, string query, int status, int klass, Enum_ChangeFlag changeflag = Enum_ChangeFlag.未异动)
        {
            // Uses the same two-filter pattern for students. f matches the query against
            // PersonNumber and RealName_MM. s holds klass and status when each is above -1, and
            // changeflag only when its numeric value is above zero. Each StudentUser is converted
            // through Extends.ConvertTo. A missing current class or grade becomes -1, and
            // x.Gender.Value requires every row to carry a gender.
            if (!UserState.IsValid) return DataList<object>.EmptyList.ToEntity();
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID)) return DataList<object>.EmptyList.ToEntity();

            Filter_StudentUsers f = new Filter_StudentUsers();

            if (!query.Equals(""))
            {
                f.PersonNumber = query;
                f.RealName_MM = query;
            }

            Filter_StudentUsers s = new Filter_StudentUsers();
            if (klass > -1)
            {
                s.ClassID_Cur = klass;
            }

            if (status > -1)
            {
                s.Active_Flag = (Enum_ActiveFlag)status;
            }
            if ((int)changeflag > 0)
            {
                s.ChangeFlag = changeflag;
            }
            DataList<StudentUser> temp;
            Service<StudentUserBLL>.Load().Retrieve(s, limit, page, out temp, f);
            return Extends.ConvertTo(temp, (x) => new DataAdapter.StudentInfo(x)
            {
                organization = getOrganizeInfo(x.Group_ID),
                gradeName = x.GradeName,
                klassName = x.ClassName,
                changeFlag = x.ChangeFlag.ToString(),
                gender = (int)x.Gender.Value,
                klass = x.ClassID_Cur ?? -1,
                grade = x.GradeID_Cur ?? -1,
                ClassRefInfo = x.ClassRefInfo.GetValueOrDefault()
            });
        }



        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json, XmlSerializeString = false)]
        public DataList GetTeacherList(int page, int limit, string query, int status, string searchtype, string organization)
        {
            // Requires only a valid session, with no 系统管理 check. status above -1 filters by active
            // flag, and "admin" is always excluded. A non-empty organization must parse as an
            // integer group id, otherwise int.Parse throws. Each row carries its role names and
            // its organization as an "id:name" string.
            if (!UserState.IsValid) return DataList<object>.EmptyList.ToEntity();

            Filter_TeacherUsers f = new Filter_TeacherUsers();

            if (!query.Equals(""))
            {
                f.UserName_MM = query;
                f.RealName_MM = query;
            }
            Filter_TeacherUsers s = new Filter_TeacherUsers();
            if (status > -1)
            {
                s.Active_Flag = (Enum_ActiveFlag)status;
            }
            s.UserName_NE = "admin";

            if (!"".Equals(organization))
            {
                s.Group_ID = int.Parse(organization);
            }
            DataList<TeacherUser> temp;
            Service<TeacherUserBLL>.Load().Retrieve(s, limit, page, out temp, f, true);
            var res = new DataList<UserDetail>();
            res.count = temp.count;
            temp.data.rows.ForEach(x =>
            {
                res.data.rows.Add(new UserDetail(x)
                {
                    organization = getOrganizeInfo(x.Group_ID),
                    role = x.RoleNames
                });
            });

            return res.ToEntity();
        }


        /// <summary>
        /// searchtype decides how query is used. "username" sets an exact UserName match and
        /// "realname" a fuzzy RealName match; any other value ignores the query.
        /// origin_organization is an "id:name" string whose part before the first ':' becomes
        /// Group_ID, so "12:Math" filters group 12. Here the filter is passed as the primary
        /// argument and null as the secondary, the reverse of the other list methods.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json, XmlSerializeString = false)]
        public DataList<object> GetInorganizedTeacherList(int page, int limit, string origin_organization, string query, string searchtype)
        {
            if (!UserState.IsValid) return DataList<object>.EmptyList.ToEntity();
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID)) return DataList<object>.EmptyList.ToEntity();


            Filter_TeacherUsers f = new Filter_TeacherUsers();

            if (!query.Equals(""))
                switch (searchtype)
                {
                    case "username":
                        f.UserName = query;
                        break;
                    case "realname":
                        f.RealName_MM = query;
                        break;
                }

            if (!origin_organization.Equals(""))
                f.Group_ID = int.Parse((origin_organization.Split(':'))[0]);

            DataList<TeacherUser> temp;
            Service<TeacherUserBLL>.Load().Retrieve(f, limit, page, out temp, null, false);

            var res = new DataList<DataAdapter.UserInfo>();
            res.count = temp.count;
            temp.data.rows.ForEach(x => res.data.rows.Add(new DataAdapter.UserInfo(x)));

            return res.ToEntity();
        }
        #endregion

        #region 用戶基本信息修改  --新功能
        /// <summary>
        /// 对用户的基本信息进行修改(包括管理员和教师)
        /// </summary>
        /// <param name="user">UserDetail</param>
        /// <returns>BasicResult</returns>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object SaveUserInfo(UserDetail user)
        {
            // Creates or updates a user from a UserDetail, where id 0 means create. A StudentUser
            // entity is built for every user type and routed by Type. Students go to
            // StudentUserBLL, which reports problems by throwing. Everyone else goes to UserBLL,
            // which reports them through Enum_Result. Both channels meet in the ok expression at
            // the end.
            if (!UserState.IsValid) return DataAdapter.BasicResult.LoginTimeout.ToEntity();
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID)) return DataAdapter.BasicResult.AccessDeny.ToEntity();
            StudentUser info = new StudentUser()
            {
                RealName = user.realname,
                Gender = (Enum_Sex)user.gender,
                Email = user.email,
                Group_ID = user.grade,
                Type = (BELDARIO.Exam.Enum.Enum_UserType)user.usertype,
                Active_Flag = (Enum_ActiveFlag)user.status,
                ClassID_Cur=user.klass
            };
            // Optional fields are copied only when non-empty, so a blank field stays null on the
            // entity. The password is hashed exactly as md5() does it. birthday is parsed with
            // DateTime.Parse outside any try, so an unparsable date throws out of the method
            // instead of becoming a message.
            if (!string.IsNullOrEmpty(user.identity)) info.IdNumber = user.identity;
            if (!string.IsNullOrEmpty(user.password)) info.Password = FormsAuthentication.HashPasswordForStoringInConfigFile(user.password, "MD5").ToLower();
            if (!string.IsNullOrEmpty(user.birthday)) info.BirthDate = System.DateTime.Parse(user.birthday);
            if (!string.IsNullOrEmpty(user.question)) info.Question = user.question;
            if (!string.IsNullOrEmpty(user.answer)) info.Answer = user.answer;
            if (!string.IsNullOrEmpty(user.personNo)) info.PersonNumber = user.personNo;

            UserBLL bll = Service<UserBLL>.Load();
            var result = Enum_Result.成功;
            int id = 0;
            string message = null;
            // On create, the client's status is overridden with 正常 and UserName is taken from
            // user.username. The update path never sets UserName.
            if (user.id == 0)//新增道员
            {
                info.Active_Flag = Enum_ActiveFlag.正常;
                info.UserName = user.username;
                if (info.Type == Enum_UserType.学生)
                {
                    try
                    {
                        Service<StudentUserBLL>.Load().Create(info, out id);
                    }
                    catch (Exception ex)
                    {
                        message = ex.Message;
                    }
                }
                else
                {
                    result = bll.Create(info, out id);
                }
            }
            else
            {
                info.Id = user.id;
                
                // For students, an exception's text becomes message while result stays 成功. ok
                // still turns false through the message check at the end.
                if (info.Type == Enum_UserType.学生)
                {
                    try
                    {

                        Service<StudentUserBLL>.Load().Update(info);
                    }
                    catch (Exception ex)
                    {
                        message = ex.Message;
                    }
                }
                else
                {
                    result = bll.Update(info, out id);
                }
                // After an update, id is reset to the incoming user.id, whatever the BLL wrote to
                // its out parameter.
                id = user.id;
            }
            // Conflict results get readable text. 用户名冲突 names 学号 for the student user type and 用户名
            // for others, so username s01 on a teacher yields 用户名[s01]已经存在. 人员号冲突 gets a fixed
            // message, and any other non-success result is sent as its enum name.
            switch (result)
            {
                case BELDARIO.Exam.Enum.Enum_Result.用户名冲突:
                    message= user.usertype == (int)Enum_UserType.学生 ? "学号[" + user.username + "]已经存在" : "用户名[" + user.username + "]已经存在";
                    break;
                case BELDARIO.Exam.Enum.Enum_Result.人员号冲突:
                    message="人员号已经存在";
                    break;
                case BELDARIO.Exam.Enum.Enum_Result.成功:
                    
                    break;
                default:
                    message = result.ToString();
                    break;

            }
            // ok requires both a 成功 result and a null message, so a failure on either channel
            // turns it false. data carries the new or existing id.
            return new BasicResult<int>() { ok = result == Enum_Result.成功 && message == null, data = id, msg = message }.ToEntity();
        }
        #endregion

        #region 老师信息修改  --新功能(配合使用接口SaveUserInfo)
        /// <summary>
        /// 修改老师信息
        /// </summary>
        /// <param name="teacher">UserDetail</param>
        /// <returns>BasicResult</returns>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object SaveTeacherDetail(UserDetail teacher)
        {
            // Writes only the extended profile codes of an existing user, identified by
            // teacher.id. Numeric codes are stored as decimal strings, and onlychild as "1" or
            // "0", which is the form GetUserInfo parses back. A failed session or permission check
            // returns an empty list entity rather than a BasicResult. A non-成功 update returns a
            // default BasicResult with no message.
            if (!UserState.IsValid) return DataList<object>.EmptyList.ToEntity();
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID)) return DataList<object>.EmptyList.ToEntity();

            UserBLL bll = Service<UserBLL>.Load();
            BELDARIO.Exam.Model.Entity.UserInfo userdetail = new BELDARIO.Exam.Model.Entity.UserInfo();
            userdetail.Id = teacher.id;
            userdetail.NationalityCode = teacher.nation.ToString();
            userdetail.PoliticsStatusCode = teacher.politic.ToString();
            userdetail.BloodCode = teacher.bloodType.ToString();
            userdetail.EnglishName = teacher.ename;
            userdetail.BirthPlace = teacher.birthplace;
            userdetail.HongKongMacaoTaiwanAboardCode = teacher.gatqwm.ToString();
            userdetail.HealthyStatusCode = teacher.healthy.ToString();

            userdetail.MarriageStatusCode = teacher.marriage.ToString();
            userdetail.IsSingleChildren = teacher.onlychild ? "1" : "0";
            userdetail.ValidIdCard = teacher.periodOfId;
            userdetail.ReligiousBeliefCode = teacher.religion.ToString();
            userdetail.SpellName = teacher.spellname;
            userdetail.IdentityTypeCode = teacher.icType.ToString();

            int id;
            if (bll.Update(userdetail, out id) == Enum_Result.成功)
            {
                return new BasicResult<int>() { ok = true, data = id }.ToEntity();
            }

            return new BasicResult().ToEntity();
        }
        #endregion

        #region 获取信紫信息 --无修改必要
        /// <summary>
        /// 获取一个用户的详细信息
        /// </summary>
        /// <param name="id">用户ID</param>
        /// <returns>UserDetail</returns>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object GetUserInfo(int id)
        {
            // Reads one user through UserBLL.Retrieve and returns a UserDetail. Stored code
            // strings become integers through Int.TryParse, falling back to -1 when a code is
            // empty or non-numeric. IsSingleChildren "1" becomes true and any other value false.
            // ValidIdCard is formatted as yyyy-MM-dd, or empty when it cannot be formatted. A
            // non-成功 retrieve returns ok false with a fixed message.
            if (!UserState.IsValid) return DataList<object>.EmptyList.ToEntity();
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID)) return DataList<object>.EmptyList.ToEntity();

            BELDARIO.Exam.Model.Entity.UserInfo info;
            Enum_Result result = Service<UserBLL>.Load().Retrieve(id, out info, null);
            if (result != Enum_Result.成功)
            {
                return new DataAdapter.BasicResult<UserDetail>() { ok = false, msg = "获取信息失败", data = null };
            }
            return new BasicResult<object>()
            {
                ok = true,
                data = new UserDetail(info)
                {
                    nation = Int.TryParse(info.NationalityCode, -1),
                    politic = Int.TryParse(info.PoliticsStatusCode, -1),
                    bloodType = Int.TryParse(info.BloodCode, -1),
                    ename = info.EnglishName,
                    birthplace = info.BirthPlace,
                    gatqwm = Int.TryParse(info.HongKongMacaoTaiwanAboardCode, -1),
                    healthy = Int.TryParse(info.HealthyStatusCode, -1),

                    marriage = Int.TryParse(info.MarriageStatusCode, -1),
                    onlychild = info.IsSingleChildren == "1" ? true : false,
                    icType = Int.TryParse(info.IdentityTypeCode, -1),
                    periodOfId = Web.Utility.DateTime.TryFormat(info.ValidIdCard, "yyyy-MM-dd", ""),
                    religion = Int.TryParse(info.ReligiousBeliefCode, -1),
                    spellname = info.SpellName,

                }.ToEntity()
            };
        }
        #endregion


        #region teacher-manage-内部方法  --新功能
        /// <summary>
        /// 删除老师
        /// </summary>
        /// <param name="ids">老师ID</param>
        /// <param name="check">交叉检查标识false：物理删除、true：逻辑删除</param>
        /// <returns>BasicResult</returns>
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object DeleteUser(int[] ids, bool check)
        {
            // check is passed unchanged to UserBLL.DeleteUserLogical for all ids at once, and ok
            // mirrors a 成功 result.
            if (!UserState.IsValid) return DataAdapter.BasicResult.LoginTimeout.ToEntity();
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID)) return DataAdapter.BasicResult.AccessDeny.ToEntity();
            try
            {
                return new BasicResult()
                {
                    ok = Service<UserBLL>.Load().DeleteUserLogical(ids, check) == Enum_Result.成功
                }.ToEntity();
            }
            catch (Exception ex)
            {
                return new BasicResult()
                {
                    ok = check,
                    msg = ex.Message
                };
            }
        }
        #endregion

        #region teacher-manage-内部方法  --新功能(修改老师状态)
        /// <summary>
        /// 更新老师状态
        /// </summary>
        /// <param name="ids">老师ID列表</param>
        /// <param name="status">状态</param>
        /// <returns>BasicResult</returns>
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object SetTeacherStatus(int[] ids, Enum_ActiveFlag status)
        {
            // Updates each id separately with only Active_Flag set, and counts the updates that
            // return 成功. A failed id does not stop later ones. ok is true only when every update
            // succeeded. For example, 5 ids with 3 successes gives ok false and the message
            // 本次一共操作5条记录, 其中3条成功, 2条失败. An empty array compares 0 with 0 and gives ok true.
            if (!UserState.IsValid) return DataAdapter.BasicResult.LoginTimeout.ToEntity();
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID)) return DataAdapter.BasicResult.AccessDeny.ToEntity();

            int successed = 0;
            TeacherUserBLL bll = Service<TeacherUserBLL>.Load();
            ids.ToList().ForEach(id =>
            {
                if (bll.Update(new TeacherUser() { Id = id, Active_Flag = status }) == Enum_Result.成功)
                {
                    successed++;
                }
            });

            var result = new BasicResult()
            {
                ok = successed == ids.Length
            };
            if (!result.ok)
            {
                result.msg = string.Format("本次一共操作{0}条记录, 其中{1}条成功, {2}条失败.", ids.Length, successed, ids.Length - successed);
            }
            return result.ToEntity();
        }
        #endregion

        #region 转入  --新功能
        /// <summary>
        /// 转入
        /// </summary>
        /// <param name="ids">ID列表</param>
        /// <param name="target">目标ID</param>
        /// <returns>BasicResult</returns>
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public BasicResult TransferIn(int[] ids, int target)
        {

            return new BasicResult() { ok = true };
        }
        #endregion

        #region 转出  --新功能
        /// <summary>
        /// 转出
        /// </summary>
        /// <param name="uid"></param>
        /// <param name="transNo">转出编号</param>
        /// <param name="transResponse">转出原因</param>
        /// <param name="transType">转出类型</param>
        /// <param name="transRapper">承办人</param>
        /// <param name="transSource">来往学校</param>
        /// <returns>BasicResult</returns>
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public BasicResult TransferOut(int uid, string transNo, string transResponse, int transType, string transRapper, string transSource)
        {
            return new BasicResult() { ok = true };
        }
        #endregion

        #region 插入clear待补充
        /// <summary>
        /// 插入或更新学生信息
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public BasicResult<int> ImportUsers(Stream file)
        {
            // Hands the uploaded stream to StudentUserBLL.ImportStudent and reads its text with
            // Encoding.Default. The BLL is built with the caller's user id. The response carries
            // the BLL's boolean result, the number of imported rows and its message. Session and
            // permission failures return ok false with a fixed message.
            if (!UserState.IsValid)
                return new BasicResult<int>() { msg = "登录超时" };
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID))
                return new BasicResult<int>() { msg = "无操作权限" };

            StudentUserBLL bll = new StudentUserBLL(UserState.ID);
            int successfulCount = 0,
                failedCount = 0;
            List<string> lst = new List<string>();
            string message = "";
            bool result = bll.ImportStudent(file, Encoding.Default, out successfulCount, out failedCount, out lst, out message);
            return new BasicResult<int>() { ok = result, data = successfulCount, msg = message };
        }
        #endregion

        #region clearstudent
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object ClearStudents()
        {
            if (!UserState.IsValid) return DataAdapter.BasicResult.LoginTimeout;
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID)) return DataAdapter.BasicResult.AccessDeny;
            throw new ApplicationException("当前版本已经不需要改方法");
        }
        #endregion
        #region 讨论录制 --clearing

        #region 角色管理 --外部条用  dirty
        /// <summary>
        /// 获取角色列表
        /// </summary>
        /// <returns></returns>
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public DataList GetRoleList()
        {
            // Lists every role, highest RoleType first, with count set to the full list size.
            // Operation names are joined with '、' for display, and roles carries the operation ids
            // for the editor. inner is true for every role type other than 学校自定义.
            if (!UserState.IsValid) return DataList<object>.EmptyList.ToEntity();
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID)) return DataList<object>.EmptyList.ToEntity();

            var list = Service<RoleInfosBLL>.Load().GetList();
            var res = new DataList<RoleInfo>();
            
            res.count = list.Count;
            list.OrderByDescending(x => x.RoleType).ToList().ForEach(x =>
            {
                res.data.rows.Add(new RoleInfo()
                {
                    id = x.Id.Value,
                    name = x.RoleName,
                    role = string.Join("、", x.OperationNames.ToArray()),
                    inner = x.RoleType != Enum_RoleType.学校自定义,
                    roles = x.OperationIDs
                });
            });
            return res.ToEntity();
        }
        #endregion

        #region 角色管理 --新功能
        /// <summary>
        /// 保存角色
        /// </summary>
        /// <param name="role">RoleInfo</param>
        /// <returns>BasicResult</returns>
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object SaveRoleInfo(RoleInfo role)
        {
            // role.id 0 creates a role from its name and operation ids; any other id updates that
            // role in place. A BLL exception becomes ok false with its message.
            if (!UserState.IsValid) return DataAdapter.BasicResult.LoginTimeout.ToEntity();
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID)) return DataAdapter.BasicResult.AccessDeny.ToEntity();

            var r = new BasicResult();

            var bll = Service<RoleInfosBLL>.Load();
            var info = new RoleInfos()
            {
                OperationIDs = role.roles,
                RoleName = role.name
            };
            try
            {
                if (role.id == 0)
                {
                    bll.Create(info);
                }
                else
                {
                    info.Id = role.id;
                    bll.Update(info);
                }
                r.ok = true;
            }
            catch (Exception ex)
            {
                r.ok = false;
                r.msg = ex.Message;
            }

            return r.ToEntity();
        }
        #endregion

        #region 角色管理 --新功能
        /// <summary>
        /// 删除角色
        /// </summary>
        /// <param name="ids">ID列表</param>
        /// <returns>BasicResult</returns>
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object DeleteRole(int[] ids)
        {
            // data is ids.Length, the number of ids sent, reported once Delete returns without
            // throwing.
            if (!UserState.IsValid) return DataAdapter.BasicResult.LoginTimeout.ToEntity();
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID)) return DataAdapter.BasicResult.AccessDeny.ToEntity();

            var r = new BasicResult<int>();
            try
            {
                Service<RoleInfosBLL>.Load().Delete(ids);
                r.ok = true;
                r.data = ids.Length;
            }
            catch (Exception ex)
            {
                r.ok = false;
                r.msg = ex.Message;
            }

            return r.ToEntity();
        }
        #endregion

        #region 获取权限列表 --外部条用 -dirty
        /// <summary>
        /// 获取权限列表
        /// </summary>
        /// <returns></returns>
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public DataList GetPermissionList()
        {
            // Builds the permission list from the descriptions of Enum_AllOperaion, leaving out
            // the members whose values are 0 and 8. Each entry's id is its enum value, and count
            // is the number kept.
            if (!UserState.IsValid) return DataList<object>.EmptyList.ToEntity();
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID)) return DataList<object>.EmptyList.ToEntity();

            var res = new DataList<PermissionInfo>();

            List<EnumInfo> list = EnumDescription.GetEnumInfo(typeof(Enum_AllOperaion)).Where(x => x.Value != 0 && x.Value != 8).ToList();

            list.ForEach(x =>
             {
                 res.data.rows.Add(new PermissionInfo()
                 {
                     id = x.Value,
                     name = x.Description
                 });
             });
            res.count = list.Count;
            return res.ToEntity();
        }
        #endregion

        #region 获取用户角色 --clearing
        /// <summary>
        /// 获取用户角色
        /// </summary>
        /// <param name="uid"></param>
        /// <returns></returns>
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object GetUserRole(int uid)
        {
            // Returns a two-element array. The first element holds the role ids already bound to
            // uid. The second is the full role list, fetched as one page of int.MaxValue rows and
            // ordered by RoleType descending. RoleType.Value requires every role to have a type.
            if (!UserState.IsValid) return DataList<object>.EmptyList.ToEntity();
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID)) return DataList<object>.EmptyList.ToEntity();

            var list = Service<RoleInfosBLL>.Load().Retrieve(new Filter_RoleInfos(), int.MaxValue, 1).data.rows;
            var roles = new DataList<RoleInfo>();
    
            roles.count = list.Count;
            list.OrderByDescending(x => x.RoleType.Value).ToList().ForEach(x =>
            {
                roles.data.rows.Add(new RoleInfo()
                {
                    id = x.Id.Value,
                    name = x.RoleName
                });
            });

            int[] checkedRoleId = UserRoleRangeBindInfosBLL.GetRoleIDs(uid).ToArray();

            BasicResult<object[]> r = new BasicResult<object[]>();
            r.ok = true;
            r.data = new object[] { checkedRoleId, roles.ToEntity() };

            return r.ToEntity();
        }
        #endregion

        #region 保存用户角色 --clearing
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object SaveUserRole(int userId, List<int> roleIds)
        {
            // Replaces the role bindings of userId with roleIds through
            // UserRoleRangeBindInfosBLL.Save, passing 0 as its third argument. On an exception
            // only msg is set on the returned result.
            if (!UserState.IsValid) return DataAdapter.BasicResult.LoginTimeout.ToEntity();
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID)) return DataAdapter.BasicResult.AccessDeny.ToEntity();

            try
            {
                Service<UserRoleRangeBindInfosBLL>.Load().Save(userId, roleIds, 0);
                return BasicResult.OK;
            }
            catch (Exception ex)
            {
                return new BasicResult() { msg = ex.Message };
            }
        }
        #endregion

        #region
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object SetAreaAdmin(int[] areas, int uid)
        {
            // Assigns user uid as manager of the listed groups through
            // ComGroupBLL.SetManagerOfGroup; ok mirrors a 成功 result.
            if (!UserState.IsValid) return BasicResult.LoginTimeout.ToEntity();
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID)) return BasicResult.AccessDeny.ToEntity();

            return new BasicResult()
            {
                ok = Service<ComGroupBLL>.Load().SetManagerOfGroup(uid, areas) == Enum_Result.成功
            }.ToEntity();
        }
        #endregion

        #region
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object GetControldAreas(int uid)
        {
            // Returns each group that uid controls as a path of ids together with the matching
            // path of names.
            if (!UserState.IsValid) return BasicResult.LoginTimeout.ToEntity();
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID)) return BasicResult.AccessDeny.ToEntity();

            UserBLL bll = Service<UserBLL>.Load();
            List<ComGroup> list;
            bll.GetControldAreas(uid, out list);
            // The id path is the group's Path with every ">0>" removed, followed by the group's
            // own id. For example, Path ">0>5>" and Id 12 give "5>12", which getOrgPath turns into
            // the name of group 5, '>', and the name of group 12.
            var res = list.ConvertAll(x => new AreaPath()
            {
                path = x.Path.Replace(">0>", "") + x.Id.Value,
                pathtext = getOrgPath(x.Path.Replace(">0>", "") + x.Id.Value)
            });
            return new BasicResult<List<AreaPath>>()
            {
                ok = true,
                data = res
            }.ToEntity();
        }

        /// <summary>
        /// Splits a '&gt;'-separated id path and replaces each id with its group name from
        /// GetOrgName, joining the names with '&gt;'. An empty path returns empty. Every segment
        /// must parse as an int, so a leading or trailing '&gt;' or any text segment throws. Ids
        /// below 1 or unknown ids become empty names.
        /// </summary>
        private string getOrgPath(string path)
        {
            if ("".Equals(path)) return "";
            List<string> list = new List<string>();
            path.Split('>').ToList().ForEach(x => list.Add(GetOrgName(int.Parse(x))));
            return string.Join(">", list.ToArray());
        }
        #endregion

        #region 
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object GetOrgAdmins(int orgId)
        {
            // Maps each manager id of orgId to that user's real name, keyed by the id as a string.
            // Ids with no user record are skipped, and a repeated id would make Dictionary.Add
            // throw. The result is returned without ToEntity.
            if (!UserState.IsValid) return BasicResult.LoginTimeout.ToEntity();
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID)) return BasicResult.AccessDeny.ToEntity();

            int[] admins;
            Service<ComGroupBLL>.Load().GetAllManagerOfGroup(orgId, out admins);

            BasicResult<Dictionary<string, string>> res = new BasicResult<Dictionary<string, string>>()
            {
                ok = true,
                data = new Dictionary<string, string>()
            };
            admins.ToList().ForEach(x =>
            {
                BELDARIO.Exam.Model.Entity.UserInfo user;
                Service<UserBLL>.Load().Retrieve(x, out user, null);
                if (user != null)
                {
                    res.data.Add(x.ToString(), user.RealName);
                }
            });
            return res;
        }
        #endregion

        #region
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object SetOrganizeAdministrator(int orgId, int[] admins)
        {
            // Sets the manager list of orgId through ComGroupBLL.SetManagerForGroup, and ok
            // mirrors a 成功 result.
            if (!UserState.IsValid) return BasicResult.LoginTimeout.ToEntity();
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID)) return BasicResult.AccessDeny.ToEntity();

            Enum_Result r = Service<ComGroupBLL>.Load().SetManagerForGroup(orgId, admins);

            return new BasicResult()
            {
                ok = r == Enum_Result.成功
            }.ToEntity();
        }
        #endregion

        #endregion

      



        /// <summary>
        /// 获取当前用户的登录状态
        /// </summary>
        /// <returns></returns>
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public bool GetUserState()
        {
            // Only reports whether the session holds a valid user. It requires no login itself, so
            // the client can call it at any time.
            return UserState.IsValid;
        }



        #region 从业资料--新接口
        /// <summary>
        /// 获取用户的学习经历
        /// </summary>
        /// <param name="uid">用户ID</param>
        /// <returns></returns>
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public DataList GetStudies(int uid)
        {
            // Maps each study resume of uid to a ResumeStudy. Start and end dates are formatted as
            // yyyy-MM-dd, so both must be present on every record. The degree code becomes an int,
            // or -1 when empty or non-numeric.
            if (!UserState.IsValid)
                return DataList<object>.EmptyList.ToEntity();
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID))
                return DataList<object>.EmptyList.ToEntity();

            List<BELDARIO.Exam.Model.Entity.ComStudyResume> list;
            Service<ComStudyResumeBLL>.Load().GetStudyResume(uid, out list);

            var res = new DataList<ResumeStudy>();
            res.count = list.Count;
            list.ForEach(x =>
            {
                res.data.rows.Add(new ResumeStudy()
                {
                    id = x.Id.Value,
                    start = x.StudyStartDate.Value.ToString("yyyy-MM-dd"),
                    end = x.StudyEndDate.Value.ToString("yyyy-MM-dd"),
                    attestor = x.References,
                    content = x.StudyContent,
                    degree = Int.TryParse(x.GetedDegreeCode, -1),
                    domain = x.StudyProfessionalName,
                    mark = x.StudyResumeRemark,
                    school = x.StudyUnit
                });
            });

            return res.ToEntity();
        }
        #endregion

        #region 保存学习经历--新接口
        /// <summary>
        /// 保存学习经历
        /// </summary>
        /// <param name="resume">ResumeStudy</param>
        /// <returns></returns>
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object SaveStudy(ResumeStudy resume)
        {
            if (!UserState.IsValid) return DataAdapter.BasicResult.LoginTimeout.ToEntity();
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID))
                return DataAdapter.BasicResult.AccessDeny.ToEntity();

            // Dates that fail to parse become null through the Web.Utility.DateTime.TryParse
            // helper. The degree is stored as its decimal string. id 0 creates a record and
            // returns the new id from the BLL; any other id updates that record and echoes the id.
            // ok is true whenever the BLL call returns without throwing.
            ComStudyResume info = new ComStudyResume()
            {
                StudyStartDate = Web.Utility.DateTime.TryParse(resume.start, default(System.DateTime?)),
                StudyEndDate = Web.Utility.DateTime.TryParse(resume.end, default(System.DateTime?)),
                References = resume.attestor,
                StudyContent = resume.content,
                GetedDegreeCode = resume.degree.ToString(),
                StudyProfessionalName = resume.domain,
                StudyResumeRemark = resume.mark,
                StudyUnit = resume.school,
                UserID = resume.uid
            };

            var bll = Service<ComStudyResumeBLL>.Load();

            int id;
            if (resume.id == 0)
            {
                bll.Create(info, out id);
            }
            else
            {
                info.Id = id = resume.id;
                bll.Update(info);
            }

            return new BasicResult<int>() { ok = true, data = id }.ToEntity();
        }
        #endregion

        #region 删除学习经历--新接口
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object DeleteStudies(int[] ids)
        {
            // Deletes all ids in one BLL call, and ok mirrors a 成功 result.
            if (!UserState.IsValid)
                return DataAdapter.BasicResult.LoginTimeout.ToEntity();
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID))
                return DataAdapter.BasicResult.AccessDeny.ToEntity();

            return new BasicResult()
            {
                ok = Service<ComStudyResumeBLL>.Load().Delete(ids) == Enum_Result.成功
            }.ToEntity();
        }
        #endregion


        #region 工作经历--新接口
        /// <summary>
        /// 获取工作经历
        /// </summary>
        /// <param name="uid">用户ID</param>
        /// <returns></returns>
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public DataList GetWorks(int uid)
        {
            // Uses the same mapping as GetStudies for work resumes. Both dates must be present,
            // and the two duty codes become ints, or -1 when they cannot be parsed.
            if (!UserState.IsValid)
                return DataList<object>.EmptyList.ToEntity();
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID))
                return DataList<object>.EmptyList.ToEntity();
            List<ComWorkResume> list;
            Service<ComWorkResumeBLL>.Load().GetWorkResume(uid, out list);
            var res = new DataList<ResumeWork>();
            res.count = list.Count;
            list.ForEach(x =>
            {
                res.data.rows.Add(new ResumeWork()
                {
                    id = x.Id.Value,
                    start = x.WorkStartDate.Value.ToString("yyyy-MM-dd"),
                    end = x.WorkEndDate.Value.ToString("yyyy-MM-dd"),
                    attestor = x.References,
                    content = x.WorkContent,
                    duty_plc = Int.TryParse(x.PolicyOfOncePlay, -1),
                    duty_tech = Int.TryParse(x.CodeOfTechnologyOfOncePaly, -1),
                    mark = x.WorkResumeRemark,
                    company = x.WorkUnit
                });
            });

            return res.ToEntity();
        }
        #endregion

        #region 保存工作经历--新接口
        /// <summary>
        /// 保存工作经历
        /// </summary>
        /// <param name="resume">ResumeWork</param>
        /// <returns></returns>
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object SaveWork(ResumeWork resume)
        {
            if (!UserState.IsValid) return DataAdapter.BasicResult.LoginTimeout.ToEntity();
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID))
                return DataAdapter.BasicResult.AccessDeny.ToEntity();


            // Mirrors SaveStudy for work resumes. duty_plc and duty_tech are stored as decimal
            // strings, and the same id rule applies: 0 creates, anything else updates.
            ComWorkResume info = new ComWorkResume()
            {
                WorkStartDate = Web.Utility.DateTime.TryParse(resume.start, default(System.DateTime?)),
                WorkEndDate = Web.Utility.DateTime.TryParse(resume.end, default(System.DateTime?)),
                WorkUnit = resume.company,
                PolicyOfOncePlay = resume.duty_plc.ToString(),
                References = resume.attestor,
                WorkContent = resume.content,
                CodeOfTechnologyOfOncePaly = resume.duty_tech.ToString(),
                WorkResumeRemark = resume.mark,
                UserID = resume.uid
            };

            var bll = Service<ComWorkResumeBLL>.Load();

            int id;
            if (resume.id == 0)
            {
                bll.Create(info, out id);
            }
            else
            {
                info.Id = id = resume.id;
                bll.Update(info);
            }

            return new BasicResult<int>() { ok = true, data = id }.ToEntity();
        }
        #endregion
        #region 删除工作经历--新接口
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object DeleteWorks(int[] ids)
        {
            if (!UserState.IsValid)
                return DataAdapter.BasicResult.LoginTimeout.ToEntity();
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID))
                return DataAdapter.BasicResult.AccessDeny.ToEntity();

            return new BasicResult()
            {
                ok = Service<ComWorkResumeBLL>.Load().Delete(ids) == Enum_Result.成功
            }.ToEntity();
        }
        #endregion

        #region 学籍管理--新接口
        /// <summary>
        /// 获取学籍管理记录
        /// </summary>
        /// <param name="uid">用户ID</param>
        /// <returns></returns>
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public DataList GetXuejiList(int uid)
        {
            if (!UserState.IsValid)
                return DataList<object>.EmptyList.ToEntity();
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID))
                return DataList<object>.EmptyList.ToEntity();

            var res = new DataList<Xueji>();
            res.count = 1;
            res.data.rows.Add(new Xueji()
            {
                id = 1,
                rn = "2012-06-13",
                banji = "五班",
                niji = "一年级",
                zym = "教育专业",
                xslbm = BaseCodeBLL.GetCodeName(Enum_CodeType.学生类别代码, "2"),
                uid = uid,
                xsdqztm = BaseCodeBLL.GetCodeName(Enum_CodeType.学生当前状态代码, "2"),
                xz = BaseCodeBLL.GetCodeName(Enum_CodeType.学制, "1")
            });
            return res.ToEntity();
        }
        #endregion

        #region 保存学籍管理--新接口
        /// <summary>
        /// 保存学籍管理
        /// </summary>
        /// <param name="xueji">Xueji</param>
        /// <returns></returns>
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object SaveXueji(Xueji xueji)
        {
            if (!UserState.IsValid) return DataAdapter.BasicResult.LoginTimeout.ToEntity();
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID))
                return DataAdapter.BasicResult.AccessDeny.ToEntity();

            return new BasicResult<int>() { ok = true, data = 1 };
        }
        #endregion

        #region 删除学籍管理--新接口
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object DeleteXuejis(int[] ids)
        {
            if (!UserState.IsValid) return DataAdapter.BasicResult.LoginTimeout.ToEntity();
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID))
                return DataAdapter.BasicResult.AccessDeny.ToEntity();

            System.Threading.Thread.Sleep(1000);

            return new BasicResult() { ok = true };
        }
        #endregion

        #region 组织机构管理显示左侧树型结构 --外部条用
        /// <summary>
        /// 获取组织机构树
        /// </summary>
        /// <param name="root"></param>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public List<object> GetOrganizeTree(int root)
        {
            // Returns the descendants of root as tree nodes that all name root as their parent.
            // Only a valid session is required. Groups flagged 学校 become leaf nodes of type
            // "school"; all others become expandable "org" nodes. Group_Flag.Value requires every
            // group to carry a flag.
            var res = new List<object>();
            if (!UserState.IsValid) return res;

            List<ComGroup> list;
            Service<ComGroupBLL>.Load().GetDescendant(root, out list);

            list.ForEach(x => res.Add(new TreeNode()
            {
                id = x.Id.Value,
                text = x.Name,
                type = x.Group_Flag.Value == Enum_GroupFlags.学校 ? "school" : "org",
                fid = root,
                leaf = x.Group_Flag.Value == Enum_GroupFlags.学校,
               

            }.ToEntity())
            );

            return res;
        }
        #endregion

        #region 获取区域树
        /// <summary>
        /// 获取区域树 --外部条用
        /// </summary>
        /// <param name="root"></param>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        [ScriptMethod]
        public List<object> GetAreaTree(int root)
        {
            // Expands one level of the area-code tree below root. Only codes whose decimal form
            // ends in 0 are expanded, so root 120 passes but 121 returns an empty list. This check
            // runs before the session and permission checks. Root 0 passes the check and is then
            // replaced by Config.DefaultAreaCode. Child codes must parse as ints, and their names
            // are trimmed.
            var res = new List<object>();
            if (root.ToString().Last() != '0') return res;
            if (!UserState.IsValid) return res;
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID)) return res;

            if (root == 0)
            {
                root = int.Parse(Config.DefaultAreaCode);
            }
            BaseCodeBLL.GetArea(root).ForEach(
                x => res.Add(new TreeNode()
                {
                    id = int.Parse(x.Code),
                    text = x.Name.Trim(),
                    fid = root,
                    type = "area"
                }.ToEntity()));

            return res;
        }
        [WebMethod(EnableSession = true)]
        [ScriptMethod]
        public BasicResult GetMixedAreaTree(int root)
        {
            // Replaces root 0 with the default area code and returns an array whose first element
            // is the area children and whose second is the organizations in that area. It has no
            // checks of its own. With no session or right, both parts are empty lists and ok is
            // still true.
            if (root == 0)
            {
                root = int.Parse(Config.DefaultAreaCode);
            }
            return new BasicResult<object[]>()
            {
                ok = true,
                data = new object[] { 
                    GetAreaTree(root),
                    GetOrganizeList(root,true)
                }
            };
        }
        #endregion

        #region 获取区域下的机构 --外部条用
        /// <summary>
        /// 获取区域下的机构
        /// </summary>
        /// <param name="code"></param>
        /// <param name="direct">仅获取直接下级，否则获取全部下级</param>
        /// <returns></returns>
        private List<object> GetOrganizeList(int code, bool direct)
        {

            // Fetches organizations whose AreaCode equals code, as one page of up to 99999 rows,
            // and returns only each id and trimmed name. A failed session or permission check
            // yields an empty list.
            var res = new List<object>();
            if (!UserState.IsValid ||
            !AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID)) return res;

            DataList<ComGroup> temp;
            Service<ComGroupBLL>.Load().Retrieve(new Filter_ComGroup()
            {
                AreaCode = code.ToString()
            }, 99999, 1, out temp, ComGroupBLL.Enum_GetDescendantWay.AreaCode,true,false);

            temp.data.rows.ForEach(x => res.Add(new Organization()
            {
                id = x.Id.Value,
                name = x.Name.Trim(),

            }.ToEntity()));

            return res;
        }
        #endregion

        #region 获取机构列表 --新功能
        /// <summary>
        /// 获取机构列表
        /// </summary>
        /// <param name="page"></param>
        /// <param name="limit"></param>
        /// <param name="query">模糊查询</param>
        /// <param name="organization">所属机构</param>
        /// <param name="type">机构类型（学校或者单位）</param>
        /// <returns></returns>
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public DataList GetOrganizeList(int page, int limit, string query, string organization, string type)
        {
            // Pages organizations for holders of 系统管理. A non-empty organization is the parent id
            // and must parse as an int. query is trimmed and fuzzy-matched on name, and must be
            // non-null like type. type "2" limits results to 学校 and "1" to 单位; any other value
            // adds no flag filter.
            var res = new DataList<Organization>();
            if (!UserState.IsValid) return res;
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID)) return res;

            Filter_ComGroup f = new Filter_ComGroup();

            if (!"".Equals(organization))
            {
                f.Parent_ID = int.Parse(organization);
            }
            if (!"".Equals(query.Trim()))
            {
                f.Name_MM = query.Trim();
            }
            if (type.Equals("2"))
            {
                f.Group_Flag = Enum_GroupFlags.学校;
            }
            if (type.Equals("1"))
            {
                f.Group_Flag = Enum_GroupFlags.单位;
            }
            var bll = Service<ComGroupBLL>.Load();

            DataList<ComGroup> temp;
            try
            {
                // A failing Retrieve returns an empty list rather than an error message.
                bll.Retrieve(f, limit, page, out temp);
            }
            catch (Exception)
            {
                return new DataList<object>();
            }

            res.count = temp.count;
            temp.data.rows.ForEach(x =>
            {

                // Each row is loaded again with its typed detail. For schools, the
                // competent-authority code goes through Convert.ToInt32, so a null code becomes 0
                // and GetOrgName(0) yields an empty department. A non-numeric code throws out of
                // the method.
                if (x.Group_Flag.Value == Enum_GroupFlags.学校)
                {
                    ComGroup<School> org;
                    bll.Retrieve<School>(x.Id.Value, out org);
                    if (org != null)
                    {
                        res.data.rows.Add(new SchoolInfo()
                        {
                            id = org.Id.Value,
                            name = org.Name.Trim(),
                            area = GetAreaName(org.AreaCode).Trim(),
                            boss = org.Detail.PrincipalName,
                            department = GetOrgName((Convert.ToInt32(org.Detail.CompenentAuthoritiesCode))).Trim(),
                            code = org.Detail.Code
                        });
                    }
                }
                if (x.Group_Flag.Value == Enum_GroupFlags.单位)
                {
                    ComGroup<ComOrganization> org;
                    bll.Retrieve<ComOrganization>(x.Id.Value, out org);
                    if (org != null)
                    {
                        // Unit rows are built inside a try, so a row whose detail lookups throw is
                        // left out without a message. count keeps the BLL total, so it can be
                        // larger than the rows returned.
                        try
                        {

                            res.data.rows.Add(new OrganizationInfo()
                            {
                                id = org.Id.Value,
                                name = org.Name.Trim(),
                                area = GetAreaName(org.AreaCode).Trim(),
                                boss = org.Detail == null ? "" : org.Detail.ResponsiblePersonName,
                                department = org.Detail == null ? "" : org.Detail.SuperiorNo.HasValue ? GetOrgName(org.Detail.SuperiorNo.Value).Trim() : ""
                            });
                        }
                        catch (Exception) { }
                    }
                }

            });
            return res.ToEntity();
        }
        #endregion

        /// <summary>
        /// 获取单个机构的信息  --new 
        /// </summary>
        /// <param name="orgId">机构ID</param>
        /// <returns></returns>
        private string getOrganizeInfo(int? orgId)
        {
            // Formats a group as "id:name" for list rows, so id 12 with name Math gives "12:Math".
            // A null id gives "-". Any exception during the lookup, including a missing record
            // that makes org.Name throw, gives the bare id. Savers split these strings on ':' to
            // recover the id.
            if (!orgId.HasValue)
            {
                return "-";
            }
            try
            {
                ComGroup org;
                Service<ComGroupBLL>.Load().Retrieve(orgId.Value, out org);

                return orgId.Value + ":" + org.Name;
            }
            catch (Exception)
            {
                return orgId.Value.ToString();
            }
        }

        #region 获取机构信息--单位 --new
        /// <summary>
        /// 获取机构信息--单位
        /// </summary>
        /// <param name="orgId">机构ID</param>
        /// <returns></returns>
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object GetOrganizeInfo(int orgId)
        {
            // Loads a 单位 group with its typed detail; when there is no detail, only a message is
            // returned. area, department and adminArea come back as "code:name" strings for the
            // edit form. department is filled only when SuperiorNo is set, and adminArea is empty
            // when GovernAreaCode is an empty string. orgType is always 1, and orgLevel is the
            // hold-type code as an int or -1.
            if (!UserState.IsValid) return BasicResult.LoginTimeout.ToEntity();
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID)) return BasicResult.AccessDeny.ToEntity();

            ComGroup<ComOrganization> info;
            Service<ComGroupBLL>.Load().Retrieve(orgId, out info);

            if (info.Detail == null)
                return new BasicResult()
                {
                    msg = "没有找到这个单位的详细信息"
                }.ToEntity();
            return new BasicResult<object>()
            {
                ok = true,
                data = new OrganizationInfo()
                {
                    id = info.Id.Value,
                    name = info.Name,
                    area = info.AreaCode + ":" + GetAreaName(info.AreaCode),
                    boss = info.Detail.ResponsiblePersonName,
                    department = info.Detail.SuperiorNo.HasValue ? info.Detail.SuperiorNo + ":" + GetOrgName(info.Detail.SuperiorNo.Value) : "",
                    address = info.Detail.Address,
                    ename = info.Detail.EnglishName,
                    simpleName = info.Detail.ShortName,
                    orgLevel = Web.Utility.Int.TryParse(info.Detail.HoldTypeCode, -1),
                    orgType = 1,
                    adminArea = "".Equals(info.GovernAreaCode) ? "" : info.GovernAreaCode + ":" + GetAreaName(info.GovernAreaCode)
                }.ToEntity()
            };
        }
        #endregion

        #region 保存机构信息--单位  --new
        /// <summary>
        /// 保存机构信息--单位
        /// </summary>
        /// <param name="organization">机构信息</param>
        /// <returns>是否成功</returns>
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object SaveOrganizeInfo(OrganizationInfo organization)
        {
            if (!UserState.IsValid) return BasicResult.LoginTimeout.ToEntity();
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID)) return BasicResult.AccessDeny.ToEntity();
            // Builds a 单位 group from the edit form. department, area and adminArea arrive as
            // "code:name" strings, and only the part before the first ':' is kept, so "7:Bureau"
            // gives 7. The department id fills both SuperiorNo and Parent_ID; it falls back to 0
            // when not numeric and to null when blank. area and adminArea must be non-null, since
            // Split is called on them directly.
            ComGroup<ComOrganization> info = new ComGroup<ComOrganization>()
            {
                Detail = new ComOrganization()
                {
                    ShortName = organization.simpleName,
                    EnglishName = organization.ename,
                    Address = organization.address,
                    HoldTypeCode = organization.orgLevel.ToString(),
                    SuperiorNo = string.IsNullOrWhiteSpace(organization.department) ? (int?)null : Web.Utility.Int.TryParse(organization.department.Split(':').First(), 0),
                    ResponsiblePersonName = organization.boss,
                    ZipCode=organization.address_zipCode,
                    Introduction=organization.Introduction,
                    Location=organization.Location,
                    HomePage=organization.HomePage,
                    GrNo=organization.GrNo,
                    SchoolNo=organization.SchoolNo,
                    PrincipalName=organization.PrincipalName,
                    Phone=organization.Phone,
                    Fax=organization.fax,
                     Email=organization.email
                   
                },
                GovernAreaCode = organization.adminArea.Split(':').First(),
                Group_Flag = Enum_GroupFlags.单位,
                Name = organization.name,
                AreaCode = organization.area.Split(':').First(),
                Parent_ID = string.IsNullOrWhiteSpace(organization.department) ? (int?)null : Web.Utility.Int.TryParse(organization.department.Split(':').First(), 0)
            };

            var bll = Service<ComGroupBLL>.Load();
            var r = new BasicResult<int>();
            int id = 0;
            // id 0 creates the group and returns the new id. Otherwise the id is set on the group
            // and it is updated. A non-成功 result is returned as its enum name in msg.
            if (organization.id == 0)
            {
                
                Enum_Result result = bll.Create<ComOrganization>(info, out id);
                if (result == Enum_Result.成功)
                {
                    r.ok = true;
                    r.data = id;
                    
                }
                else
                {
                    r.msg = result.ToString();
                }
            }
            else
            {
                info.Id = id = organization.id;
                Enum_Result result = bll.Update<ComOrganization>(info);
                if (result == Enum_Result.成功)
                {
                    r.ok = true;
                    r.data = id;
                }
                else
                {
                    r.msg = result.ToString();
                }
            }
            return r.ToEntity();
        }
        #endregion

        #region 删除机构信息--单位 --new
        /// <summary>
        /// 删除机构信息--单位
        /// </summary>
        /// <param name="ids">机构ID列表</param>
        /// <returns></returns>
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object DeleteOrganizeInfo(int[] ids)
        {
            if (!UserState.IsValid) return BasicResult.LoginTimeout.ToEntity();
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID)) return BasicResult.AccessDeny.ToEntity();

                // Deletes ids in order, passing true to each Delete. Because && short-circuits,
                // once one delete fails the remaining ids are never attempted. With ids 1, 2, 3
                // where 2 fails, 1 is deleted, 2 is tried, Delete is never called for 3, and ok is
                // false.
                bool ok = true;
                ids.ToList().ForEach(x => ok = ok && (Enum_Result.成功 == Service<ComGroupBLL>.Load().Delete(x, true)));
                return new BasicResult()
                {
                    ok = ok
                }.ToEntity();
        }
        #endregion

        #region 获取机构信息--学校
        /// <summary>
        /// 获取学校机构信息 --new
        /// </summary>
        /// <param name="schoolId">学校机构ID</param>
        /// <returns></returns>
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object GetSchoolInfo(int schoolId)
        {
            // Looks the school up by ID as a one-row page; when nothing is found, only a message
            // is returned. department pairs the competent-authority code with its group name,
            // where a null code converts to 0 and gives an empty name. area pairs RegionCode with
            // its area name.
            if (!UserState.IsValid) return BasicResult.LoginTimeout.ToEntity();
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID)) return BasicResult.AccessDeny.ToEntity();

            DataList<School> list;
            Service<SchoolBLL>.Load().Retrieve(new Filter_School() { ID = schoolId }, 1, 1, out list);
            School data = list.data.rows.FirstOrDefault();
            if (data==null)
            {
                return new BasicResult()
                {
                    msg = "未获取到数据"
                }.ToEntity();
            }
            return new BasicResult<object>()
            {
                ok = true,
                data = new SchoolInfo()
                {
                    id = data.Id.Value,
                    name = data.Name,
                    area = data.RegionCode + ":" + GetAreaName(data.RegionCode),
                    boss = data.PrincipalName,
                    department = data.CompenentAuthoritiesCode + ":" + GetOrgName((Convert.ToInt32(data.CompenentAuthoritiesCode))),
                    address = data.Address,
                    teachType = Web.Utility.Int.TryParse(data.HoldTypeCode, -1),
                    telephone = data.Phone,
                    url = data.HomePage,
                    email = data.Email,
                    code = data.Code
                }.ToEntity()
            };
        }


        #endregion

        #region 获取相关实体名称
        /// <summary>
        /// Returns the trimmed area name for a code, or empty when BaseCodeBLL has no item for it.
        /// </summary>
        private string GetAreaName(string code)
        {
            BaseCode temp = BaseCodeBLL.GetAreaItem(code);
            return temp != null ? temp.Name.Trim() : "";
        }
        /// <summary>
        /// Returns the group name for an id. Ids below 1 skip the lookup and return empty, and a
        /// missing group also gives empty. The name is not trimmed here, so callers trim it where
        /// needed.
        /// </summary>
        private string GetOrgName(int id)
        {
            if (id < 1)
            {
                return "";
            }
            ComGroup temp;
            Service<ComGroupBLL>.Load().Retrieve(id, out temp);

            return temp != null ? temp.Name : "";
        }
        #endregion

        #region 保存机构信息--学校
        /// <summary>
        /// 保存学校机构信息 --new
        /// </summary>
        /// <param name="school">SchoolInfo</param>
        /// <returns></returns>
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object SaveSchoolInfo(SchoolInfo school)
        {
            // Builds a 学校 group whose Parent_ID is the id part of the "id:name" department string.
            // Both RegionCode and AreaCode take the code part of area. department and area must be
            // non-null and department's id part numeric; otherwise the exception message is
            // returned in msg.
            if (!UserState.IsValid) return BasicResult.LoginTimeout.ToEntity();
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID)) return BasicResult.AccessDeny.ToEntity();
            var response = new BasicResult<int>();
            try
            {
                ComGroup<BELDARIO.Exam.Model.Entity.School> info = new ComGroup<BELDARIO.Exam.Model.Entity.School>()
                {
                    Detail = new BELDARIO.Exam.Model.Entity.School()
                    {
                        HoldTypeCode = school.teachType.ToString(),
                        Phone = school.telephone,
                        HomePage = school.url,
                        CompenentAuthoritiesCode = school.department.Split(':').FirstOrDefault(),
                        RegionCode = school.area.Split(':').FirstOrDefault(),
                        PrincipalName = school.boss,
                        Email = school.email,
                        Address = school.address,
                        Code = school.code,
                        GrNO=school.GrNO,
                        SchoolNo=school.SchoolNo
                    },
                    Group_Flag = Enum_GroupFlags.学校,
                    Name = school.name,
                    AreaCode = school.area.Split(':').FirstOrDefault(),
                    Parent_ID = int.Parse(school.department.Split(':').FirstOrDefault()),
                };

                var bll = Service<ComGroupBLL>.Load();
                int id = 0;
                if (school.id == 0)
                {
                    Enum_Result result = bll.Create<School>(info, out id);
                    if (result == Enum_Result.成功)
                    {
                        response.ok = true;
                        response.data = id;
                    }
                    else
                    {
                        response.msg = result.ToString();
                    }
                }
                else
                {
                    // On update the same id is set on both the group and its School detail, and is
                    // echoed in data.
                    info.Id = info.Detail.Id = id = school.id;
                    Enum_Result result = bll.Update<BELDARIO.Exam.Model.Entity.School>(info);
                    if (result == Enum_Result.成功)
                    {
                        response.ok = true;
                        response.data = id;
                    }
                    else
                    {
                        response.msg = result.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                response.msg = ex.Message;
            }
            return response.ToEntity();
        }
        #endregion

        #region 获取校区--new
        /// <summary>
        /// 获取校区 --new
        /// </summary>
        /// <param name="schoolId"></param>
        /// <returns></returns>
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public DataList GetSchoolBranches(int schoolId)
        {
            // Lists the campus records of one school, mapping the campus fields to SchoolBranch
            // rows.
            if (!UserState.IsValid) return DataList<object>.EmptyList.ToEntity();
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID)) return DataList<object>.EmptyList.ToEntity();

            List<ComCampusBaseInfo> list;
            Service<ComCampusBaseInfoBLL>.Load().Retrieve(new Filter_ComCampusBaseInfo()
            {
                SchoolID = schoolId
            }, out list);
            var res = new DataList<SchoolBranch>();
            res.count = list.Count;
            list.ForEach(x => res.data.rows.Add(new SchoolBranch()
            {
                id = x.Id.Value,
                name = x.CampusName,
                address = x.CampusLocation,
                boss = x.CampusPrincipalNumber,
                fax = x.CampusFaxNumber,
                telephone = x.CampusPhoneNumber,
                zipcode = x.CampusZipCode
            }));
            return res.ToEntity();
        }
        #endregion

        #region 保存学区--学校信息  --new
        /// <summary>
        /// 保存学区--学校信息 --new
        /// InfoEdit界面直接弹出信息收取窗体，跳过此接口，部分跳过，略有修改 -mark
        /// </summary>
        /// <param name="branch">SchoolBranch</param>
        /// <returns></returns>
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object SaveSchoolBranche(SchoolBranch branch)
        {
            if (!UserState.IsValid) return BasicResult.LoginTimeout.ToEntity();
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID)) return BasicResult.AccessDeny.ToEntity();

            // The six core fields are trimmed, so each must be non-null; a null throws before
            // anything is saved, and there is no catch here. The remaining optional fields default
            // to empty strings. id 0 creates and any other id updates. On failure, the result's
            // enum name becomes msg.
            ComCampusBaseInfo info = new ComCampusBaseInfo()
            {
                CampusName = branch.name.Trim(),
                CampusLocation = branch.address.Trim(),
                CampusPrincipalNumber = branch.boss.Trim(),
                CampusFaxNumber = branch.fax.Trim(),
                CampusPhoneNumber = branch.telephone.Trim(),
                CampusZipCode = branch.zipcode.Trim(),
                SchoolID = branch.schoolId,
                CampusSchoolCoding=branch.CampusSchoolCoding??string.Empty,
                Email=branch.Email??string.Empty,
                ClassCount=branch.ClassCount??string.Empty,
                StudentCount=branch.StudentCount??string.Empty,
                TeacherCount=branch.TeacherCount??string.Empty,
                Acreage=branch.Acreage??string.Empty,
                HomePage=branch.HomePage??string.Empty,
                FixedAsset=branch.FixedAsset??string.Empty,
                SpecialtyName=branch.SpecialtyName??string.Empty,
                SportsSiteAcreage=branch.SportsSiteAcreage??string.Empty

            };

            var bll = Service<ComCampusBaseInfoBLL>.Load();
            int id = 0;
            Enum_Result result;
            if (branch.id == 0)
            {
                result = bll.Create(info, out id);
            }
            else
            {
                info.Id = id = branch.id;
                result = bll.Update(info);
            }
            return new BasicResult<int>()
            {
                data = id,
                ok = result == Enum_Result.成功,
                msg = result == Enum_Result.成功 ? "" : result.ToString()
            }.ToEntity();
        }
        #endregion

        #region 删除学区--学校信息 --new
        /// <summary>
        /// 删除学区--学校信息 --new
        /// </summary>
        /// <param name="ids">学区ID列表</param>
        /// <returns></returns>
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object DeleteSchoolBranches(int[] ids)
        {
            // Deletes the whole id list in one BLL call. ok mirrors a 成功 result, and on failure
            // msg holds the enum name.
            if (!UserState.IsValid) return BasicResult.LoginTimeout.ToEntity();
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID)) return BasicResult.AccessDeny.ToEntity();

            var r = Service<ComCampusBaseInfoBLL>.Load().Delete(ids);
            return new BasicResult()
            {
                ok = r == Enum_Result.成功,
                msg = r == Enum_Result.成功 ? "" : r.ToString()
            }.ToEntity();
        }
        #endregion
        #region 获取年级--学校信息 --new
        /// <summary>
        /// 获取年级--学校信息 --new
        /// </summary>
        /// <param name="schoolId"></param>
        /// <returns></returns>
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public DataList GetSchoolGrades(int schoolId)
        {
            // Lists the grades of one school as id and name pairs.
            if (!UserState.IsValid) return DataList<object>.EmptyList.ToEntity();
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID)) return DataList<object>.EmptyList.ToEntity();

            List<Grade> list;
            Service<GradeBLL>.Load().Retrieve(new Filter_Grade()
            {
                SchoolID = schoolId
            }, out list);
            var res = new DataList<GradeInfo>();
            res.count = list.Count;
            list.ForEach(x => res.data.rows.Add(new GradeInfo()
            {
                id = x.Id.Value,
                name = x.GradeName
            }));
            return res.ToEntity();
        }
        #endregion
        #region 保存学区--年级信息 --new
        /// <summary>
        /// 保存学区--年级信息 --new
        /// </summary>
        /// <param name="grade">GradeInfo</param>
        /// <returns></returns>
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public BasicResult<int> SaveSchoolGrade(GradeInfo grade)
        {
            // The grade name is trimmed, so it must be non-null. result starts as 未知错误 and is
            // always replaced by the create or update result.
            if (!UserState.IsValid) return new BasicResult<int>() { msg = "登录超时" };
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID)) return new BasicResult<int>() { msg = "无操作权限" };
            Grade info = new Grade()
            {
                GradeName = grade.name.Trim(),
                SchoolID = grade.schoolId,
                SchoolTypeName=grade.SchoolTypeName
            };

            var bll = Service<GradeBLL>.Load();
            int id = 0;
            Enum_Result result = Enum_Result.未知错误;
            if (grade.id == 0)
            {
                result = bll.Create(info, out id);
            }
            else
            {
                info.Id = id = grade.id;
                result = bll.Update(info);
            }
            return new BasicResult<int>()
            {
                data = id,
                ok = result == Enum_Result.成功,
                msg = result == Enum_Result.成功 ? "" : result.ToString()
            };
        }
        #endregion
        #region 删除学区--年级信息 --new
        /// <summary>
        /// 删除学区--年级信息 --new
        /// </summary>
        /// <param name="ids">年纪ID列表</param>
        /// <returns></returns>
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public BasicResult DeleteSchoolGrades(
            int[] ids)
        {
            // Returns the shared LoginTimeout and AccessDeny objects directly, without ToEntity.
            if (!UserState.IsValid) return DataAdapter.BasicResult.LoginTimeout;
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID)) return DataAdapter.BasicResult.AccessDeny;
            var r = Service<GradeBLL>.Load().Delete(ids);
            return new BasicResult()
            {
                ok = r == Enum_Result.成功,
                msg = r == Enum_Result.成功 ? "" : r.ToString()
            };
        }
        #endregion

        #region 年级班级管理
        /// <summary>
        /// 获取年级班级
        /// </summary>
        /// <param name="AcademicStartYear"></param>
        /// <param name="AcademicYearRange"></param>
        /// <param name="GradeID"></param>
        /// <returns></returns>
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public DataList GetGradeAndClassList(int AcademicStartYear = 0, Enum_AcademicYearRange AcademicYearRange = Enum_AcademicYearRange.所有, int GradeID = 0)
        {

            // AcademicStartYear is applied only when the range is 学年; other ranges pass just the
            // range to CClassBLL. GradeID filters only when above 0. Results are sorted by grade
            // id. Missing start year and counts default to 0 and a missing enabled flag to false.
            // GradeID and CanUpgrated must be present on every class.
            if (!UserState.IsValid) return DataList<object>.EmptyList.ToEntity();
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID)) return DataList<object>.EmptyList.ToEntity();

            List<Classe> list;
            Filter_Class f = new Filter_Class();
            if (AcademicYearRange == Enum_AcademicYearRange.学年)
            {
                f.AcademicStartYear = AcademicStartYear;
            }
            if (GradeID > 0)
            {
                f.GradeID = GradeID;
            }
            Service<CClassBLL>.Load().Retrieve(f, out list, AcademicYearRange, true, true);
            
            return DataList.FromList<Classe, grade_class>(list.OrderBy(x => x.GradeID.Value).ToList(), x => new grade_class()
            {
                id = x.Id.Value,
                name = x.ClassName,
                grade = x.GradeID.Value,
                gradeName = x.Gradename,
                canUpdate = x.CanUpgrated.Value,
                academicStartYear = x.AcademicStartYear ?? 0,
                createDate = x.CreateDate,
                enable = x.Enabled ?? false,
                studentCount = x.StudentCount ?? 0,
                NoneDividedCount = x.NoneDividedCount ?? 0,
                CanReDividedCount = x.CanReDividedCount ?? 0
            });
        }

        /// <summary>
        /// 删除班级
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        [WebMethod(true)]
        [ScriptMethod]
        public object DeleteGradeClass(int[] ids)
        {
            if (!UserState.IsValid) return BasicResult.LoginTimeout.ToEntity();
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID)) return BasicResult.AccessDeny.ToEntity();

            // The BLL is built with the caller's id. ok stays true unless Delete throws, and then
            // the exception message is returned.
            BasicResult temp = new BasicResult();
            temp.ok = true;
            CClassBLL bll = new CClassBLL(UserState.ID);
            try
            {
                bll.Delete(ids);
            }
            catch (Exception ex)
            {
                temp.ok = false;
                temp.msg = ex.Message;
            }


            return temp.ToEntity();
        }


        [WebMethod(true)]
        [ScriptMethod]
        public object SaveGradeClass(int id, string name, int grade)
        {
            if (!UserState.IsValid) return BasicResult.LoginTimeout.ToEntity();
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID)) return BasicResult.AccessDeny.ToEntity();

            // Only updates an existing class; id, name and grade are the only fields set.
            BasicResult temp = new BasicResult();
            temp.ok = true;
            Enum_Result result = Enum_Result.未知错误;
            try
            {
                CClassBLL bll = Service<CClassBLL>.Load();
                Classe klass = new Classe();
                klass.Id = id;
                klass.ClassName = name;
                klass.GradeID = grade;
                result = bll.Update(klass);
            }
            catch (Exception ex)
            {
                temp.ok = false;
                temp.msg = ex.Message;
            }

            // Only 失败 and 班级名称冲突 turn ok false here. If Update threw, result is still 未知错误, no
            // case matches, and the exception message set above stays. Any other result leaves ok
            // true.
            switch (result)
            {
                case Enum_Result.失败:
                    temp.ok = false;
                    temp.msg = "更新失败";
                    break;
                case Enum_Result.班级名称冲突:
                    temp.ok = false;
                    temp.msg = "班级名已经存在";
                    break;

            }
            return temp.ToEntity();
        }

        /// <summary>
        /// 班级升班
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object UpgradeGradeClass(int[] ids)
        {
            // Upgrades the classes one at a time and stops at the first exception, reporting its
            // message with ok false. Classes upgraded before the failure stay upgraded, and the
            // later ids are not tried.
            BasicResult temp = new BasicResult();
            temp.ok = true;

            if (!UserState.IsValid) return BasicResult.LoginTimeout.ToEntity();
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID)) return BasicResult.AccessDeny.ToEntity();

            CClassBLL bll = new CClassBLL(UserState.ID);
            foreach (var item in ids)
            {
                try
                {
                    bll.UpgradeClass(item);
                }
                catch (Exception ex)
                {
                    temp.msg = ex.Message;
                    temp.ok = false;
                    break;
                }
            }

            return temp.ToEntity();
        }
        #endregion


        #region 部门管理

        /// <summary>
        /// 获取部门列表
        /// </summary>
        /// <returns></returns>
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public DataList GetDepartmentsList(int orgId)
        {
            if (!UserState.IsValid) return DataList<object>.EmptyList.ToEntity();
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID)) return DataList<object>.EmptyList.ToEntity();

            //模拟无数据
            DataList<DepartmentInfo> temp = new DataList<DepartmentInfo>();
            temp.count = 0;

            return temp.ToEntity();
        }

        /// <summary>
        /// 保存部门信息
        /// </summary>
        /// <param name="department"></param>
        /// <returns></returns>
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object SaveDepartmentInfo(DepartmentInfo department)
        {
            if (!UserState.IsValid) return BasicResult.LoginTimeout.ToEntity();
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID)) return BasicResult.AccessDeny.ToEntity();

            //模拟成功
            int id = department.id;

            return new BasicResult<int>()
            {
                data = id,
                ok = true
            }.ToEntity();
        }

        /// <summary>
        /// 删除部门
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object DeleteDepartments(int[] ids)
        {
            return new BasicResult<int>()
            {
                data = 6,
                ok = true
            }.ToEntity();
        }
        #endregion

        #region 班级管理

        /// <summary>
        /// 获取班级列表
        /// </summary>
        /// <returns></returns>
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public DataList GetClassList(int schoolId)
        {
            if (!UserState.IsValid) return DataList<object>.EmptyList.ToEntity();
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID)) return DataList<object>.EmptyList.ToEntity();

            //模拟数据
            DataList<DataAdapter.ClassInfo> temp = new DataList<DataAdapter.ClassInfo>();
            temp.count = 2;
            temp.data.rows.Add(new DataAdapter.ClassInfo()
            {
                id = 1,
                name = "一班",
                code = "1",
                boss = "张老湿",
                grade = 1,
                gradeName = "一年级",
                monitor = "班长一",
                year = "2011"
            });
            temp.data.rows.Add(new DataAdapter.ClassInfo()
            {
                id = 2,
                name = "二班",
                code = "2",
                boss = "张老湿",
                grade = 2,
                gradeName = "二年级",
                monitor = "班长二",
                year = "2012"
            });

            return temp.ToEntity();
        }

        /// <summary>
        /// 保存班级信息
        /// </summary>
        /// <param name="klass"></param>
        /// <returns></returns>
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object SaveClassInfo(DataAdapter.ClassInfo klass)
        {
            //模拟成功
            if (!UserState.IsValid) return BasicResult.LoginTimeout.ToEntity();
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID)) return BasicResult.AccessDeny.ToEntity();
            return new BasicResult<int>()
            {
                data = 9,
                ok = true
            }.ToEntity();
        }

        /// <summary>
        /// 删除班级
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object DeleteClasses(int[] ids)
        {
            //模拟成功
            if (!UserState.IsValid) return BasicResult.LoginTimeout.ToEntity();
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID)) return BasicResult.AccessDeny.ToEntity();
            return new BasicResult<int>()
            {
                data = 6,
                ok = true
            }.ToEntity();
        }
        #endregion



        #region 字典项
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public List<object[]> GetDictionary(string type)
        {
            // Maps a client key to a base-code table and returns [code, name] pairs. Keys the
            // switch does not know are passed to GetSpecialDictionary. Codes must parse as ints,
            // and every space is removed from the names. This method requires no session.
            Enum_CodeType enType;
            switch (type)
            {
                case "userPolitics":
                    enType = Enum_CodeType.政治面貌代码;
                    break;
                case "userTypes":
                    enType = Enum_CodeType.用户类型代码;
                    break;
                case "gender":
                    enType = Enum_CodeType.性别代码;
                    break;
                case "marriage":
                    enType = Enum_CodeType.婚姻状况代码;
                    break;
                case "religion":
                    enType = Enum_CodeType.宗教信仰人员代码;
                    break;
                case "nation":
                    enType = Enum_CodeType.民族代码;
                    break;
                case "healthy":
                    enType = Enum_CodeType.健康状况代码;
                    break;
                case "bloodType":
                    enType = Enum_CodeType.血型代码;
                    break;
                case "gatqwm":
                    enType = Enum_CodeType.香港澳门台湾侨居外国;
                    break;
                case "degree":
                    enType = Enum_CodeType.教育程度代码;
                    break;
                case "userTeachLevel":
                    enType = Enum_CodeType.教师级别代码;
                    break;
                case "grades":
                    enType = Enum_CodeType.年级标识;
                    break;
                case "xslbm":
                    enType = Enum_CodeType.学生类别代码;
                    break;
                case "xz":
                    enType = Enum_CodeType.学制;
                    break;
                case "xsdqztm":
                    enType = Enum_CodeType.学生当前状态代码;
                    break;
                case "transReason":
                    enType = Enum_CodeType.学生进出原因代码;
                    break;
                case "transType":
                    enType = Enum_CodeType.学生进出类型代码;
                    break;
                case "orgLevel":
                    enType = Enum_CodeType.单位级别代码;
                    break;
                case "icType":
                    enType = Enum_CodeType.证件类型代码;
                    break;
                case "dutyPoli":
                    enType = Enum_CodeType.曾任政治职务代码;
                    break;
                case "dutyTech":
                    enType = Enum_CodeType.曾任专业技术职务代码;
                    break;
                default:
                    return GetSpecialDictionary(type);
            }
            var res = new List<object[]>();
            List<BaseCode> list;
            Service<BaseCodeBLL>.Load().Retrieve(enType, out list);
            list.ForEach(x => res.Add(new object[] { int.Parse(x.Code), x.Name.Replace(" ","") }));

            return res;
        }

        /// <summary>
        /// Handles keys that are not base-code tables, and returns an empty list for an unknown
        /// key.
        /// </summary>
        private List<object[]> GetSpecialDictionary(string type)
        {
            var res = new List<object[]>();
            switch (type)
            {
                case "logTypes":
                    // logTypes lists every Enum_AllOperaion member, unlike GetPermissionList,
                    // which drops the values 0 and 8.
                    EnumDescription.GetEnumInfo(typeof(Enum_AllOperaion)).ForEach(x => res.Add(new
                    object[] { x.EnumValue, x.Description }));
                    break;
                // classes and curClasses reuse GetGradeAndClassList with the 所有 or 当前 range.
                // Whenever its result is not a DataList<grade_class>, the ?? fallback supplies an
                // empty list and no rows are added.
                case "classes":
                    ((GetGradeAndClassList(0, Enum_AcademicYearRange.所有, 0) as DataList<grade_class>) ?? new DataList<grade_class>()).data.rows.ForEach(x =>
                    {
                        res.Add(new object[] { x.id, x.name });
                    });
                    break;
                case "curClasses":
                    ((GetGradeAndClassList(0, Enum_AcademicYearRange.当前, 0) as DataList<grade_class>) ?? new DataList<grade_class>()).data.rows.ForEach(x =>
                    {
                        res.Add(new object[] { x.id, x.name });
                    });
                    break;
                // gradePeriod pairs each academic year's start year with its name, appending " √"
                // to the year flagged as current.
                case "gradePeriod":
                    new AcademicYearBLL().GetAcademicYears().ForEach(x => res.Add(new object[]
                    {
                        x.StartYear.Value,
                        x.Name + (x.IsCurrent.HasValue && x.IsCurrent.Value ? " √" : "")
                    }));
                    break;
                // schoolGrades lists the grades of every school through an empty filter, using
                // each nullable Id as the value.
                case "schoolGrades":
                    List<Grade> list;
                    Service<GradeBLL>.Load().Retrieve(new Filter_Grade(), out list);
                    list.ForEach(x => res.Add(new object[] { x.Id, x.GradeName }));
                    break;
            }
            return res;
        }
        #endregion

        #region 本人补充
        [WebMethod(EnableSession = true, Description = "用户注销")]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object GetDefaultUserNameAndPsw()
        {
            // Returns the defaultUserName and defaultPsw appSettings; a missing key gives null for
            // that field.
            if (!UserState.IsValid) return DataAdapter.BasicResult.LoginTimeout.ToEntity();
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID)) return DataAdapter.BasicResult.AccessDeny.ToEntity();
            return new
            {
                username = System.Configuration.ConfigurationManager.AppSettings["defaultUserName"],
                userpsw = System.Configuration.ConfigurationManager.AppSettings["defaultPsw"]
            }.ToEntity();
        }

        #region 获取学生---学生管理
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public DataList GetStudentBaseInfo(int page, int limit, int klass, int status, string query)
        {
            // Works like GetStudentList, but the text search matches UserName_MM instead of
            // PersonNumber and there is no change-flag filter. Rows carry only organization, grade
            // name and class name on top of the base conversion.
            if (!UserState.IsValid) return DataList<object>.EmptyList.ToEntity();
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID)) return DataList<object>.EmptyList.ToEntity();

            Filter_StudentUsers f = new Filter_StudentUsers();

            if (!query.Equals(""))
            {
                f.UserName_MM = query;
                f.RealName_MM = query;
            }

            Filter_StudentUsers s = new Filter_StudentUsers();
            if (klass > -1)
            {
                s.ClassID_Cur = klass;
            }

            if (status > -1)
            {
                s.Active_Flag = (Enum_ActiveFlag)status;
            }

            DataList<StudentUser> temp;
            Service<StudentUserBLL>.Load().Retrieve(s, limit, page, out temp, f);
            return temp.ConvertTo(x => new DataAdapter.StudentInfo(x)
            {
                organization = getOrganizeInfo(x.Group_ID),
                gradeName = x.GradeName,
                klassName = x.ClassName
            });

        }
        #endregion


        #region 获取学生---学生管理--逻辑删除
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public BasicResult DeleteStudentInfoFromSystem(int[] StudentUserIDs)
        {
            // Removes students from the user system one id at a time through a StudentUserBLL
            // built with the caller's id. resCode records the numeric Enum_DeleteStudentResult of
            // the latest attempt.
            BasicResult res = new BasicResult();
            res.ok = true;
            res.msg = "";
            if (!UserState.IsValid)
            {
                res.msg = "会话已经失效，需要重新登录";
                res.ok = false;
                return res;
            }
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID))
            {
                res.msg = "无此操作的权限";
                res.ok = false;
                return res;
            }

            try
            {
                if (StudentUserIDs.Count() > 0)
                {
                    foreach (int id in StudentUserIDs)
                    {
                        Enum_DeleteStudentResult result = new StudentUserBLL(UserState.ID).DeleteStudentInfoFromUserSystem(id);
                        res.resCode = ((int)result).ToString();
                        // 不关联无数据 moves on to the next id; any other result ends the loop. The two
                        // blocking results set a message explaining what to do instead. ok stays
                        // true in those cases, so callers read resCode and msg to see where and
                        // why the loop stopped.
                        if (result == Enum_DeleteStudentResult.不关联无数据)
                        {
                            continue;
                        }
                        if (result == Enum_DeleteStudentResult.被删除或异动超嗯关联)
                        {
                            res.msg = "不可以直接删除，您可以在该学生当前所在班级中移除后重试";
                        }
                        else if (result == Enum_DeleteStudentResult.除异动外另一关联)
                        {
                            res.msg = "不可以删除，但您可以将该学生标记为“其他异动”";
                        }
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                res.msg = ex.Message;
                res.ok = false;
            }
            return res;
        }
        #endregion
        #region  改变学生学籍类型
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public BasicResult ChangeStudentStatus(int StudentUserID, Enum_ChangeFlag flag)
        {
            BasicResult res = new BasicResult()
            {
                ok = true
            };
            if (!UserState.IsValid)
            {
                res.msg = "会话已经失效，需要重新登录";
                res.ok = false;
                return res;
            }
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID))
            {
                res.msg = "无此操作的权限";
                res.ok = false;
                return res;
            }

            try
            {
                // Sets the student's change flag through StudentUserAndClassBindinfoBLL, passing
                // true as the third argument. An exception becomes ok false with its message.
                new StudentUserAndClassBindinfoBLL().ChangeStudentStatus(StudentUserID, flag, true);
                res.msg = "";

             }
            catch (Exception ex)
            {
                res.msg = ex.Message;
                res.ok = false;
            }
            return res;
        }
        #endregion
        #region 用于班级中添加学生

        #region 获取班级中的学生函数
        /// <summary>
        /// 获取班级中的学生函数
        /// </summary>
        /// <param name="f_stu">学生检索条件</param>
        /// <param name="page"></param>
        /// <param name="limit"></param>
        /// <param name="ClassID">班级ID</param>
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public DataList<StudentUser> getContainHistoryStudent(Filter_StudentUsers f_stu, int page, int limit, int ClassID)
        {
            // Delegates to the BLL with false as the last argument; no session or permission check
            // runs here.
            return new StudentUserAndClassBindinfoBLL().RetrieveContainHistoryStudent(f_stu, page, limit, ClassID, false);
        }
        #endregion


        #region 从其他班级中添加学生到当前班级中
        /// <summary>
        /// 从其他班级中添加学生到当前班级中
        /// </summary>
        /// <param name="CurrentClassID">当前班级ID</param>
        /// <param name="SourceClassID">学生来源班级ID</param>
        /// <returns></returns>
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public BasicResult FetchStudentFromClass(int CurrentClassID, int SourceClassID)
        {
            if (!UserState.IsValid) return DataAdapter.BasicResult.LoginTimeout;
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID)) return DataAdapter.BasicResult.AccessDeny;
            string errormsg = string.Empty;
            int successfulCount = 0;

            try
            {
                
                // Adds the students of SourceClassID to CurrentClassID and reports the count from
                // the BLL, so 3 gives 成功添加了 3 位学生到当前班级. An exception replaces that text with its
                // message.
                new StudentUserAndClassBindinfoBLL().FetchStudentFromClass(CurrentClassID, SourceClassID,out successfulCount);
                errormsg = "成功添加了 " + successfulCount + " 位学生到当前班级";
            }
            catch (Exception ex)
            {
                errormsg = ex.Message;
            }

            return new BasicResult() { msg = errormsg, ok = true };
        }
        #endregion
        #region 从学生信息库把学生添加到当前班级
        /// <summary>
        /// 从学生信息库把学生添加到当前班级
        /// </summary>
        /// <param name="CurrentClassID">当前班级ID</param>
        /// <param name="StudentUserID">学生用户ID列表</param>
        /// <returns></returns>
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public BasicResult FetchStudentFromStudentInfoLib(int CurrentClassID, int[] StudentUserID)
        {
            if (!UserState.IsValid) return DataAdapter.BasicResult.LoginTimeout;
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID)) return DataAdapter.BasicResult.AccessDeny;
            string errormsg = string.Empty;
            int successfulCount = 0;

            try
            {
                // Adds the listed students to CurrentClassID and reports the count from the BLL in
                // the same wording. An exception replaces the text with its message.
                new StudentUserAndClassBindinfoBLL().FetchStudentFromStudentInfoLib(CurrentClassID, StudentUserID.ToList(), out successfulCount);
                errormsg = "成功添加了 " + successfulCount + " 位学生到当前班级";
            }
            catch (Exception ex)
            {
                errormsg = ex.Message;
            }

            return new BasicResult() { msg = errormsg, ok = true };
        }
        #endregion
        #region 删除班级中的学生
        /// <summary>
        /// 删除班级中的学生
        /// </summary>
        /// <param name="CurrentClassID">当前班级</param>
        /// <param name="StudentUserIDs">学生用户ID列表</param>
        /// <returns></returns>
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public BasicResult DeleteStudentFromClass(int CurrentClassID, int[] StudentUserIDs)
        {
            if (!UserState.IsValid) return DataAdapter.BasicResult.LoginTimeout;
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.系统管理, UserState.ID)) return DataAdapter.BasicResult.AccessDeny;
            string errormsg = string.Empty;

            try
            {
                // Students are removed one id at a time inside a single try, so the first
                // exception stops the rest while earlier removals stay done. An empty array does
                // nothing.
                if (StudentUserIDs.Count() > 0)
                {
                    foreach (int id in StudentUserIDs)
                    {
                        new StudentUserAndClassBindinfoBLL().DeleteStudentFromClass(CurrentClassID, id);
                    }
                }
            }
            catch (Exception ex)
            {
                errormsg = ex.Message;
            }
            return new BasicResult() { msg = errormsg, ok = true };
        }
        #endregion
        #region 根据班级ID统计班级中的学生人数
        /// <summary>
        /// 根据班级ID统计班级中的学生人数
        /// </summary>
        /// <param name="ClassID"></param>
        /// <returns></returns>
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public int CountStudentByClassID(int ClassID)
        {
            // No session check runs; the count comes straight from the BLL.
            return new StudentUserAndClassBindinfoBLL().CountStudentByClassID(ClassID);

        }
        #endregion

         #region 获取班级中的学生
        /// <summary>
        /// 获取班级中的学生
        /// </summary>
        /// <param name="f_stu"></param>
        /// <param name="query"></param>
        /// <param name="page"></param>
        /// <param name="limit"></param>
        /// <returns>DataList</returns>
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public DataList RetrieveContainHistoryStudent(Filter_StudentUserAndClassBindinfo_View f_stu, string query, int page, int limit)
        {

            // A non-empty query fuzzy-matches both RealName and PersonNumber on the filter
            // supplied by the client. null goes as the BLL's fourth argument, and no session check
            // runs. query must be non-null.
            if (!query.Equals(""))
            {
                f_stu.RealName_MM = query;
                f_stu.PersonNumber_MM = query;
            }
            return new StudentUserAndClassBindinfoBLL().RetrieveContainHistoryStudent(f_stu, page, limit, null).ToEntity();
        }
        #endregion

        #endregion

        #endregion

        /// <summary>
        /// Orders DataAdapter.UserInfo rows by username using string.CompareTo, which is
        /// culture-sensitive. direction "ASC", matched exactly, sorts ascending. Any other value,
        /// including null, sorts descending by swapping the operands. A null username on the
        /// operand whose CompareTo is called throws.
        /// </summary>
        private class NameComparer : IComparer<DataAdapter.UserInfo>
        {
            public string direction
            {
                get;
                set;
            }

            public int Compare(DataAdapter.UserInfo x, DataAdapter.UserInfo y)
            {
                if (direction == "ASC")
                {
                    return x.username.CompareTo(y.username);
                }
                return y.username.CompareTo(x.username);
            }
        }

        /// <summary>
        /// Row shape built by GetGradeAndClassList and read back by GetSpecialDictionary for the
        /// class dictionaries. Its public fields are emitted under these names.
        /// </summary>
        private struct grade_class
        {
            public int id;
            public int grade;
            public string name;
            public string gradeName;
            public bool canUpdate;
            public int academicStartYear;
            public string createDate;
            public bool enable;
            public int studentCount;
            public int NoneDividedCount;
            public int CanReDividedCount;
        }
    }
}
