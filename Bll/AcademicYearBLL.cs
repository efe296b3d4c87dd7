/*
 * Works out which academic year contains the database server's current time, with each year
 * starting in September. It finds or creates that year's row and keeps the IsCurrent flags in line
 * with it. Both public paths read the clock from the database rather than from the web server, so
 * the result follows the database host's time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELDARIO.Exam.DAL;
using BELDARIO.Exam.Model.Entity;

namespace BELDARIO.Exam.BLL
{
    /// <summary>学年：每年9月1日开始新学年</summary>
    public class AcademicYearBLL : BLL_Root
    {
        private readonly EntityDAL<AcademicYear> dal = new EntityDAL<AcademicYear>();

        private static int StartYearOf(DateTime date)
        {
            // Month 9 or later belongs to the year that began this calendar year; months 1 to 8
            // belong to the year that began the calendar year before. For example, month 3 of year
            // Y gives Y-1.
            return date.Month >= 9 ? date.Year : date.Year - 1;
        }

        private static DateTime DataServerTime()
        {
            return (DateTime)DBHelper.Scalar("SELECT LOCALTIMESTAMP");
        }

        /// <summary>取当前学年的Id，没有则创建</summary>
        public int GetOrCreateCurrentAcademicYearID()
        {
            int year = StartYearOf(DataServerTime());
            var current = dal.Retrieve(new { StartYear = year }).FirstOrDefault();
            if (current != null) return current.Id.Value;
            // A newly created year is stored with IsCurrent false; only
            // AutoReviseCurrentAcademicYearByDataServerTime sets the flag.
            return dal.Create(new AcademicYear { StartYear = year, Name = year + "-" + (year + 1) + "学年", IsCurrent = false });
        }

        public List<AcademicYear> GetAcademicYears()
        {
            return dal.Retrieve(null, null, "\"StartYear\" DESC");
        }

        /// <summary>按数据库服务器时间标出当前学年</summary>
        public void AutoReviseCurrentAcademicYearByDataServerTime()
        {
            int year = StartYearOf(DataServerTime());
            foreach (var y in dal.Retrieve(null))
                if (y.IsCurrent != (y.StartYear == year))
                    dal.Update(new AcademicYear { Id = y.Id, IsCurrent = y.StartYear == year });
        }
    }
}
