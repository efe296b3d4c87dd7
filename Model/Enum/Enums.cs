/*
 * Declares the shared enums for results, users, exams, permissions, code tables, file types and
 * problem data. Many give several names to one number, so each caller's spelling maps to the same
 * value. [Description] texts give display labels, and EnumComMethod.GetEnumDic turns any enum into
 * a dictionary from member name to label.
 */
using System.ComponentModel;

namespace BELDARIO.Exam.Enum
{
    /// <summary>操作结果；一个值的几种叫法共用同一数值</summary>
    public enum Enum_Result
    {
        /// <summary>
        /// Every alias of 0 means success, so 成功登录_存在班级 and 成功登录_当前无班级 cannot be told apart by
        /// their value.
        /// </summary>
        成功 = 0,
        Success = 0,
        SUCCESS = 0,
        Succeed = 0,
        成功登录_存在班级 = 0,
        成功登录_当前无班级 = 0,
        开始密码 = 0,
        失败 = 1,
        Fail = 1,
        未知错误 = 2,
        禁止登录 = 3,
        密码错误 = 4,
        用户不存在 = 5,
        账户锁定 = 6,
        用户已经登陆 = 7,
        浏览器已经登陆 = 8,
        加密成功 = 9,
        加密不成功 = 10,
        用户名或密码错误 = 11,
        用户名冲突 = 12,
        人员号冲突 = 13,
        班级名称冲突 = 14,
        RepeatProcess = 15,
        OperationForbidden = 16,
        EmptyRecord = 17,
    }

    public enum Enum_UserType
    {
        教师 = 0,
        Teacher = 0,
        /// <summary>
        /// ForceTeacher is 7 even though it is listed second; the explicit values, not the order of
        /// declaration, set the numbers here.
        /// </summary>
        ForceTeacher = 7,
        教师管理员 = 1,
        学校管理员 = 2,
        学生 = 3,
        Student = 3,
        年级组长 = 4,
        OrgnizationAdmin = 5,
        CompanyAdmin = 6,
    }

    public enum Enum_Sex
    {
        /// <summary>
        /// 0 is Both/NoChoice and has no Description; Female shares 2 with 女 and has the same text.
        /// </summary>
        Both = 0,
        NoChoice = 0,
        [Description("男")]
        男 = 1,
        [Description("女")]
        女 = 2,
        [Description("女")]
        Female = 2,
        未知 = 3,
    }

    public enum Enum_ActiveFlag
    {
        正常 = 0,
        锁定 = 1,
        已删除 = 2,
    }

    public enum Enum_PurviewScope
    {
        NULL = 0,
        None = 0,
    }

    /// <summary>题型的作答方式</summary>
    public enum Enum_InputType
    {
        Text = 0,
        File = 1,
    }

    /// <summary>考试与答卷的状态；答卷低于 OnExamination 为未参加考试</summary>
    public enum Enum_ExamState
    {
        /// <summary>
        /// Many aliases share a number and a Description; for example, Over, Submitted, ExamEnd and
        /// 考试结束 are all 5 and read 已结束. Comparisons go by number, so Restart 7 and Published 11
        /// rank above Over, and only Created, Creating and CreateExamError (0 to 2) fall below
        /// OnExamination 3.
        /// </summary>
        [Description("已创建")] Created = 0,
        [Description("已创建")] NoProcessing = 0,
        [Description("创建中")] Creating = 1,
        [Description("创建失败")] CreateExamError = 2,
        [Description("正在考试")] Current = 3,
        [Description("正在考试")] OnExamination = 3,
        [Description("正在考试")] BeingProcessed = 3,
        [Description("报名中")] 报名中 = 4,
        [Description("已结束")] Over = 5,
        [Description("已结束")] Submitted = 5,
        [Description("已结束")] ExamEnd = 5,
        [Description("已结束")] 考试结束 = 5,
        [Description("已禁考")] Forbidden = 6,
        [Description("重新开考")] Restart = 7,
        [Description("已编排")] CreateExamAndArrangeOK = 8,
        [Description("分校已编辑")] ChildSchoolEditedCompleted = 9,
        [Description("已下载")] DownLoadEnd = 10,
        [Description("已创建")] Default = 0,
        [Description("正在考试")] UnderWay = 3,
        [Description("已编排")] WaitingForExam = 8,
        [Description("已生成准考证")] TestCardCreated = 11,
        [Description("已生成准考证")] Published = 11,
        [Description("报名中")] RegOpened = 4,
        [Description("已编排")] NotStart = 8,
        /// <summary>
        /// WaitingCreateAccount 20 and CreatingAccount 21 come after a gap from 11.
        /// </summary>
        [Description("等待创建账号")] WaitingCreateAccount = 20,
        [Description("正在创建账号")] CreatingAccount = 21,
    }

    public enum Enum_DataPackageState
    {
        未生成 = 0,
        已生成 = 1,
        生成中 = 2,
        生成失败 = 3,
    }
}

