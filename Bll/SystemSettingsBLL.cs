/*
 * Stores key-value settings as one row per key, named with the enum name. Reads query the database
 * on every call and give null for a missing row, and writes insert or update that row. Defaults
 * are inserted by SystemBiz seeding only when missing.
 */
using System.Collections.Generic;
using System.Linq;
using BELDARIO.Exam.DAL;
using BELDARIO.Exam.Model.Entity;

namespace BELDARIO.Exam.BLL
{
    /// <summary>系统设置：每个 Enum_Key 一行 SystemSetting（名称为键名）</summary>
    public static partial class SystemSettingsBLL
    {
        /// <summary>
        /// ObjToSubAlarmRate and MrqMutlifyTypeAvgRate are the same enum values as
        /// JUDGE_THRESHOLDRATE and MRQ_NOT_FULL_RIGHT.
        /// </summary>
        public enum Enum_Key
        {
            MultiSelect, PassScore, GoodScore, ExcellentScore, EasyLevel, NormalLevel, HightLightScore, AutoJudgeObject,
            ChangePCTimes, LimitSessionIp, LimitLoginIp, TotalStudentCount, AbsentScore, PreSetPaperCount, ReadyTime,
            BakHisDBPath, MinControllerSupportVersion, MinJudgers, ServerIP, ServerPort, ExamMode, BackUpTime, BackUpInterval,
            MRQ_NOT_FULL_RIGHT, JUDGE_THRESHOLDRATE, 专线客户端版本强制更新, ThresholdValueForExcellent, ThresholdValueForWell, ThresholdValueForFail,
            ObjToSubAlarmRate = JUDGE_THRESHOLDRATE, MrqMutlifyTypeAvgRate = MRQ_NOT_FULL_RIGHT,
        }

        /// <summary>种子：按数值读取的设置与自动备份（“-”为不备份）</summary>
        internal static readonly Dictionary<Enum_Key, string> Defaults = new Dictionary<Enum_Key, string>
        {
            { Enum_Key.MultiSelect, "0.5" }, { Enum_Key.PassScore, "0.6" }, { Enum_Key.GoodScore, "0.75" }, { Enum_Key.ExcellentScore, "0.9" },
            { Enum_Key.EasyLevel, "0.4" }, { Enum_Key.NormalLevel, "0.7" }, { Enum_Key.HightLightScore, "0.8" },
            { Enum_Key.ThresholdValueForExcellent, "0.9" }, { Enum_Key.ThresholdValueForWell, "0.75" }, { Enum_Key.ThresholdValueForFail, "0.6" },
            { Enum_Key.BackUpTime, "-" }, { Enum_Key.BackUpInterval, "-" },
        };

        private static readonly EntityDAL<SystemSetting> dal = new EntityDAL<SystemSetting>();

        /// <summary>设置的当前值，没有设置时为 null</summary>
        public static string GetVolatileValue(Enum_Key key, bool fromDataBase)
        {
            // Looks the row up by name on every call and uses the first match.
            var setting = dal.Retrieve(new { Name = key.ToString() }).FirstOrDefault();
            return setting == null ? null : setting.Value;
        }

        public static object GetStaticValue(Enum_Key key)
        {
            // Returns the same string as GetVolatileValue, typed as object.
            return GetVolatileValue(key, false);
        }

        public static string[] GetValue(Enum_Key[] keys)
        {
            // Values come back in the order of the keys, with null for any missing setting, at one
            // query per key.
            return keys.Select(k => GetVolatileValue(k, true)).ToArray();
        }

        public static void SetValue(Enum_Key key, string value)
        {
            // Inserts a row on first use; otherwise the update object carries only the existing Id
            // and the new Value.
            var setting = dal.Retrieve(new { Name = key.ToString() }).FirstOrDefault();
            if (setting == null) dal.Create(new SystemSetting { Name = key.ToString(), Value = value });
            else dal.Update(new SystemSetting { Id = setting.Id, Value = value });
        }
    }
}
