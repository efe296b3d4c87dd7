namespace BELDARIO.Exam.Enum
{
    /// <summary>操作结果；一个值的几种叫法共用同一数值</summary>
    public enum Enum_Result
    {
        成功 = 0,
        Success = 0,
        失败 = 1,
        未知错误 = 2,
    }

    public enum Enum_UserType
    {
        教师 = 0,
        教师管理员 = 1,
        学校管理员 = 2,
        学生 = 3,
        年级组长 = 4,
        OrgnizationAdmin = 5,
        CompanyAdmin = 6,
    }

    public enum Enum_Sex
    {
        Both = 0,
        男 = 1,
        Female = 2,
    }

    public enum Enum_ActiveFlag
    {
        正常 = 0,
        锁定 = 1,
    }

    public enum Enum_PurviewScope
    {
        NULL = 0,
    }

    /// <summary>题型的作答方式</summary>
    public enum Enum_InputType
    {
        Text = 0,
        File = 1,
    }

    public enum Enum_ExamState
    {
        Created = 0,
        Creating = 1,
        CreateExamError = 2,
        Current = 3,
    }

    public enum Enum_DataPackageState
    {
        未生成 = 0,
        已生成 = 1,
        生成中 = 2,
        生成失败 = 3,
    }
}
