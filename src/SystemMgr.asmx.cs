/*
 * Exposes JSON script web methods for operation logs, exam rooms, system settings, exam mode,
 * database backups and notices. Each method is a thin layer that checks the session, calls a
 * business-layer service and reshapes the result for the browser. Most methods begin with
 * UserState.IsValid and return BasicResult.LoginTimeout, or an empty list, when it is false; the
 * backup methods also call AuthorizationBLL.Authenticate and return BasicResult.AccessDeny.
 * Settings travel as a dictionary whose keys map to SystemSettingsBLL.Enum_Key values, and
 * GetSettings and SaveSettings apply matching scale factors so fractions reach the client as whole
 * percentages or tenths. The class holds no fields, so every call stands alone.
 */
using DataAdapter;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.BLL.OtherComponents;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using NPOI.HPSF;
using NPOI.HSSF.UserModel;
using NPOI.POIFS.FileSystem;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.Script.Services;
using System.Web.Services;
using Web.Utility;
using System.Security.Cryptography;

namespace Web
{
    /// <summary>
    /// SystemMgr 的摘要说明
    /// </summary>
    [WebService(Namespace = "http://exam.example/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    [ScriptService]
    public class SystemMgr : System.Web.Services.WebService
    {
        /// <summary>
        /// 获取日志列表
        /// </summary>
        /// <returns></returns>
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public DataList GetLogList(int page, int limit, string query, string type)
        {
            #region
            // Starts empty, so an invalid session gets a list with no rows rather than an error
            // object.
            var res = new DataList<Logs>();
            if (UserState.IsValid)
            {
                Filter_Log mutiFilter = new Filter_Log();
                // A single search text is copied into the log text, client IP and user ID match
                // fields of a separate filter. A null query is not equal to "", so these three
                // fields are then set to null.
                if (!"".Equals(query))
                {
                    mutiFilter.LogInfo_MM = query;
                    mutiFilter.ClientIP_MM = query;
                    mutiFilter.UserID_MM = query;
                }

                // The type filter is kept apart from the text filter and is only set when the type
                // string parses as an Enum_AllOperaion name or number; a null or unknown type
                // leaves Operation unset, so all operations are returned.
                Filter_Log filter = new Filter_Log();
                Enum_AllOperaion eType;
                if (Enum.TryParse(type, out eType))
                {
                    filter.Operation = eType;
                }

                DataList<Log> all;
                // Note the argument order: limit comes before page. The total count in all.count
                // covers every matching row, not just the page returned.
                Service<UserLogBLL>.Load().Retrieve(filter, limit, page, out all, mutiFilter);
                // Each entity row is flattened into a Logs item: the time is formatted without a
                // year, and the operation shows its description text instead of its enum name.
                res.count = all.count;
                all.data.rows.ForEach(x =>
                {
                    res.data.rows.Add(new Logs
                    {
                        id = x.Id.Value,
                        user = x.UserID,
                        ip = x.ClientIP,
                        log = x.LogInfo,
                        time = x.LogTime.Value.ToString("MM-dd HH:mm:ss"),
                        type = x.Operation.Value.ToDescription()
                    });
                });
            }
            return res;
            #endregion
        }
        /// <summary>
        /// 删除日志
        /// </summary>
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public BasicResult DeleteLogs(int[] ids)
        {
            // Only this guard protects the delete; no permission check is made beyond a valid
            // session.
            if (!UserState.IsValid) return BasicResult.LoginTimeout;
            #region
            if (Service<UserLogBLL>.Load().Delete(ids) == Enum_Result.Success)
            {
                // On success data echoes the number of ids sent, not a count confirmed by the
                // service.
                return new BasicResult<int> { ok = true, data = ids.Length };
            }
            return new BasicResult { ok = false };
            #endregion
        }
        /// <summary>
        /// 清空所有或限定日志
        /// </summary>
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public BasicResult ClearLogs()
        {
            if (!UserState.IsValid) return BasicResult.LoginTimeout;
            #region
            // Calls the Delete overload with no ids, so no filter is passed from the client.
            if (Service<UserLogBLL>.Load().Delete() == Enum_Result.Success)
            {
                return new BasicResult { ok = true };
            }
            return new BasicResult { ok = false };
            #endregion
        }
        /// <summary>
        /// 获取考场列表
        /// </summary>
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public DataList GetRoomList(int page, int limit, int schoolId)
        {
            #region
            // Without a valid session an empty list is returned.
            var res = new DataList<ExRoom>();
            if (UserState.IsValid)
            {
                DataList<ClassRoom> all;
                // The school id is the only filter, and limit comes before page as in the log
                // query.
                Service<ClassRoomBLL>.Load().Retrive(new Filter_ClassRoom { SchoolID = schoolId }, limit, page, out all);
                res.count = all.count;
                // ConvertAll replaces the rows list outright; each ClassRoom is wrapped through
                // the ExRoom constructor.
                res.data.rows = all.data.rows.ConvertAll<ExRoom>(x => new ExRoom(x));
            }
            return res;
            #endregion
        }
        /// <summary>
        /// 删除考场
        /// </summary>
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public BasicResult DeleteRoom(int[] ids)
        {
            if (!UserState.IsValid) return BasicResult.LoginTimeout;
            #region
            BasicResult<int> res = new BasicResult<int>();
            var result = Service<ClassRoomBLL>.Load().Delete(ids);
            // On failure msg carries the Enum_Result name, for example "Fail" if that member is
            // returned, so the client sees why the delete was refused.
            res.ok = result == Enum_Result.Success;
            if (res.ok) res.data = ids.Length;
            else res.msg = result.ToString();
            return res;
            #endregion
        }
        /// <summary>
        /// 修改或增加考场
        /// </summary>
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public BasicResult SaveRoom(ExRoom room)
        {
            #region
            // With an invalid session this result is returned untouched, so no create or update
            // takes place.
            var res = new BasicResult<int>();
            if (UserState.IsValid)
            {
                ClassRoom r = room.ToEntity();
                var bll = Service<ClassRoomBLL>.Load();
                int id = room.id;
                // An id of 0 means a new room: Create writes the generated key into id. Any other
                // id updates the existing room, and id keeps the value the client sent.
                var result = room.id == 0 ? bll.Create(r, out id) : bll.Update(r);
                res.ok = result == Enum_Result.Success ? true : false;
                // data is set even on failure, so the client always gets back the id it should use
                // next.
                res.data = id;
                if (!res.ok) res.msg = result.ToString();
            }
            return res;
            #endregion
        }
        /// <summary>
        /// 设置
        /// </summary>
        #region 设置
        [WebMethod(enableSession: true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public BasicResult GetSettings()
        {
            #region
            // Unlike most methods here, there is no session check: the settings are returned to
            // any caller.
            var bc = new BasicResult<Dictionary<string, object>>();
            bc.data = new Dictionary<string, object>();
            // Stored rates are fractions shown as percentages, for example a stored 0.6 becomes
            // 60. The value is read as text and parsed, so a non-numeric stored value throws out
            // of the method.
            bc.data.Add("multiSelectCfg", double.Parse(SystemSettingsBLL.GetVolatileValue(SystemSettingsBLL.Enum_Key.MultiSelect, true).ToString()) * 100);
            // The three score levels come back in the order pass, good, excellent, each scaled by
            // 100; SaveSettings relies on the same order when writing them back.
            bc.data.Add("resultLevel", SystemSettingsBLL.GetValue(new[] { SystemSettingsBLL.Enum_Key.PassScore, SystemSettingsBLL.Enum_Key.GoodScore, SystemSettingsBLL.Enum_Key.ExcellentScore }).ToList().ConvertAll(x => double.Parse(x.ToString()) * 100));
            // Difficulty levels are scaled by 10 and truncated, for example a stored 0.35 becomes
            // 3, so anything finer than one tenth is lost on the way to the client.
            bc.data.Add("difficultyLevel", SystemSettingsBLL.GetValue(new[] { SystemSettingsBLL.Enum_Key.EasyLevel, SystemSettingsBLL.Enum_Key.NormalLevel }).ToList().ConvertAll(x => (int)(double.Parse(x.ToString()) * 10)));
            bc.data.Add("threSholdRateKey", double.Parse(SystemSettingsBLL.GetVolatileValue(SystemSettingsBLL.Enum_Key.HightLightScore, true).ToString()) * 100);
            bc.data.Add("autoJudgeObjective", SystemSettingsBLL.GetVolatileValue(SystemSettingsBLL.Enum_Key.AutoJudgeObject, true));
            bc.data.Add("changePCTimes", SystemSettingsBLL.GetVolatileValue(SystemSettingsBLL.Enum_Key.ChangePCTimes, true));
            bc.data.Add("limitSessionIp", SystemSettingsBLL.GetVolatileValue(SystemSettingsBLL.Enum_Key.LimitSessionIp, true));
            bc.data.Add("limitLoginIp", SystemSettingsBLL.GetVolatileValue(SystemSettingsBLL.Enum_Key.LimitLoginIp, true));
            bc.data.Add("studentCount", SystemSettingsBLL.GetVolatileValue(SystemSettingsBLL.Enum_Key.TotalStudentCount, true));
            bc.data.Add("absentScore", SystemSettingsBLL.GetVolatileValue(SystemSettingsBLL.Enum_Key.AbsentScore, true));
            bc.data.Add("prepaperCount", SystemSettingsBLL.GetVolatileValue(SystemSettingsBLL.Enum_Key.PreSetPaperCount, true));
            bc.data.Add("readyTime", SystemSettingsBLL.GetVolatileValue(SystemSettingsBLL.Enum_Key.ReadyTime, true));
            bc.data.Add("backUpPath", SystemSettingsBLL.GetVolatileValue(SystemSettingsBLL.Enum_Key.BakHisDBPath, true));

            // checkReLogin reads the same LimitSessionIp key as limitSessionIp, so the two entries
            // always carry the same value.
            bc.data.Add("checkReLogin", SystemSettingsBLL.GetVolatileValue(SystemSettingsBLL.Enum_Key.LimitSessionIp, true));
            bc.data.Add("minVersion", SystemSettingsBLL.GetVolatileValue(SystemSettingsBLL.Enum_Key.MinControllerSupportVersion, true));


            // Only the school build adds schoolName and only the center build adds minJudgers, so
            // the client must not assume either key is present.
            if (SystemInfo.Version == SystemInfo.VersionType.School)
            {
                string name;
                Service<ComGroupBLL>.Load().RetrieveSchoolName(out name);
                bc.data.Add("schoolName", name);
            }
            if (SystemInfo.Version == SystemInfo.VersionType.Center)
            {
                bc.data.Add("minJudgers", SystemSettingsBLL.GetVolatileValue(SystemSettingsBLL.Enum_Key.MinJudgers, true));
            }

            string[] ipLimits;
            // The IP limit list is sent as an array here but is saved from one newline-separated
            // string in SaveSettings.
            Service<BELDARIO.Exam.BLL.CustomIpBaseBLL>.Load().RetrieveAll(out ipLimits);
            bc.data.Add("ipLimits", ipLimits);

            bc.ok = true;
            return bc;
            #endregion
        }
        [WebMethod(enableSession: true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public BasicResult SaveSettings(Dictionary<string, object> settings)
        {
            if (!UserState.IsValid) return BasicResult.LoginTimeout;
            #region
            var bc = new BasicResult<object>();
            object value;
            // Each key is optional: only the settings present in the dictionary are written, and
            // each is written at once, so a later exception leaves the earlier writes in place.
            if (settings.TryGetValue("multiSelectCfg", out value))
            {
                // This reverses the read-side scaling: 60 is stored as 0.6. int.Parse rejects
                // values such as "60.5", and that exception is not caught here.
                SetValue(SystemSettingsBLL.Enum_Key.MultiSelect, int.Parse(value.ToString()) / 100.0);
            }
            if (settings.TryGetValue("resultLevel", out value))
            {
                // The incoming array must list pass, good and excellent in that order. Each
                // element is parsed as an integer and divided by 100 before being matched by
                // position to the three keys.
                SetValue(new[] { SystemSettingsBLL.Enum_Key.PassScore, SystemSettingsBLL.Enum_Key.GoodScore, SystemSettingsBLL.Enum_Key.ExcellentScore }, ((System.Collections.IEnumerable)value).Cast<object>().ToArray().ToList<object, object>(x => int.Parse(x.ToString()) / 100.0));
            }
            if (settings.TryGetValue("difficultyLevel", out value))
            {
                // Tenths are turned back into fractions, for example 3 becomes 0.3.
                SetValue(new[] { SystemSettingsBLL.Enum_Key.EasyLevel, SystemSettingsBLL.Enum_Key.NormalLevel }, ((System.Collections.IEnumerable)value).Cast<object>().ToArray().ToList<object, object>(x => int.Parse(x.ToString()) / 10.0));
            }
            if (settings.TryGetValue("threSholdRateKey", out value))
            {
                SetValue(SystemSettingsBLL.Enum_Key.HightLightScore, int.Parse(value.ToString()) / 100.0);
            }
            if (settings.TryGetValue("autoJudgeObjective", out value))
            {
                // These values are stored as their ToString text without any range or type check.
                SetValue(SystemSettingsBLL.Enum_Key.AutoJudgeObject, value);
            }
            if (settings.TryGetValue("changePCTimes", out value))
            {
                SetValue(SystemSettingsBLL.Enum_Key.ChangePCTimes, value);
            }
            if (settings.TryGetValue("limitSessionIp", out value))
            {
                SetValue(SystemSettingsBLL.Enum_Key.LimitSessionIp, value);
            }
            if (settings.TryGetValue("limitLoginIp", out value))
            {
                SetValue(SystemSettingsBLL.Enum_Key.LimitLoginIp, value);
            }
            if (settings.TryGetValue("studentCount", out value))
            {
                SetValue(SystemSettingsBLL.Enum_Key.TotalStudentCount, value);
            }
            if (settings.TryGetValue("absentScore", out value))
            {
                SetValue(SystemSettingsBLL.Enum_Key.AbsentScore, value);
            }
            if (settings.TryGetValue("prepaperCount", out value))
            {
                SetValue(SystemSettingsBLL.Enum_Key.PreSetPaperCount, value);
            }
            if (settings.TryGetValue("readyTime", out value))
            {
                SetValue(SystemSettingsBLL.Enum_Key.ReadyTime, value);
            }
            if (settings.TryGetValue("backUpPath", out value))
            {
                SetValue(SystemSettingsBLL.Enum_Key.BakHisDBPath, value);
            }
            if (settings.TryGetValue("checkReLogin", out value))
            {
                // checkReLogin writes the same LimitSessionIp key as limitSessionIp and runs
                // later, so when both are sent the checkReLogin value is the one kept.
                SetValue(SystemSettingsBLL.Enum_Key.LimitSessionIp, value);
            }
            if (settings.TryGetValue("minVersion", out value))
            {
                SetValue(SystemSettingsBLL.Enum_Key.MinControllerSupportVersion, value);
            }

            // The school name and minJudgers are accepted only in the build that reports them, and
            // are silently ignored otherwise.
            if (SystemInfo.Version == SystemInfo.VersionType.School)
            {
                if (settings.TryGetValue("schoolName", out value))
                {
                    Service<ComGroupBLL>.Load().UpdateSchoolName(value.ToString());
                }
            }
            if (SystemInfo.Version == SystemInfo.VersionType.Center)
            {
                if (settings.TryGetValue("minJudgers", out value))
                {
                    SetValue(SystemSettingsBLL.Enum_Key.MinJudgers, value);
                }
            }
            // ok is set before the IP list is saved, so only a failure in UpdateAll can turn it
            // false; failures in the settings above throw instead.
            bc.ok = true;
            if (settings.TryGetValue("ipLimits", out value))
            {
                try
                {
                    // The text is split on '\n' only, so a line ending in "\r\n" keeps its '\r',
                    // and blank lines are passed through as empty entries.
                    Service<BELDARIO.Exam.BLL.CustomIpBaseBLL>.Load().UpdateAll(value.ToString().Split('\n'));
                }
                catch (Exception e)
                {
                    bc.ok = false;
                    bc.msg = e.Message;
                }
            }
            return bc;
            #endregion
        }
        /// <summary>
        /// Every setting is stored as text; a null value throws a NullReferenceException here.
        /// </summary>
        private void SetValue(SystemSettingsBLL.Enum_Key name, object value)
        {
            SystemSettingsBLL.SetValue(name, value.ToString());
        }
        /// <summary>
        /// Pairs keys and values by position: values needs at least as many items as names or
        /// indexing throws, and extra values are ignored.
        /// </summary>
        private void SetValue(SystemSettingsBLL.Enum_Key[] names, List<object> values)
        {
            for (var index = 0; index < names.Length; index++)
            {
                // The value is already a string, so this resolves to the object overload above,
                // which calls ToString once more.
                SetValue(names[index], values[index].ToString());
            }
        }
        #endregion
        #region 模式切换
        [WebMethod(enableSession: true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object GetModeSetting()
        {
            // No session check is made; the current server address and mode can be read by any
            // caller.
            var res = new BasicResult<object> { ok = true };
            res.data = new
            {
                server = SystemSettingsBLL.GetVolatileValue(SystemSettingsBLL.Enum_Key.ServerIP, true) + ":" + SystemSettingsBLL.GetVolatileValue(SystemSettingsBLL.Enum_Key.ServerPort, true),
                mode = (Convert.ToInt16(SystemSettingsBLL.GetVolatileValue(SystemSettingsBLL.Enum_Key.ExamMode, true)) < 1) ? 0 : 1
            };
            return res;
        }

        [WebMethod(enableSession: true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object SaveModeSetting(string server, int mode)
        {
            // Everything below is wrapped so that any exception, including a null server, comes
            // back as ok false with its message.
            if (!UserState.IsValid) return BasicResult.LoginTimeout;
            try
            {
                // Splitting on ':' takes the host before the first colon and the port after it,
                // for example "host:8080" gives "host" and "8080", while "host" alone gets port
                // "80".
                string[] urlinfo = server.Split(':');
                // The integer mode is cast directly to SystemInfo.SchoolExamMode, so any number is
                // accepted. data reports ChangeMode's own success flag, separate from ok.
                bool success = SystemBiz.ChangeMode((SystemInfo.SchoolExamMode)mode, urlinfo[0], urlinfo.Length == 1 ? "80" : urlinfo[1]);
                return new { ok = true, data = success };
            }
            catch (Exception e)
            {
                return new { ok = false, msg = e.Message };
            }
        }

        /// <summary>
        /// 返回上次中心模式状态
        /// </summary>
        [WebMethod(enableSession: true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object RestoreLastCenterExamMode()
        {
            if (!UserState.IsValid) return BasicResult.LoginTimeout;
            try
            {
                // ok only means no exception was thrown; the method returns no status from the
                // restore.
                SystemBiz.RestoreLastCenterExamMode();
                return new
                {
                    ok = true
                };
            }
            catch (Exception e)
            {
                return new { ok = false, msg = e.Message };
            }
        }

        /// <summary>
        /// 切换到校考模式
        /// </summary>
        [WebMethod(enableSession: true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object SwitchToSchoolMode()
        {
            if (!UserState.IsValid) return BasicResult.LoginTimeout;
            try
            {
                // The current user is logged out before the mode change, so the logout stands even
                // if ChangeMode then fails.
                ReLoginManager.Logout(UserState.ID);
                // School mode needs no server address, so null is passed for both host and port.
                var success = SystemBiz.ChangeMode(SystemInfo.SchoolExamMode.School, null, null);
                return new { ok = true, data = success };
            }
            catch (Exception e)
            {
                return new { ok = false, msg = e.Message };
            }
        }

        #endregion
        #region 备份、还原


        [WebMethod(enableSession: true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public BasicResult SaveBackupSetting(AutoBackupSetting setting)
        {
            #region
            // Both checks run in turn: a valid session first, then the database backup permission
            // with the default scope.
            if (!UserState.IsValid) return BasicResult.LoginTimeout;
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.InformationMaintance_DBBackup, UserState.ID, default(Enum_PurviewScope))) return BasicResult.AccessDeny;

            // Days from the client are stored as hours, for example 2 becomes "48". A disabled
            // schedule is marked by storing "-" in both keys.
            if (setting.enable)
            {
                SystemSettingsBLL.SetValue(SystemSettingsBLL.Enum_Key.BackUpTime, setting.time);
                // time is stored as sent, without any format check.
                SystemSettingsBLL.SetValue(SystemSettingsBLL.Enum_Key.BackUpInterval, (setting.interval * 24).ToString());
            }
            else
            {
                SystemSettingsBLL.SetValue(SystemSettingsBLL.Enum_Key.BackUpTime, "-");
                SystemSettingsBLL.SetValue(SystemSettingsBLL.Enum_Key.BackUpInterval, "-");
            }
            return BasicResult.OK;

            #endregion

        }
        [WebMethod(enableSession: true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public BasicResult GetBackupSetting()
        {
            if (!UserState.IsValid) return BasicResult.LoginTimeout;
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.InformationMaintance_DBBackup, UserState.ID, default(Enum_PurviewScope))) return BasicResult.AccessDeny;

            #region
            // The two values are returned in the order of the keys asked for: time first, then
            // interval.
            var data = SystemSettingsBLL.GetValue(new[] { SystemSettingsBLL.Enum_Key.BackUpTime, SystemSettingsBLL.Enum_Key.BackUpInterval });
            string time = data[0];
            string interval = data[1];

            // The schedule counts as enabled only when neither value holds the "-" marker.
            bool enable = !"-".Equals(time) && !"-".Equals(interval);
            return new BasicResult<AutoBackupSetting>
            {
                ok = true,
                data = new AutoBackupSetting
                {
                    enable = enable,
                    interval = enable ? (int)(double.Parse(interval) / (24)) : 1,
                    time = time
                }
            };

            #endregion
        }
        [WebMethod(enableSession: true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public DataList GetBackupList()
        {
            #region
            // No session or permission check is made here, and the list always uses the fixed
            // arguments 1 and 99, with no paging input from the caller.
            DataAdapter.DataList<DBBackUp> datas = Service<DBBackUPBLL>.Load().Retrieve(1, 99);
            // Each backup row is mapped to the client shape, with the state shown as its
            // description text and the time without a year.
            return datas.ConvertTo<DBBackUp, Backup>(x => new Backup
            {
                id = x.Id.Value,
                name = x.Name,
                time = x.BackUpTime.Value.ToString("MM-dd HH:mm:ss"),
                status = x.BackUpState.Value.ToDescription(),
                remark = x.Remarks
            });
            #endregion
        }
        [WebMethod(enableSession: true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public BasicResult DoBackup()
        {
            if (!UserState.IsValid) return BasicResult.LoginTimeout;
            // The same session-then-permission check guards every backup action that changes data.
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.InformationMaintance_DBBackup, UserState.ID, default(Enum_PurviewScope))) return BasicResult.AccessDeny;
            #region
            try
            {
                // Any exception from the backup is caught and its message is returned in msg
                // instead of being thrown to the client.
                Service<DBBackUPBLL>.Load().CreateBackUp();
                return BasicResult.OK;
            }
            catch (Exception e)
            {
                return new BasicResult
                {
                    ok = false,
                    msg = e.Message
                };
            }
            #endregion

        }
        [WebMethod(enableSession: true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public BasicResult DeleteBackups(int[] ids)
        {
            if (!UserState.IsValid) return BasicResult.LoginTimeout;
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.InformationMaintance_DBBackup, UserState.ID, default(Enum_PurviewScope))) return BasicResult.AccessDeny;
            #region
            try
            {
                // All ids are passed in one call; when it throws, the response gives no detail on
                // which backups were removed.
                Service<DBBackUPBLL>.Load().DeleteBackUp(ids);
                return BasicResult.OK;
            }
            catch (Exception e)
            {
                return new BasicResult
                {
                    ok = false,
                    msg = e.Message
                };
            }
            #endregion
        }

        [WebMethod(enableSession: true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public BasicResult RestoreBackup(int id)
        {
            if (!UserState.IsValid) return BasicResult.LoginTimeout;
            if (!AuthorizationBLL.Authenticate(Enum_AllOperaion.InformationMaintance_DBBackup, UserState.ID, default(Enum_PurviewScope))) return BasicResult.AccessDeny;
            #region
            try
            {
                // Restore failures come back as ok false with the exception message; success
                // carries no further data.
                Service<DBBackUPBLL>.Load().ReStoreDB(id);
                return BasicResult.OK;
            }
            catch (Exception e)
            {
                return new BasicResult
                {
                    ok = false,
                    msg = e.Message
                };
            }
            #endregion

        }

        #endregion

        #region 公告管理
        /// <summary>
        /// 添加/修改 公告
        /// </summary>
        /// <param name="content">公告内容</param>
        /// <param name="title">公告标题</param>
        [WebMethod(enableSession: true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object SaveNote(string content, string title)
        {
            // Any signed-in user can post a notice; no permission check is made beyond the
            // session.
            if (!UserState.IsValid) return BasicResult.LoginTimeout;
            try
            {
                // Only Content and Title are set and no Id is given, so whether this adds or
                // updates a notice rests entirely with NoticeBLL.Save.
                NoticeBLL.Save(new Notice()
                {
                    Content = content,
                    Title = title
                });

                return new
                {
                    ok = true
                };
            }
            catch (Exception e)
            {
                return new
                {
                    ok = false,
                    msg = e.Message
                };
            }
        }

        /// <summary>
        /// 获取最后一条公告信息
        /// </summary>
        [WebMethod(enableSession: true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object GetNote()
        {
            // No session check is made, so the latest notice can be read before signing in.
            try
            {
                return new
                {
                    ok = true,
                    data = NoticeBLL.GetLatestNotice()
                };
            }
            catch (Exception e)
            {
                return new
                {
                    ok = false,
                    msg = e.Message
                };
            }
        }

        /// <summary>
        /// 获取公告列表
        /// </summary>
        [WebMethod(enableSession: true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object GetNoteList(int page, int limit)
        {
            if (UserState.IsValid)
            {
                int total = 0;
                // total receives the full number of notices, while list holds only the requested
                // page.
                var list = NoticeBLL.GetNotice(page, limit, out total);
                // Select is lazy, so the projection runs when the result is serialized. A Label of
                // 0 is shown with the new-notice marker; any other label gives null.
                var data = list.Select(
                    item => new
                    {
                        id = item.Id,
                        title = item.Title,
                        content = item.Content,
                        time = ((System.DateTime)item.CreateTime).ToString("yyyy-MM-dd HH:mm:ss"),
                        label = item.Label == 0 ? "新" : null
                    }
                    );
                return new
                {
                    count = total,
                    data = data
                };
            }
            // An invalid session gets a zero count and no data property at all, rather than
            // LoginTimeout.
            return new
            {
                count = 0
            };
        }

        /// <summary>
        /// 删除公告信息
        /// </summary>
        [WebMethod(enableSession: true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object DeleteNotes(int[] ids)
        {
            if (!UserState.IsValid) return BasicResult.LoginTimeout;
            try
            {
                // The bare catch below drops the exception, so the client learns only that the
                // delete failed.
                NoticeBLL.Delete(ids);
                return new
                {
                    ok = true,
                    data = ids.Length
                };
            }
            catch
            {
                return new
                {
                    ok = false
                };
            }
        }

        /// <summary>
        /// Passes the ids to NoticeBLL.Top; like DeleteNotes, it reports the count sent on success
        /// and ok false with no message on any exception.
        /// </summary>
        [WebMethod(enableSession: true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public object TopNote(int[] ids)
        {
            if (!UserState.IsValid) return BasicResult.LoginTimeout;
            try
            {
                // Any exception is swallowed by the bare catch below, so a failed call returns
                // only ok false.
                NoticeBLL.Top(ids);
                return new
                {
                    ok = true,
                    data = ids.Length
                };
            }
            catch
            {
                return new
                {
                    ok = false
                };
            }
        }

        #endregion
    }
}
