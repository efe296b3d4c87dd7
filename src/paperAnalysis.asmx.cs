/*
 * Exposes exam statistics as web methods: paper difficulty, school standard deviation and rank,
 * score distribution, problem difficulty, exam-scope statistics, top schools and a Word export.
 * Methods with session enabled first classify the current user through
 * GetAdminTypeByExamIdAndUserId. That value decides which query runs: exam managers get all
 * schools, group managers get the top ten returned for their user id, and others get nothing. Most
 * results are packed into a typed DataList with rows and a count, then returned through ToEntity.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.Script.Services;
using System.Web.Services;


using BLL = BELDARIO.Exam.BLL;
using Entity = BELDARIO.Exam.Model.Entity; // "Model" would name the namespace Web.Model


using DataAdapter;
using BELDARIO.Exam.BLL;
using System.Web.SessionState;
using BELDARIO.Exam.BLL.OtherComponents;


namespace Web
{
    /// <summary>
    /// ScriptService lets script call these methods. Methods marked with ScriptMethod return JSON,
    /// and EnableSession is set on the methods that read UserState.ID.
    /// </summary>
    [WebService(Namespace = "http://exam.example/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    [System.Web.Script.Services.ScriptService]
    public class paperAnalysis : System.Web.Services.WebService, IRequiresSessionState
    {
        /// <summary>
        /// 考试管理员
        /// </summary>
        private const int RESULT_ADMIN = 2;
        /// <summary>
        /// 学校管理员
        /// </summary>
        private const int SCHOOL_ADMIN = 1;
        /// <summary>
        /// 不是管理员
        /// </summary>
        private const int NOTADMIN = 0;
        /// <summary>
        /// top10
        /// </summary>
        private const int TOPNumber = 10;

        #region 获取试卷难度分析
        /// <summary>
        /// 获取试卷难度分析
        /// </summary>
        /// <param name="examId">考试ID</param>
        /// <returns></returns>
        [WebMethod]
        public DataList GetPaperDifficulties(int examId)
        {
            // Session is not enabled here; count is the number of papers returned for the exam.
            DataList<Entity.ExamPaper> result = new DataList<Entity.ExamPaper>();
            BLL.ExamPaperBLL bll = new BLL.ExamPaperBLL();
            result.data = new DataList<Entity.ExamPaper>.DataTable() { rows = bll.RetrieveExamPapersByExamId(examId).ToList() };
            result.count = result.data.rows.Count;
            return result.ToEntity();
        }
        #endregion

        #region 标准偏差
        /// <summary>
        /// 标准偏差
        /// </summary>
        /// <param name="examId">考试ID</param>
        /// <param name="areaCode">区县代码</param>
        /// <returns>学校名称-标准偏差,年级平均分,方差</returns>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public DataList GetSchoolStandardDeviation(int examId,string areaCode=null)
        {
            DataList<SchoolStandardDeviation> result = new DataList<SchoolStandardDeviation>();
            BLL.SchoolExamScoreInfoBLL bll = new BLL.SchoolExamScoreInfoBLL();
            // A user who is neither kind of admin matches neither branch, so data stays an empty
            // list and count is 0. areaCode filters only the exam-manager query; the other branch
            // always asks for at most TOPNumber (10) schools.
            int adminType = GetAdminTypeByExamIdAndUserId(examId, UserState.ID);
            var data = new List<Entity.SchoolExamScoreInfo>();
            if (adminType == RESULT_ADMIN)
            {
                data = bll.RetrieveByExamId(examId, areaCode).ToList();
            }
            else if (adminType == SCHOOL_ADMIN)
            {
                data = bll.RetrieveTopBySchoolAdminUserID(examId, UserState.ID, TOPNumber).ToList();
            }
            
            result.data = new DataList<SchoolStandardDeviation>.DataTable();
            // Only the deviation-related fields are copied into SchoolStandardDeviation, so no
            // other score info reaches the client.
            result.data.rows = data.ConvertAll(item => 
                new SchoolStandardDeviation()
                {
                    Avarage = item.Avarage,
                    ExamName = item.ExamName,
                    SchoolName = item.SchoolName,
                    StandardDeviation = item.StandardDeviation,
                    StudentsCount = item.StudentsCount,
                    Variance = item.Variance
                });
            result.count = result.data.rows.Count;
            return result.ToEntity();
        }
        #endregion

        #region 学校名次
        /// <summary>
        /// 学校名次
        /// </summary>
        /// <param name="examId">考试ID</param>
        /// <param name="areaCode">区县代码</param>
        /// <param name="pageindex">当前页</param>
        /// <param name="pagesize">页大小</param>
        /// <returns>学校名称-平均分-最高分-最低分-排位</returns>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public DataList GetSchoolRank(int examId, string areaCode, int pageindex, int pagesize)
        {
            int adminType = GetAdminTypeByExamIdAndUserId(examId, UserState.ID);
            DataList<SchoolRank> result = new DataList<SchoolRank>();
            BLL.SchoolExamScoreInfoBLL bll = new BLL.SchoolExamScoreInfoBLL();
            int resultCount = 0;
            var data = new List<Entity.SchoolExamScoreInfo>();
            if (adminType == RESULT_ADMIN)
            {
                // Only this branch is paged. Its out parameter holds the total across all pages
                // and becomes count below, while the other branch ignores pageindex and pagesize.
                data = bll.RetrieveByExamId(examId, areaCode, pageindex, pagesize, out resultCount).ToList();
            }
            else if (adminType == SCHOOL_ADMIN)
            {
                data = bll.RetrieveTopBySchoolAdminUserID(examId, UserState.ID, TOPNumber).ToList();
            }
            result.data = new DataList<SchoolRank>.DataTable();
            result.data.rows = data.ConvertAll(item =>
                new SchoolRank()
                {
                    Avarage = item.Avarage,
                    SchoolName = item.SchoolName,
                    MaxScore = item.MaxScore,
                    MinScore = item.MinScore,
                    Rank = item.Rank
                });
            // For example, with 45 matching schools and pagesize 20, an exam manager gets 20 rows
            // but count 45, so the client can page. In every other case count is the number of
            // rows.
            result.count = adminType == RESULT_ADMIN ? resultCount : result.data.rows.Count;
            return result.ToEntity();
        }
        #endregion

        #region 试卷得分分析
        /// <summary>
        /// 试卷得分分析
        /// </summary>
        /// <param name="examId">考试ID</param>
        /// <param name="schoolId">学校ID</param>
        /// <returns></returns>
        [WebMethod]
        public object GetScoreDistribution(int examId, string schoolId)
        {
            // The ten fixed labels of width 10 are sent as x and the BLL's counts as y, paired by
            // position.
            string[] ScoreRange = { "0-10", "10-20", "20-30", "30-40", "40-50", "50-60", "60-70", "70-80", "80-90", "90-100" };
            BLL.SchoolExamScoreInfoBLL bll = new BLL.SchoolExamScoreInfoBLL();
            int? _schoolId = null;
            string name;
            IEnumerable<int> studentCounts;
            // An empty schoolId or "-1" means no school is chosen, so the counts without a school
            // id are used under the name 全市. Any other value must parse as an int, or int.Parse
            // throws.
            if (!string.IsNullOrEmpty(schoolId) && schoolId != "-1")
            {
                _schoolId = int.Parse(schoolId);
                var tmp = bll.RetrieveScoreDistribution(examId, _schoolId.Value);
                name = tmp.SchoolName;
                studentCounts = tmp.ScoreDistribution_int;
            }
            else
            {
                studentCounts = bll.RetrieveScoreDistribution(examId);
                name = "全市";
            }
            var exam = new BLL.ExamBLL().RetrieveExamById(examId);
            return new { x = ScoreRange, y = studentCounts, title = exam.ExamName, sname = name };
        }
        #endregion

        #region 试卷题目难度分析
        /// <summary>
        /// 获取试卷题目难度分析
        /// </summary>
        /// <param name="examId">考试ID</param>
        /// <param name="hardestTopTen">是否获取最难的题Top10</param>
        /// <param name="kpId">考试范围id</param>
        /// <returns></returns>
        [WebMethod]
        public DataList GetPaperProblemDifficulty(int examId, bool hardestTopTen,int kpId)
        {
            DataList<Entity.ExamProblems> result = new DataList<Entity.ExamProblems>();
            BLL.ExamProblemsBLL bll = new BLL.ExamProblemsBLL();
            // TOPNumber limits the list to ten problems ordered by score, and hardestTopTen is
            // passed through as the flag documented above.
            result.data.rows=bll.RetrieveExamProblems(examId, kpId, null, TOPNumber, BLL.ExamProblemsBLL.OrderBy.Score, hardestTopTen).ToList();
            // Problem content is cut to at most 30 characters: a 45-character text keeps its first
            // 30, and a 12-character one is unchanged.
            result.data.rows.ForEach(item => item.ProblemContent = item.ProblemContent.Substring(0, item.ProblemContent.Length > 30 ? 30 : item.ProblemContent.Length));
            result.count = result.data.rows.Count;
            return result.ToEntity();
        }
        #endregion

        #region 试卷考试范围统计信息
        /// <summary>
        /// 试卷考试范围统计信息
        /// </summary>
        /// <param name="examId"></param>
        /// <param name="schoolId"></param>
        /// <returns></returns>
        [WebMethod]
        public DataList GetExamKp(int examId, int? schoolId)
        {
            //学校id为null时返回的是全市的考试范围统计信息
            DataList<Entity.ExamKP> result = new DataList<Entity.ExamKP>();
            BLL.ExamKPBLL bll = new BLL.ExamKPBLL();
            if (schoolId == -1) //兼容前台上下文菜单的iconMenu里面的不要选择学校的效果
            {
                schoolId = null;
            }
            result.data.rows=bll.RetreieveByExamIdAndSchoolId(examId, schoolId).ToList();
            result.count = result.data.rows.Count;
            //设置精度
            result.data.rows.ForEach(item =>
                {
                    // Math.Round uses banker's rounding by default, so a midpoint goes to the even
                    // digit. An average of 72.25 rounded to one place becomes 72.2, and a score
                    // rate of 0.87654 becomes 0.877.
                    item.KPAvarageScore = Math.Round(item.KPAvarageScore.Value, 1);
                    item.KPTotoalScore = Math.Round(item.KPTotoalScore.Value, 1);
                    item.KPScoreRate = Math.Round(item.KPScoreRate.Value, 3);
                });            
            //设置对象有效性值
            return result.ToEntity();
        }
        #endregion

        /*下面的方法只针对教育局管理员或专门负责学校成绩统计的管理员*/

        /// <summary>
        /// 获取出成绩的学校Top10
        /// </summary>
        /// <param name="examId">考试ID</param>
        /// <returns>学校ID-学校名字</returns>
        [WebMethod(EnableSession=true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object GetTopTenSchools(int examId)
        {
            // The BLL is obtained through Service<T>.Load(). At most TOPNumber schools for the
            // current user are returned as id and name pairs, and ok is always true, even for an
            // empty list.
            var schools=Service<BLL.SchoolExamScoreInfoBLL>
                .Load()
                .RetrieveTopBySchoolAdminUserID(examId, UserState.ID ,TOPNumber)
                .ToList();
            return new BasicResult<List<IdAndName>>()
            {
                data=schools.ConvertAll(item=>new IdAndName(){Id=item.SchoolId.Value,Name=item.SchoolName}),
                ok=true
            }.ToEntity();
        }

        /// <summary>
        /// 获取当前管理员类型
        /// </summary>
        /// <param name="examId">考试ID</param>
        /// <returns>2-表示市级管理员;1-学校管理员;0-不是管理员</returns>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object GetAdminType(int examId)
        {
            // Wraps the private check, so the client gets the same 2, 1 or 0 the service methods
            // use to choose their queries.
            return new { value = GetAdminTypeByExamIdAndUserId(examId, UserState.ID) };
        }
        /// <summary>
        /// 根据教师id和考试id获取当前管理员类型
        /// </summary>
        /// <param name="examId">考试ID</param>
        /// <returns>2-表示市级管理员;1-学校管理员;0-不是管理员</returns>
        private int GetAdminTypeByExamIdAndUserId(int examId, int userId)
        {
            int adminType;
            BLL.ExamIdentityUserBindInfosBLL bll = new BLL.ExamIdentityUserBindInfosBLL();
            // Being a manager of this exam under either of the two identity types checked here
            // takes priority over everything else. Only when neither matches is the user tested
            // for managing at least one group.
            if (bll.IsManagerOfExam(examId, userId, BELDARIO.Exam.Enum.Enum_ExamIdentityType.教育局考试管理员) ||
                bll.IsManagerOfExam(examId, userId, BELDARIO.Exam.Enum.Enum_ExamIdentityType.教育局考试技术管理员))
            {
                adminType = RESULT_ADMIN;
            }
            else if (Service<BLL.ComGroupBLL>.Load().GetManagingGroupOfUserID(userId).Count > 0)
            {
                adminType = SCHOOL_ADMIN;
            }
            else
            {
                adminType = NOTADMIN;
            }
            return adminType;
        }


        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object ExportExamAnalysis(int examId)
        {
            // Non-admins get ok false, and no file is written.
            if (GetAdminTypeByExamIdAndUserId(examId, UserState.ID) == NOTADMIN)
            {
                return new { ok = false }.ToEntity();
            }
            // The document is written to a physical path under ~/temp named by exam id, so every
            // export of one exam targets the same file. The client receives the matching
            // site-absolute URL, not the disk path.
            var path = this.Server.MapPath("~/temp/") + examId + "_score.docx";
            ExportScoreStatics.Export(examId, path);
            return new { ok = true, path = VirtualPathUtility.ToAbsolute("~/temp/") + examId + "_score.docx" }.ToEntity();
        }
    }
}
