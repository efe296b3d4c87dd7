/*
 * Static accessors over the current request's session that hold the logged-in account's name, ID,
 * number, type, school, sex and related values. Set writes these session keys at login, and the
 * getters read them back. When IsValid finds no session or no userId key, the getters return an
 * empty string, 0 or a default enum. Every member goes through HttpContext.Current, so callers
 * must run on a request thread with session enabled.
 */
using System;
using System.Web;

namespace Web
{
    /// <summary>
    /// 存储用户登录后的状态。包括：登录名、Id、IP、登录类型、工号等信息。
    /// 需要判断用户是否登录优先检查IsValid属性是否为真
    /// 所有属性均设计为static类型。
    /// </summary>
    public static class UserState
    {
        #region "Properties"
        /// <summary>
        /// 判断Session是否为空，不为空表示用户已登录。
        /// </summary>
        public static bool IsValid
        {
            get
            {
                // Login is decided by the userId key alone; the other keys are not checked.
                return HttpContext.Current != null && HttpContext.Current.Session != null && HttpContext.Current.Session["userId"] != null;
            }
        }
        /// <summary>
        /// 返回登录用户的登录名
        /// </summary>
        public static string Name
        {
            get
            {
                if (IsValid == false) return "";

                return (string)HttpContext.Current.Session["userName"];
            }
        }
        /// <summary>
        /// 登录用户的Id
        /// </summary>
        public static int ID
        {
            get
            {
                if (IsValid == false) return 0;

                // Set stores an int under userId, so the unboxing cast to int matches what was
                // written.
                return (int)HttpContext.Current.Session["userId"];
            }
        }
        /// <summary>
        /// 登录用户的工号
        /// </summary>
        public static string SN
        {
            get
            {
                if (IsValid == false) return "";

                // The key name ends with a dot and must match the key Set writes.
                return (string)HttpContext.Current.Session["userNo."];
            }
        }

        /// <summary> 
        /// 中心模式服务器的考点编号
        /// </summary>
        public static string CenterServiceID
        {
            get
            {
                // Unlike the login-bound getters, this does not check IsValid. It returns empty
                // only when its own key is missing, so it can be set and read before login.
                if (HttpContext.Current.Session["centerServiceID"] == null)
                {
                    return "";
                }

                return (string)HttpContext.Current.Session["centerServiceID"];
            }
            set
            {
                HttpContext.Current.Session["centerServiceID"] = value;
            }
        }
        /// <summary>
        /// 登录账户所对应的学校/考点名称
        /// </summary>
        public static string SchoolName
        {
            get
            {
                if (IsValid == false) return "";

                return (string)HttpContext.Current.Session["SchoolName"];
            }
        }
        /// <summary>
        /// 学校所在地级市/直辖市
        /// </summary>
        public static string ParentOrgName
        {
            get
            {
                if (IsValid == false) return "";

                return (string)HttpContext.Current.Session["ParentOrgName"];
            }
        }
        /// <summary>
        /// 学校代码
        /// </summary>
        public static string Code
        {
            get
            {
                // Also independent of IsValid, and it can be set apart from Set.
                if (HttpContext.Current.Session["Code"] == null)
                {
                    return "";
                }

                return (string)HttpContext.Current.Session["Code"];

            }
            set
            {
                HttpContext.Current.Session["Code"] = value;
            }
        }


        public static BELDARIO.Exam.Enum.Enum_Sex Sex
        {
            get
            {
                // Not logged in gives Both, and logged in without a Sex key gives Female.
                // Otherwise the stored value's ToString name is parsed back into the enum.
                if (IsValid == false) return BELDARIO.Exam.Enum.Enum_Sex.Both;
                if (HttpContext.Current.Session["Sex"] != null)
                {
                    return (BELDARIO.Exam.Enum.Enum_Sex)Enum.Parse(typeof(BELDARIO.Exam.Enum.Enum_Sex), HttpContext.Current.Session["Sex"].ToString());
                }
                else
                {
                    return BELDARIO.Exam.Enum.Enum_Sex.Female;
                }
            }
        }
        /// <summary>
        /// 设置当前会话用户的状态
        /// </summary>
        /// <param name="name">账户名称</param>
        /// <param name="id">账户Id</param>
        /// <param name="no">账户编号</param>
        /// <param name="type">账户类型</param>
        /// <param name="schoolName">对应的学校/考点</param>
        /// <param name="parentOrgName">对应的组织的直接上级名称</param>
        /// <param name="code">对应的组织的代码</param>
        public static void Set(string name, int id, string no, string type, BELDARIO.Exam.Enum.Enum_Sex sex, string schoolName, string parentOrgName = "", string code = "")
        {
            // Writes every profile key, so a later call replaces all values from an earlier login
            // in this session.
            HttpContext.Current.Session["userName"] = name;
            HttpContext.Current.Session["userId"] = id;
            HttpContext.Current.Session["userNo."] = no;
            HttpContext.Current.Session["userType"] = type;
            HttpContext.Current.Session["SchoolName"] = schoolName;
            HttpContext.Current.Session["Sex"] = sex;
            HttpContext.Current.Session["Code"] = code;
            HttpContext.Current.Session["ParentOrgName"] = parentOrgName;
        }

        /// <summary>
        /// This overload also stores randomType but leaves SchoolName, Sex, Code and ParentOrgName
        /// as they already were in the session.
        /// </summary>
        public static void Set(string name, int id, string no, string type, string randomType)
        {
            HttpContext.Current.Session["userName"] = name;
            HttpContext.Current.Session["userId"] = id;
            HttpContext.Current.Session["userNo."] = no;
            HttpContext.Current.Session["userType"] = type;
            HttpContext.Current.Session["randomType"] = randomType;
        }
        /// <summary>
        /// 当前账户类型
        /// </summary>
        public static string Type
        {
            get
            {
                if (IsValid == false) return "";

                // ScoreMgr compares this value with CompanyAdmin and OrgnizationAdmin to choose
                // its score-publishing filter.
                return (string)HttpContext.Current.Session["userType"];
            }
        }
        /// <summary>
        /// 当前指定穿插的方式
        /// </summary>
        public static string RandomType
        {
            get
            {
                // Returns empty before login, even though the setter writes the key without any
                // login check.
                if (IsValid == false) return "";

                return (string)HttpContext.Current.Session["randomType"];
            }
            set
            {
                HttpContext.Current.Session["randomType"] = value;
            }
        }
        /// <summary>
        /// 用户试图登录的IP
        /// </summary>
        public static string IP
        {
            get
            {
                // REMOTE_ADDR is the address of the directly connected client, read from the
                // request rather than the session.
                return HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"];
            }
        }

        public static string UserNo
        {
            get
            {
                // Reads a request server variable, not the session key that Set writes.
                return HttpContext.Current.Request.ServerVariables["userNo."];
            }
        }
        /// <summary>
        /// 当前账户可以管理的组织机构范围
        /// </summary>
        public static BELDARIO.Exam.Enum.Enum_PurviewScope CurrentPurviewScope
        {
            get
            {
                // Always returns NULL, whatever the session holds.
                return BELDARIO.Exam.Enum.Enum_PurviewScope.NULL;
            }
        }
        #endregion
    }
}
