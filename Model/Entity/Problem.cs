namespace BELDARIO.Exam.Model.Entity
{
    public class Problem
    {
        public int? Id { get; set; }
        public int? ProbTypeID { get; set; }
    }
}