namespace BELDARIO.Exam.Enum
{
    /// <summary>权限（操作）；GetPermisionCode 按数值顺序每个操作一位</summary>
    public enum Enum_AllOperaion
    {
        /// <summary>
        /// The values leave gaps, with nothing between 13 and 20 or between 20 and 40. Each member
        /// has a [Description] label, which GetEnumDic returns in place of the member name.
        /// </summary>
        [Description("系统管理")]
        系统管理 = 1,
        [Description("维护知识点与试题属性")]
        ModifyProblemProperties = 2,
        [Description("管理试卷")]
        PaperManage = 3,
        [Description("审核试题与试卷")]
        ProblemAudit = 4,
        [Description("导入更新试题")]
        ImportProblemsToUpdate = 5,
        [Description("导入新增试题")]
        ImportProblemsToInsert = 6,
        [Description("删除试题")]
        DeleteProblems = 7,
        [Description("修改试题属性")]
        ProblemUpdate = 9,
        [Description("管理固定试卷")]
        FixedPaperAdmin = 10,
        [Description("组卷")]
        PaperCreate = 11,
        [Description("新建题目")]
        新建题目 = 12,
        [Description("编辑题目")]
        编辑题目 = 13,
        [Description("数据库备份")]
        InformationMaintance_DBBackup = 20,
        [Description("创建考试")]
        创建考试 = 40,
        [Description("查看考试列表")]
        ViewExams = 41,
        [Description("导出考务数据包")]
        ExportTastDatasInPackage = 42,
        [Description("查看所有考试")]
        ViewExamDetails = 43,
        [Description("控制考试时间")]
        CanControlEsTime = 44,
        [Description("按方案生成试卷")]
        createSludocument = 60,
        [Description("删除生成的试卷")]
        DelUniPaper = 61,
        [Description("修改生成的试卷")]
        UpdateUniPaper = 62,
        [Description("生成试卷")]
        CreateUniPaper = 63,
        [Description("新建组卷方案")]
        AddPaperPlan = 64,
        [Description("管理组卷方案")]
        DelPaperPlan = 65,
        [Description("修改组卷方案")]
        UpdatePaperPlan = 66,
        [Description("查看成绩")]
        ExamLog_BrowseLog = 80,
        [Description("停止批阅")]
        ExamJudge_StopExam = 81,
        [Description("进入批阅")]
        Judge_批阅模块访问 = 82,
        [Description("处理争议试题")]
        Judge_进入争议流程 = 83,
        [Description("批阅设置")]
        JUDGE = 84,
        [Description("管理本次考试批阅人员和老师分工")]
        阅卷用户管理_管理本次考试批阅人员和老师分工 = 85,
        [Description("管理考生")]
        EXAM_STUDENT = 100,
        [Description("设置任意考试")]
        EXAM_SET_ANY = 101,
        [Description("编辑删除任意考试")]
        EXAM_EDIT_ANY = 102,
        [Description("维护设备")]
        DEVICE_MAINTAIN = 103,
    }

    /// <summary>特殊权限：与 Enum_AllOperaion 同名的操作取同一数值</summary>
    public enum Enum_Operations
    {
        /// <summary>
        /// Same names and numbers as Enum_AllOperaion, so casting through int maps one to the
        /// other: (Enum_Operations)(int)Enum_AllOperaion.PaperCreate is PaperCreate (11). A member
        /// added to one needs the same number in the other. There are no Descriptions here, so
        /// GetEnumDic yields the bare names.
        /// </summary>
        系统管理 = 1,
        ModifyProblemProperties = 2,
        PaperManage = 3,
        ProblemAudit = 4,
        ImportProblemsToUpdate = 5,
        ImportProblemsToInsert = 6,
        DeleteProblems = 7,
        ProblemUpdate = 9,
        FixedPaperAdmin = 10,
        PaperCreate = 11,
        新建题目 = 12,
        编辑题目 = 13,
        InformationMaintance_DBBackup = 20,
        创建考试 = 40,
        ViewExams = 41,
        ExportTastDatasInPackage = 42,
        ViewExamDetails = 43,
        CanControlEsTime = 44,
        createSludocument = 60,
        DelUniPaper = 61,
        UpdateUniPaper = 62,
        CreateUniPaper = 63,
        AddPaperPlan = 64,
        DelPaperPlan = 65,
        UpdatePaperPlan = 66,
        ExamLog_BrowseLog = 80,
        ExamJudge_StopExam = 81,
        Judge_批阅模块访问 = 82,
        Judge_进入争议流程 = 83,
        JUDGE = 84,
        阅卷用户管理_管理本次考试批阅人员和老师分工 = 85,
        EXAM_STUDENT = 100,
        EXAM_SET_ANY = 101,
        EXAM_EDIT_ANY = 102,
        DEVICE_MAINTAIN = 103,
    }

    public enum Enum_RoleType
    {
        系统内置 = 0,
        学校自定义 = 1,
    }

    public enum Enum_GroupFlags
    {
        /// <summary>
        /// 单位 and Company share 0, and 学校 and School share 1.
        /// </summary>
        单位 = 0,
        学校 = 1,
        School = 1,
        Area = 2,
        Company = 0,
        ExamCenter = 3,
    }

