/*
 * Serves AJAX calls for exam management as an HTTP handler, and serves them only while
 * UserState.IsValid holds. The "method" request parameter picks one operation: delete, grade or
 * class dropdown data, save an exam or exercise, exam details, open or close, open a big exam, or
 * fetch an error message. Each helper creates its business-layer object for the current user ID
 * and returns raw JSON text, either a quoted string or an object. ProcessRequest wraps that text
 * as {"result":...}, except for getErrMsg, which writes its own JSON. JSON is built by string
 * concatenation, and user-visible text passes through JavaScriptStringEncode.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.SessionState;

using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;

namespace Web
{
    /// <summary>
    /// IRequiresSessionState makes ASP.NET load read-write session state for this handler.
    /// </summary>
    public class ExamMgrAshx : System.Web.IHttpHandler, IRequiresSessionState
    {

        public void ProcessRequest(System.Web.HttpContext context)
        {
            context.Response.ContentType = "text/json";
            string result = string.Empty;
            if (UserState.IsValid)
            {
                // A missing or unrecognised method matches no case, so result stays empty and the
                // response is {"result":}.
                string method = context.Request["method"];
                switch (method)
                {
                    case "delete":
                        // Element ids arrive with an "exam" prefix, e.g. "exam42". Stripping it
                        // leaves 42 for Convert.ToInt32.
                        result = this.Delete(Convert.ToInt32(context.Request["id"].Replace("exam", "")));
                        break;
                    case "init_GradesList":
                        result = Init_GradesList();
                        break;
                    case "init_ClassesList":
                        result = Init_ClassesList(context.Request["gradeId"]);
                        break;
                    case "save"://创建考试或练习
                        // Builds the entity straight from form fields, with ExamPassword always
                        // empty. An unparseable date or number throws here, before any save
                        // starts, and nothing in this handler catches it.
                        BELDARIO.Exam.Model.Entity.Exams exam = new BELDARIO.Exam.Model.Entity.Exams
                        {
                            CreaterID = UserState.ID,
                            ExamEndTime = DateTime.Parse(context.Request["endtime"]),
                            ExamName = context.Request["name"].Trim(),
                            ExamPassword = "",
                            ExamNote = context.Request["note"],
                            ExamMode = (BELDARIO.Exam.Enum.Enum_ExamMode)Convert.ToInt32(context.Request["examMode"]),
                            ExamTime = Convert.ToInt32(context.Request["examtime"]),
                            ExamStartTime = DateTime.Parse(context.Request["starttime"]),
                            PaperType = (BELDARIO.Exam.Enum.Enum_PaperType)Convert.ToInt32(context.Request["solutionType"]),
                            MinTime = Convert.ToInt32(context.Request["HandInMinTime"]),
                            LatestEnterTime=Convert.ToInt32(context.Request["LatestTime"])
                        };
                        // Paper type A stores solutionId as a papers-collection string on a new
                        // UniPaper, together with the random-order flag. Every other type parses
                        // solutionId as a single integer paper-solution id.
                        if (exam.PaperType == BELDARIO.Exam.Enum.Enum_PaperType.A)
                        {
                            exam.UniPaper = new UniPaper { IsRandomOrder = Convert.ToBoolean(context.Request["isRandomOrder"]), PapersCollection = context.Request["solutionId"] };
                        }
                        else
                        {
                            exam.PaperSolution = Convert.ToInt32(context.Request["solutionId"]);
                        }
                        // A non-empty examid makes this an edit. Leaving Id null sends SaveExam
                        // and SaveExercise down their create branch.
                        if (context.Request["examid"] != null && context.Request["examid"] != "")
                        {
                            exam.Id = Convert.ToInt32((context.Request["examid"]));
                        }
                        //添加考试班级链接
                        List<int> examClassesIds = new List<int>();
                        // classids is a slash-terminated list. Its last character is dropped
                        // before splitting, so "3/7/" becomes {3, 7}.
                        string[] classesids = context.Request["classids"].Remove(context.Request["classids"].Length - 1).Split('/');
                        for (int i = 0; i < classesids.Length; i++)
                        {
                            examClassesIds.Add(Convert.ToInt32(classesids[i]));
                        }
                        // Only mode 考试 goes to SaveExam; every other mode is saved as an exercise.
                        if (exam.ExamMode == BELDARIO.Exam.Enum.Enum_ExamMode.考试)
                        {
                            result = SaveExam(exam, examClassesIds);
                        }
                        else //练习
                        {
                            result = SaveExercise(exam, examClassesIds);
                        }

                        break;
                    case "getExamInfo":
                        result = GetExamInfo(context.Request["id"]);
                        break;
                    case "open":
                        result = OpenExam(Convert.ToInt32(context.Request["id"]), true);
                        break;
                    case "close":
                        result = OpenExam(Convert.ToInt32(context.Request["id"]), false);
                        break;
                    case "openBigExam":
                        result = openBigExam(Convert.ToInt32(context.Request["examid"]), context.Request["psw"]);
                        break;
                    case "getErrMsg":
                        // Writes the error-message JSON directly and returns, skipping the result
                        // wrapper at the end of this method.
                        context.Response.Write(GetErrorMessage(Convert.ToInt32(context.Request["examid"])));
                        return;
                }
            }
            else
            {
                // Already quoted as a JSON string, like the other string results, so it can sit
                // directly as the value of result.
                result = "\"登录已失效\"";
            }
            // The helper output is inserted without further escaping, so every helper must return
            // valid JSON text.
            context.Response.Write("{\"result\":" + result + "}");
        }

        /// <summary>
        /// Loads the exam, then the user log entry named by its ErrorLogId, and returns that
        /// entry's LogInfo as a BasicResult serialised by JsonProvider. It expects the exam to have
        /// an ErrorLogId, because reading .Value on a null one throws.
        /// </summary>
        private string GetErrorMessage(int examId)
        {
            var exambll = new BELDARIO.Exam.BLL.ExamBLL(UserState.ID);
            Exams exam;
            exambll.RetrieveExamById(examId, out exam);
           var userLogBll = new BELDARIO.Exam.BLL.UserLogBLL();
            Log log = userLogBll.RetrieveLogById(exam.ErrorLogId.Value);
            return BELDARIO.Exam.BLL.JsonProvider.ToJsonString(new DataAdapter.BasicResult
            {
                msg = log.LogInfo
            });
        }

        /// <summary>
        /// Passes the submitted password to OpenBigExam. If any exception occurs, its encoded
        /// message replaces the success text as the quoted result.
        /// </summary>
        private string openBigExam(int examid, string psw)
        {
            string result = "\"开启考试成功\"";
            var exambll = new BELDARIO.Exam.BLL.ExamBLL(UserState.ID);
            try
            {
                exambll.OpenBigExam(examid, psw);
            }
            catch (Exception ex)
            {
                result = "\"" + HttpUtility.JavaScriptStringEncode(ex.Message) + "\"";
            }
            return result;
        }

        #region 删除考试
        /// <summary>
        /// Returns a quoted success message. On any exception it returns a quoted failure message
        /// that carries the encoded exception text.
        /// </summary>
        private string Delete(int id)
        {
            string result = "\"删除成功\"";
            var exambll = new BELDARIO.Exam.BLL.ExamBLL(UserState.ID);
            try
            {
                exambll.Delete(id);
            }
            catch (Exception ex)
            {
                result = "\"删除失败！失败原因：" + HttpUtility.JavaScriptStringEncode(ex.Message) + "\"";
            }
            return result;
        }

        #endregion

        public bool IsReusable
        {
            get
            {
                // Returning false makes ASP.NET create a new handler instance for each request.
                return false;
            }
        }

        #region 年级与班级下拉框的初始化方法
        /// <summary>
        /// Returns two parallel slash-separated lists in the same order. For example, grades 1 "G1"
        /// and 2 "G2" give {"ids":"1/2","names":"G1/G2"}. With no grades, both values are empty
        /// strings.
        /// </summary>
        private string Init_GradesList()
        {
            string gradesIds = "", gradesNames = "";
            List<Grade> grades;
            new BELDARIO.Exam.BLL.GradeBLL(UserState.ID).Retrieve(new BELDARIO.Exam.Model.Filter.Filter_Grade(), out grades);
            foreach (var item in grades)
            {
                gradesIds += item.Id + "/";
                gradesNames += HttpUtility.JavaScriptStringEncode(item.GradeName) + "/";
            }
            //去掉最后的/
            if (gradesIds != "")
            {
                gradesIds = gradesIds.Remove(gradesIds.Length - 1);
                gradesNames = gradesNames.Remove(gradesNames.Length - 1);
            }

            return "{\"ids\":\"" + gradesIds + "\",\"names\":\"" + gradesNames + "\"}";
        }

        /// <summary>
        /// Converts gradeId to a grade code and school id, then retrieves that school's classes
        /// with that code for the 当前 academic-year range. It returns three parallel slash-separated
        /// lists: ids, names, and each class's CheckHasStudentsInClass result as text.
        /// </summary>
        private string Init_ClassesList(string gradeId)
        {
            string classesIds = "", classesNames = "", hasStudent = "";
            var classbll = new BELDARIO.Exam.BLL.CClassBLL(UserState.ID);
            List<Classe> cclasses;
            int gradeCode = 0; int schoolId = 0;
            gradeCode = (new BELDARIO.Exam.BLL.GradeBLL()).GetGradeCode(Convert.ToInt32(gradeId), out schoolId);
            classbll.Retrieve(new BELDARIO.Exam.Model.Filter.Filter_Class
            {
                GradeCode = gradeCode,
                SchoolID = schoolId
            }, out cclasses, BELDARIO.Exam.Enum.Enum_AcademicYearRange.当前, true, true);
            BELDARIO.Exam.BLL.StudentUserBLL studentUserBll = new BELDARIO.Exam.BLL.StudentUserBLL();
            cclasses.ForEach(cclass =>
            {
                classesIds += cclass.Id + "/";
                classesNames += HttpUtility.JavaScriptStringEncode(cclass.ClassName) + "/";
                // Makes one student check per class, so the cost grows with the number of classes.
                hasStudent += studentUserBll.CheckHasStudentsInClass(cclass.Id.Value) + "/";
            });
            // Testing only classesIds is enough, because all three strings gain exactly one entry
            // per class together.
            if (classesIds != "")
            {
                classesIds = classesIds.Remove(classesIds.Length - 1);
                classesNames = classesNames.Remove(classesNames.Length - 1);
                hasStudent = hasStudent.Remove(hasStudent.Length - 1);
            }

            return "{\"ids\":\"" + classesIds + "\",\"names\":\"" + classesNames + "\",\"hasStudent\":\"" + hasStudent + "\"}";
        }
        #endregion

        #region 创建/编辑考试
        /// <summary>
        /// New exams (Id null) must first pass the 创建考试 permission check; Create then receives the
        /// class list for both of its list arguments. Existing exams go to UpdateExam without that
        /// check, and the session id it outputs is not used. UnauthorizedException keeps its own
        /// message, while other exceptions get a failure prefix.
        /// </summary>
        private string SaveExam(BELDARIO.Exam.Model.Entity.Exams exam, List<int> examClassesIds)
        {
            var exambll = new BELDARIO.Exam.BLL.ExamBLL(UserState.ID);
            int examSessionId;
            string result;
            try
            {
                BELDARIO.Exam.BLL.UserRoleRangeBindInfosBLL userroleRangBLL = new BELDARIO.Exam.BLL.UserRoleRangeBindInfosBLL();
                if (exam.Id == null) //添加
                {
                    userroleRangBLL.CheckSpecialPermisionOfUser(UserState.ID, BELDARIO.Exam.Enum.Enum_Operations.创建考试, true);
                    exambll.Create(exam, examClassesIds, examClassesIds);
                    result = "\"ok\":\"true\",\"msg\":\"考试正在创建中，请稍候刷新考试列表查看刚创建的考试\"";
                }
                else//编辑
                {
                    exambll.UpdateExam(exam, examClassesIds, out examSessionId);
                    result = "\"ok\":\"true\",\"msg\":\"考试正在修改中，请稍候刷新考试列表查看刚修改的考试\"";
                }
            }
            catch (BELDARIO.Exam.Model.UnauthorizedException exp)
            {
                result = "\"ok\":\"false\",\"msg\":\"" + HttpUtility.JavaScriptStringEncode(exp.Message) + "\"";
            }
            catch (Exception exp)
            {
                result = "\"ok\":\"false\",\"msg\":\"创建失败！失败原因：" + HttpUtility.JavaScriptStringEncode(exp.Message) + "\"";
            }
            // Produces an object such as {"ok":"true","msg":"..."}, where ok is a quoted string,
            // not a JSON boolean.
            return "{" + result + "}";
        }
        /// <summary>
        /// Follows the same pattern as SaveExam, but for exercises. The 创建考试 permission check
        /// applies only to creation, and the same ok/msg object shape is returned.
        /// </summary>
        private string SaveExercise(BELDARIO.Exam.Model.Entity.Exams exam, IEnumerable<int> examClassIds)
        {
            var exambll = new BELDARIO.Exam.BLL.ExamBLL(UserState.ID);
            string result;
            try
            {
                if (exam.Id == null)
                {
                    BELDARIO.Exam.BLL.UserRoleRangeBindInfosBLL userroleRangBLL = new BELDARIO.Exam.BLL.UserRoleRangeBindInfosBLL();
                    userroleRangBLL.CheckSpecialPermisionOfUser(UserState.ID, BELDARIO.Exam.Enum.Enum_Operations.创建考试, true);
                    exambll.CreateExercise(exam, examClassIds);
                    result = "\"ok\":\"true\",\"msg\":\"练习正在创建中，请稍候刷新考试列表查看刚创建的练习\"";
                }
                else
                {
                    exambll.UpdateExercise(exam, examClassIds);
                    result = "\"ok\":\"true\",\"msg\":\"练习正在修改中，请稍候刷新考试列表查看刚修改的练习\"";
                }
            }
            catch (BELDARIO.Exam.Model.UnauthorizedException e)
            {
                result = "\"ok\":\"false\",\"msg\":\"" + HttpUtility.JavaScriptStringEncode(e.Message) + "\"";
            }
            catch (Exception ex)
            {
                result = "\"ok\":\"false\",\"msg\":\"操作失败！失败原因：" + HttpUtility.JavaScriptStringEncode(ex.Message) + "\"";
            }
            return "{" + result + "}";
        }
        /// <summary>
        /// Builds a flat JSON object of display fields for one exam by appending "key":"value",
        /// pairs. Every pair ends in a comma and classInfo is appended last without one, so any new
        /// key must be added before classInfo. Dates use the yyyy-MM-dd HH:mm format, and enums are
        /// shown through ToDescription.
        /// </summary>
        private string GetExamInfo(string examId)
        {
            string result = "";
            string sluName = "", sluType = "";

            var exambll = new BELDARIO.Exam.BLL.ExamBLL(UserState.ID);
            Exams exam;
            exambll.RetrieveDetails((Convert.ToInt32(examId)), out exam);

            result = "\"examName\":\"" + HttpUtility.JavaScriptStringEncode(exam.ExamName) + "\",";
            result += "\"id\":\"" + exam.Id + "\",";
            result += "\"examLastTime\":\"" + exam.ExamTime + "\",";
            result += "\"examTime\":\"" + exam.ExamStartTime.Value.ToString("yyyy-MM-dd HH:mm") + " 至 " + exam.ExamEndTime.Value.ToString("yyyy-MM-dd HH:mm") + "\",";
            result += "\"startTime\":\"" + exam.ExamStartTime.Value.ToString("yyyy-MM-dd HH:mm") + "\",";
            result += "\"endTime\":\"" + exam.ExamEndTime.Value.ToString("yyyy-MM-dd HH:mm") + "\",";
            result += "\"examMode\":\"" + exam.ExamMode.ToDescription() + "\",";
            result += "\"paperType\":\"" + exam.PaperType.ToDescription() + "\",";
            // Type B exams name a paper-parameter solution. Every other type loads the UniPaper
            // referenced by PaperSolution and lists each of its papers by id and name.
            if (exam.PaperType == BELDARIO.Exam.Enum.Enum_PaperType.B)
            {
                var paperParambll = new BELDARIO.Exam.BLL.PaperParamBLL(UserState.ID);
                PaperParamBasic paperParambasic;
                paperParambll.RetrieveBrief(exam.PaperSolution.Value, out paperParambasic);
                sluName = paperParambasic.Name;
                sluType = paperParambasic.ParamType.Value.ToDescription();
                result += "\"sluName\":\"" + HttpUtility.JavaScriptStringEncode(sluName) + "\",";
                result += "\"sluType\":\"" + HttpUtility.JavaScriptStringEncode(sluType) + "\",";
                result += "\"sluId\":\"" + exam.PaperSolution + "\",";
            }
            else
            {
                var uniPaperbll = new BELDARIO.Exam.BLL.UniPaperSolutionBLL(UserState.ID);
                UniPaper uniPaperInfo;
                uniPaperbll.RetrieveDetails(exam.PaperSolution.Value, out uniPaperInfo);//等于某个ID的排序类
                // GetIntList turns the stored collection into paper ids, and each id then costs
                // one RetrieveDetails call.
                List<int> paperIds = uniPaperInfo.PapersCollection.GetIntList();//拿到拥有的试卷Id

                BELDARIO.Exam.BLL.PaperBLL paperBll = new BELDARIO.Exam.BLL.PaperBLL();
                List<Paper> papers = new List<Paper>();
                Paper paper = null;
                paperIds.ForEach(id =>
                {
                    paperBll.RetrieveDetails(id, out paper);
                    papers.Add(paper);
                });
                result += "\"paperInfo\":[";
                papers.ForEach(item =>
                {
                    result += "{\"paperId\":\"" + item.Id.Value + "\",\"paperName\":\"" + HttpUtility.JavaScriptStringEncode(item.PaperName) + "\"},";
                });

                result = result.RemoveLastComma();
                result += "],";
            }

            result += "\"minHandInTime\":\"" + exam.MinTime + "\",";
            result += "\"latestEnterTime\":\"" + exam.LatestEnterTime + "\",";
            result += "\"state\":\"" + exam.ExamState.ToDescription() + "\",";
            string count;
            // Exercises, and exams without a StudentCount, show the cap as 无限制. For example, 25
            // joined with a cap of 40 gives "25/40".
            if (exam.StudentCount == null || exam.ExamMode == BELDARIO.Exam.Enum.Enum_ExamMode.练习)
            {
                count = "无限制";
            }
            else
            {
                count = exam.StudentCount.ToString();
            }
            result += "\"stuCount\":\"" + exam.ActualStudentCount.ToString() + "/" + count + "\",";
            result += "\"author\":\"" + HttpUtility.JavaScriptStringEncode(exam.CreaterName) + "\",";
            // Each newline in the note is replaced with the full-width character ＼ before
            // encoding.
            result += "\"note\":\"" + HttpUtility.JavaScriptStringEncode(exam.ExamNote.Replace("\n", "＼")) + "\",";


            var examSessionBll = new BELDARIO.Exam.BLL.ExamSessionBLL();
            DataAdapter.DataList<BELDARIO.Exam.Model.Entity.ExamSession> examSession;
            examSessionBll.RetrieveExamSessionsByExamId(Convert.ToInt32(examId), out examSession);
            // Class ids come from the first session returned for the exam. They are stored as a
            // comma-separated string such as "12,15", which is parsed into {12, 15}.
            string[] strClassIds = examSession.data.rows[0].ExamClassList.Split(',');
            int[] classId = new int[strClassIds.Length];
            for (int i = 0; i < strClassIds.Length; i++)
            {
                classId[i] = Convert.ToInt32(strClassIds[i]);
            }
            result += "\"classInfo\":" + GetClassInfoByClassId(classId);
            result = "{" + result + "}";
            return result;
        }

        //根据班级Id获取班级信息
        private string GetClassInfoByClassId(int[] classId)
        {
            // Retrieves the given class ids with the 当前 academic-year range and emits an array of
            // objects with class_id, gradeName and className. Ids the retrieval does not return
            // are simply absent from the array.
            string result = "[";
            var classbll = new BELDARIO.Exam.BLL.CClassBLL(UserState.ID);

            var filer = new BELDARIO.Exam.Model.Filter.Filter_Class();
            filer.IDs = new List<int>();
            filer.IDs.AddRange(classId);
            List<Classe> cclasses;
            classbll.Retrieve(filer, out cclasses, BELDARIO.Exam.Enum.Enum_AcademicYearRange.当前, true, true);
            cclasses.ForEach(cclass =>
            {
                result += "{\"class_id\":\"" + cclass.Id + "\",\"gradeName\":\"" + HttpUtility.JavaScriptStringEncode(cclass.Gradename) + "\",\"className\":\"" + HttpUtility.JavaScriptStringEncode(cclass.ClassName) + "\"},";
            });
            // Strips only a trailing comma, so an empty class list yields "[]" and the opening
            // bracket is never removed.
            if (result[result.Length - 1] == ',')
            {
                result = result.Remove(result.Length - 1);
            }
            return result + "]";
        }

        #endregion

        /// <summary>
        /// 开启或是关闭考试
        /// </summary>
        /// <param name="examId">考试的ID</param>
        /// <param name="open">true为开启，false关闭考试</param>
        /// <returns></returns>
        private string OpenExam(int examId, bool open)
        {
            // Returns a quoted message. If OpenExam or CloseExam returns anything other than 成功,
            // the matching failure text is returned. Exceptions become quoted messages:
            // UnauthorizedException text passes through as is, and other exceptions get an
            // operation-failed prefix.
            var exambll = new BELDARIO.Exam.BLL.ExamBLL(UserState.ID);
            try
            {
                if (open)
                {
                    if (exambll.OpenExam(examId) == BELDARIO.Exam.Enum.Enum_Result.成功)
                    {
                        return "\"开启考试成功！\"";
                    }
                    else
                    {
                        return "\"开启考试失败！\"";
                    }
                }
                else
                {
                    if (exambll.CloseExam(examId) == BELDARIO.Exam.Enum.Enum_Result.成功)
                    {
                        return "\"结束考试成功！\"";
                    }
                    else
                    {
                        return "\"结束考试失败！\"";
                    }
                }

            }
            catch (BELDARIO.Exam.Model.UnauthorizedException e)
            {
                return "\"" + HttpUtility.JavaScriptStringEncode(e.Message) + "\"";
            }
            catch (Exception ex)
            {
                return "\"操作失败：" + HttpUtility.JavaScriptStringEncode(ex.Message) + "\"";
            }
        }


    }
}
