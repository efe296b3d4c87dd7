/*
 * Runs forever on its own thread. Each pass drops timed-out entries from ReLoginManager and marks
 * offline the answer sheets whose last activity is older than ReceiveTimeout, then sleeps for the
 * check interval.
 */
using System;
using System.Diagnostics;
using System.Threading;
using BELDARIO.Exam.BLL.OtherComponents;
using BELDARIO.Exam.DAL;
using BELDARIO.Exam.Model.Entity;

namespace BELDARIO.Exam.BLL
{
    public static class Monitor
    {
        /// <summary>后台线程：按检查间隔不断清除超时未报到的在线状态，答卷的考生超时未报到即为离线</summary>
        public static void RefreshOnline()
        {
            while (true)
            {
                try
                {
                    ReLoginManager.RemoveTimeout();
                    var sheets = new EntityDAL<AnswerSheet>();
                    foreach (var sheet in sheets.Retrieve(new { IsOnline = true, LastActiveTime_LT = DateTime.Now - ReLoginManager.ReceiveTimeout }))
                        sheets.Update(new AnswerSheet { Id = sheet.Id, IsOnline = false });
                }
                catch (Exception ex)
                {
                    // A failed pass is only traced, so the loop keeps running.
                    Trace.TraceError("刷新在线状态失败: " + ex.Message);
                }
                // An unset or non-positive interval falls back to 30 seconds, which keeps the loop
                // from spinning.
                Thread.Sleep(ReLoginManager.CheckOnlineIntervalTime > TimeSpan.Zero ? ReLoginManager.CheckOnlineIntervalTime : TimeSpan.FromSeconds(30));
            }
        }
    }
}
