using System;
using BELDARIO.Exam.DAL;
using BELDARIO.Exam.Model.Entity;

namespace BELDARIO.Exam.BLL
{
    public class UserLogBLL : BLL_Root
    {
        private readonly EntityDAL<Log> dal = new EntityDAL<Log>();

        public Log RetrieveLogById(int id)
        {
            return dal.Retrieve(id);
        }

        /// <summary>记一条日志，返回其Id</summary>
        public int Write(int userId, string info)
        {
            return dal.Create(new Log { UserID = userId, Content = info, Time = DateTime.Now });
        }
    }
}
