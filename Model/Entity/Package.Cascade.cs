namespace BELDARIO.Exam.Model.Entity
{
    /// <summary>FileTrans 以 new Package(id) 写一行的部分属性</summary>
    public partial class Package
    {
        public Package() { }

        public Package(int id)
        {
            Id = id;
        }
    }
}
