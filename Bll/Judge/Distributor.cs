/*
 * In-memory task queues for per-item judging, shared by every user of the process. Distributor
 * keeps, for each exam, the first and second scoring tasks of unscored subjective details. A judge
 * takes a batch that never holds the same detail twice and never holds a detail that judge already
 * scored. ProfessionalTaskData keeps each exam's disputed details for experts. Both classes guard
 * their lists with a lock and lose their contents when the process restarts; the judge queue is
 * rebuilt from the database when it is next requested.
 */
using System.Collections.Generic;
using System.Linq;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.BLL.Judge.Controller
{
    /// <summary>分题批阅中分发的一项：答题与第几次评分</summary>
    public class AnswerDetail
    {
        public int ID { get; set; }
        public Enum_JudgeTimes JudgeTimes { get; set; }
    }

    /// <summary>分题批阅的任务队列（内存中，每场考试一个）：每道主观题的第一、第二次评分</summary>
    public static class Distributor
    {
        private static readonly Dictionary<int, List<AnswerDetail>> queues = new Dictionary<int, List<AnswerDetail>>();

        /// <summary>每场考试入队的任务总数</summary>
        public static Dictionary<int, int> TotalTaskCount = new Dictionary<int, int>();

        /// <summary>考试队列中剩余的任务数；没有队列时为 -1</summary>
        public static int Retrieve(int examId)
        {
            // -1 tells a missing queue apart from an empty one.
            lock (queues) return queues.ContainsKey(examId) ? queues[examId].Count : -1;
        }

        /// <summary>考试队列中还没有分出过的答题数（其第一次评分仍在队列中）</summary>
        internal static int Waiting(int examId)
        {
            lock (queues) return queues.ContainsKey(examId) ? queues[examId].Count(x => x.JudgeTimes == Enum_JudgeTimes.FIRSTTIME) : 0;
        }

        internal static bool HasQueue(int examId)
        {
            lock (queues) return queues.ContainsKey(examId);
        }

        internal static void Fill(int examId, List<AnswerDetail> tasks)
        {
            lock (queues)
            {
                // Replaces any existing queue. TotalTaskCount records the size at fill time and
                // does not change as tasks are taken.
                queues[examId] = tasks;
                TotalTaskCount[examId] = tasks.Count;
            }
        }

        /// <summary>取出至多 max 项：每道题一次，跳过 skip 中的题（已评过的）</summary>
        internal static List<AnswerDetail> Take(int examId, int max, ICollection<int> skip)
        {
            lock (queues)
            {
                var taken = new List<AnswerDetail>();
                List<AnswerDetail> queue;
                if (!queues.TryGetValue(examId, out queue)) return taken;
                // Loops over a copy so that items can be removed from the queue inside the loop.
                foreach (var t in queue.ToList())
                {
                    if (taken.Count >= max) break;
                    // Skipped items stay in the queue for other judges. Example: a queue of
                    // A-first, A-second and B-first with max 2 gives a new judge A-first and
                    // B-first, leaving A-second for someone else.
                    if (skip.Contains(t.ID) || taken.Any(x => x.ID == t.ID)) continue;
                    queue.Remove(t);
                    taken.Add(t);
                }
                return taken;
            }
        }

        internal static void Clear(int examId)
        {
            lock (queues)
            {
                queues.Remove(examId);
                TotalTaskCount.Remove(examId);
            }
        }
    }
}

namespace BELDARIO.Exam.BLL
{
    /// <summary>分题批阅中两次评分不一致、等待专家终评的答题</summary>
    public class ProfessionalTaskData
    {
        private static readonly List<ProfessionalTaskData> tasks = new List<ProfessionalTaskData>();

        public int ExamID { get; private set; }
        public List<int> DetailIDs { get; private set; }

        public static IEnumerable<ProfessionalTaskData> ExpertTask
        {
            // Returns a copy of the outer list, but the DetailIDs lists inside are still the live
            // ones.
            get { lock (tasks) return tasks.ToList(); }
        }

        internal static void Add(int examId, int detailId)
        {
            lock (tasks)
            {
                var t = tasks.FirstOrDefault(x => x.ExamID == examId);
                // Keeps one entry per exam, created with the first dispute, and ignores repeats of
                // a detail id.
                if (t == null) tasks.Add(t = new ProfessionalTaskData { ExamID = examId, DetailIDs = new List<int>() });
                if (!t.DetailIDs.Contains(detailId)) t.DetailIDs.Add(detailId);
            }
        }

        /// <summary>取出至多 max 道</summary>
        internal static List<int> Take(int examId, int max)
        {
            lock (tasks)
            {
                var t = tasks.FirstOrDefault(x => x.ExamID == examId);
                if (t == null) return new List<int>();
                // Takes from the front, so disputes come out in the order they arrived.
                var taken = t.DetailIDs.Take(max).ToList();
                t.DetailIDs.RemoveRange(0, taken.Count);
                return taken;
            }
        }

        internal static void Clear(int examId)
        {
            lock (tasks) tasks.RemoveAll(x => x.ExamID == examId);
        }
    }
}