    /// <summary>学籍异动</summary>
    public enum Enum_ChangeFlag
    {
        /// <summary>
        /// 未异动 is the only named value; any other number cast to this type has no name.
        /// </summary>
        未异动 = 0,
    }

    public enum Enum_AcademicYearRange
    {
        所有 = 0,
        学年 = 1,
        当前 = 2,
    }

    public enum Enum_DeleteStudentResult
    {
        不关联无数据 = 0,
        被删除或异动超嗯关联 = 1,
        除异动外另一关联 = 2,
    }

    /// <summary>代码表的类别</summary>
    public enum Enum_CodeType
    {
        /// <summary>
        /// There are no explicit values, so the members are numbered 0 to 21 in declaration order,
        /// from 政治面貌代码 0 to 行政区划代码 21. Inserting or reordering a member shifts every later number.
        /// </summary>
        政治面貌代码, 用户类型代码, 性别代码, 婚姻状况代码, 宗教信仰人员代码, 民族代码, 健康状况代码, 血型代码,
        香港澳门台湾侨居外国, 教育程度代码, 教师级别代码, 年级标识, 学生类别代码, 学制, 学生当前状态代码, 学生进出原因代码,
        学生进出类型代码, 单位级别代码, 证件类型代码, 曾任政治职务代码, 曾任专业技术职务代码, 行政区划代码,
    }

    /// <summary>表格文件的类型；各处的叫法共用同一数值</summary>
    public enum Enum_SpreadSheetExtension
    {
        /// <summary>
        /// Several casings share one number, so Enum.Parse, which matches case by default, gives 1
        /// for csv, CSV and Csv alike, and 3 for xlsx, Xlsx, XLSX and Excel2007.
        /// </summary>
        Csv = 1,
        CSV = 1,
        csv = 1,
        XLS = 2,
        xls = 2,
        Excel2003 = 2,
        XLSX = 3,
        xlsx = 3,
        Xlsx = 3,
        Excel2007 = 3,
        Xml = 4,
    }

    public enum Enum_BackUpState
    {
        成功 = 0,
        失败 = 1,
    }
}

namespace BELDARIO.Exam.Enum
{
    /// <summary>试题、试卷的状态</summary>
    public enum Enum_State
    {
        /// <summary>
        /// default(Enum_State) is NotAudited 0. Audited, Normal, Using and Valid are all 1, so a
        /// check for Valid also matches an audited item.
        /// </summary>
        NotAudited = 0,
        Audited = 1,
        Normal = 1,
        Using = 1,
        Valid = 1,
        草稿 = 2,
    }

    public enum Enum_HardDegree
    {
        /// <summary>
        /// The values start at 1, so 0 is not a named difficulty.
        /// </summary>
        [Description("容易")]
        容易 = 1,
        [Description("一般")]
        一般 = 2,
        [Description("困难")]
        困难 = 3,
    }

    public enum Enum_ImportResult
    {
        Succeed = 0,
        SucceedAndModified = 1,
    }

    /// <summary>导入时试题的变化</summary>
    public enum Enum_ImportChangeType
    {
        /// <summary>
        /// There is no zero member; Added is 1 and Modified is 2.
        /// </summary>
        Added = 1,
        Modified = 2,
    }

    public enum Enum_JudgeType
    {
        ObjectiveQuestionJudgeType = 0,
        SubjectiveQuestionJudgeType = 1,
    }

    /// <summary>种子题型的Id</summary>
    public enum Enum_Problem_Type
    {
        JudgeQuestion = 3,
    }

    public enum Enum_PersonalProblemLibCategory
    {
        CommonProblem = 1,
        DonedProblem = 2,
        CollectionLib = 3,
    }

    public enum Enum_UniPaperType
    {
        /// <summary>
        /// FixedPaper 0 is also the value of default(Enum_UniPaperType).
        /// </summary>
        [Description("固定试卷")]
        FixedPaper = 0,
        /// <summary>按组卷方案生成的试卷</summary>
        [Description("方案生成")]
        caseStudy = 1,
    }

    public static class EnumComMethod
    {
        /// <summary>枚举每个成员名（别名各占一项）与其说明（[Description]，没有则为名称）</summary>
        public static System.Collections.Generic.Dictionary<string, string> GetEnumDic(System.Type enumType)
        {
            var dic = new System.Collections.Generic.Dictionary<string, string>();
            // An enum's public static fields are exactly its members, one per name even when names
            // share a value, and the instance field value__ is left out. Nothing checks that
            // enumType is an enum, so for any other type its public static fields are listed
            // instead.
            foreach (var f in enumType.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
            {
                // The attribute is read off the field, not off the value, so each alias keeps its
                // own label: Female gives 女, and Both, which has no Description, gives Both.
                var d = (DescriptionAttribute)System.Attribute.GetCustomAttribute(f, typeof(DescriptionAttribute));
                // The result is keyed by name, so for Enum_ExamState, Over and Submitted are two
                // keys with the same label 已结束; enum names are unique, so no key is written twice.
                dic[f.Name] = d == null ? f.Name : d.Description;
            }
            return dic;
        }
    }
}
