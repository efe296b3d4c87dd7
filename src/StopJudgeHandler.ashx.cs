/*
 * Reports whether judging of an exam is finished, as a bare code: "0" for a lost login, "1" while
 * computer tasks remain, "2" when sheets are still unjudged, "100" when all is judged, and "-1"
 * when stopping failed. When the request carries method=stop and everything is judged, it marks
 * the exam's judging as finished and starts the statistics on background threads. For
 * computer-judged exams, subject-score calculation runs first, and knowledge-point statistics wait
 * for it to stop. The thread methods take no arguments and read _examid and _userid, which
 * ProcessRequest sets before starting any thread.
 */
using System;
using System.Linq;
using System.Web;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.BLL;
using System.Transactions;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.BLL.Judge.Controller;
using System.Threading;

namespace Web
{
    /// <summary>
    /// StopJudgeHandler 的摘要说明
    /// </summary>
    public class StopJudgeHandler : IHttpHandler, System.Web.SessionState.IRequiresSessionState
    {
        /// <summary>
        /// These fields pass the exam and user to ExecKpStatistics and ExecCalculateSubjectScore,
        /// which run on their own threads.
        /// </summary>
        private Int32 _examid;
        private Int32 _userid;
        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/json";
            String result = "";

            if (UserState.IsValid)
            {
                ExamBLL examBLL = new ExamBLL(UserState.ID);
                _userid = UserState.ID;
                // An "examid" prefix is stripped before parsing, so "examid42" gives 42. A missing
                // or non-numeric value throws here.
                Int32 examId = int.Parse(context.Request["examid"].Replace("examid", ""));
                Exams exam = null;
                examBLL.RetrieveDetails(examId, out exam);

                if (exam.JudgeMode == Enum_JudgeMode.Computer)
                {
                    Int32 remain = 0, total = 0;
                    // Registers a total of 0 when Distributor has no entry for the exam, so the
                    // indexer below always finds the key.
                    if (!Distributor.TotalTaskCount.Keys.Contains(examId))
                    {
                        Distributor.TotalTaskCount.Add(examId, 0);
                    }
                    total = Distributor.TotalTaskCount[examId];
                    remain = Distributor.Retrieve(examId);
                    // A -1 from Retrieve is treated as 0. Then remain = total - count: with total
                    // 10 and Retrieve 3, remain is 7, which differs from total, so "1" is
                    // returned.
                    if (remain == -1) remain = 0;
                    remain = total - remain;

                    if (total != remain)
                    {
                        result = "1";
                    }
                    else
                    {
                         AnswerSheetDetailsBLL answerSheetDetailsBLL = new AnswerSheetDetailsBLL(UserState.ID);

                        // Even with no tasks counted, every answer sheet must be judged before
                        // "100" can be returned.
                        if(!answerSheetDetailsBLL.TheExamJudgeCompleted(examId)) //判卷未完成
                        {
                          
                            result = "2";
                        }
                        else
                        {
                            String method = context.Request["method"];
                            // "100" is returned whether or not method is stop; only stop changes
                            // the exam.
                            result = "100"; //全体批卷完成
                            if (method == "stop")
                            {
                                // If anything in the try throws, Complete is skipped, the scope is
                                // disposed without committing, and "-1" is returned.
                                using (TransactionScope scope = new TransactionScope())
                                {
                                    try
                                    {
                                        exam.Id = examId;
                                        exam.JudgeState = Enum_ExamJudgeState.JudgeFinished;
                                        examBLL.SetJudgeSettings(exam);

                                        _examid = examId;
                                    
                                        //分科统计



                                        Thread threadStatistics = new Thread(new ThreadStart(ExecCalculateSubjectScore));
                                        threadStatistics.Start();

                                        //知识点统计
                                        Thread threadkp = new Thread(
                                        new ThreadStart(
                                        () =>
                                        {
                                            // Polls every 200 ms until the subject-score thread
                                            // reaches Stopped, then starts the knowledge-point
                                            // statistics on another thread, so the two
                                            // calculations never overlap.
                                            do
                                            {
                                                Thread.Sleep(200);
                                            } while (threadStatistics.ThreadState != ThreadState.Stopped);

                                            Thread thread = new Thread(new ThreadStart(ExecKpStatistics));
                                            thread.Start();
                                        }
                                        )
                                        );
                                            threadkp.Start();

                                        // Reached only after both threads have been started; it
                                        // does not wait for them to finish.
                                        scope.Complete();
                                    }
                                    catch (Exception)
                                    {
                                        result = "-1"; //结束批阅失败
                                    }
                                }
                            }
                        }
                    }
                }
                else if (exam.JudgeMode == Enum_JudgeMode.Manual)
                {
                    // Manual exams skip the task and sheet checks. They always get "100", and stop
                    // sets the state and starts only the knowledge-point statistics, with no
                    // transaction.
                    String method = context.Request["method"];
                    if (method == "stop")
                    {
                        exam.Id = examId;
                        exam.JudgeState = Enum_ExamJudgeState.JudgeFinished;
                        examBLL.SetJudgeSettings(exam);
                        _examid = examId;

                        //知识点统计
                        Thread thread = new Thread(new ThreadStart(ExecKpStatistics));
                        thread.Start();
                        
                    }
                    result = "100";//全体批卷完成
                }
            }
            else
            {
                // No valid login: nothing is read or changed.
                result = "0";
            }

            context.Response.Write(result);

        }

        /// <summary>
        /// Runs on its own thread, using the exam and user stored in the fields by ProcessRequest.
        /// </summary>
        private void ExecKpStatistics()
        {
            ExamBLL examBll = new ExamBLL(_userid);
            examBll.ExecKpStatistics(_examid);
        }
        /// <summary>
        /// Exceptions are caught, so this thread always ends normally; the knowledge-point thread
        /// only waits for it to reach Stopped.
        /// </summary>
        private void ExecCalculateSubjectScore()
        {
            try
            {
                ExamBLL examBll = new ExamBLL(_userid);
                examBll.ExecCalculateSubjectScore(_examid);
            }
            catch (Exception)
            {

            }
        }


        /// <summary>
        /// False, so each request gets a fresh instance and _examid and _userid are not shared
        /// between requests.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
