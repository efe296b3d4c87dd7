/*
 * Gives the problem-type list, read fresh from the data layer on every access, and two settable
 * static maps from type Id to input method that stay null until assigned.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using BELDARIO.Exam.DAL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;

namespace BELDARIO.Exam.BLL
{
    /// <summary>题型Id - 作答方式</summary>
    public static class ProblemTypeDic
    {
        public static IEnumerable<ProblemType> probTypes
        {
            get { return new EntityDAL<ProblemType>().Retrieve(null); }
        }

        public static Dictionary<int, Enum_InputType> ProblemTypeDIC { get; set; }
        public static ConcurrentDictionary<int, Enum_InputType> ProblemTypeDIC_ConCurrent { get; set; }
    }
}
