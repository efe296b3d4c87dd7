/*
 * Loads a user's study and work resume entries through the shared entity data access, each list
 * filtered by UserID and sorted on the entry's start-date column.
 */
using System.Collections.Generic;
using BELDARIO.Exam.Model.Entity;

namespace BELDARIO.Exam.BLL
{
    public class ComStudyResumeBLL : EntityBLL<ComStudyResume>
    {
        public void GetStudyResume(int userId, out List<ComStudyResume> list)
        {
            list = dal.Retrieve(new { UserID = userId }, null, "\"StudyStartDate\"");
        }
    }

    public class ComWorkResumeBLL : EntityBLL<ComWorkResume>
    {
        public void GetWorkResume(int userId, out List<ComWorkResume> list)
        {
            list = dal.Retrieve(new { UserID = userId }, null, "\"WorkStartDate\"");
        }
    }
}
