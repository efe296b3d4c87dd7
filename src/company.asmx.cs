/*
 * Script service for an organisation user, with session state enabled on every method. It covers
 * the user's own exam centers and their rooms, and reviewing and exporting registered students. It
 * also submits or withdraws the organisation's registration audit and binds student counts to exam
 * centers and session times. Each method identifies the caller through UserState.ID or
 * UserState.Code and delegates to a BLL. It writes Json.NET output directly to the response as
 * application/json. Changing methods wrap their work in try/catch and report through BasicResult
 * ok/msg.
 */
using DataAdapter;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Services;
using Web.Model;

namespace Web
{
    /// <summary>
    /// company 的摘要说明
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    [System.Web.Script.Services.ScriptService]
    public class company : System.Web.Services.WebService
    {

        /// <summary>
        /// 获取考点信息
        /// </summary>
        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void GetExamCenterOrgs()
        {
            // Lists centers whose parent is the current user, flagged as ExamCenter and with
            // StatusIsNull set, so soft-deleted ones are filtered by status.
            ComGroupBLL comBll = Service<ComGroupBLL>.Load();
            var comGroups = comBll.Retrieve(new Filter_ComGroup
            {
                Parent_ID = UserState.ID,
                Group_Flag = Enum_GroupFlags.ExamCenter,
                StatusIsNull = true
            });
            var classRoomBll = Service<ClassRoomBLL>.Load();
            // This Select is deferred. The Count() below and the serialization each enumerate it,
            // so the room lookup runs once per center for each pass.
            var examCenters = comGroups.Select(item =>
            {
                var rooms = classRoomBll.Retrieve(new Filter_ClassRoom
                {
                    SchoolID = item.Id
                });
                return new
                {
                    Id = item.Id,
                    Name = item.Name,
                    RoomsCount = rooms.Count(),
                    ComputerCount = rooms.Sum(t => t.ComputerCount ?? default(short)),
                    Contact = item.Contact,
                    Phone = item.Phone,
                    QQ = item.QQ,
                    Email = item.Email,
                    Code = item.Code
                };
            });
            string json = JsonConvert.SerializeObject(new
            {
                Count = examCenters.Count(),
                Exams = examCenters
            });
            Context.Response.ContentType = "application/json";
            Context.Response.Write(json);
        }

        /// <summary>
        /// 是否本单位（当前用户）的考点
        /// </summary>
        private static bool IsOwnExamCenter(int id)
        {
            // A center belongs to the caller only if it exists, its Parent_ID equals UserState.ID
            // and it carries the ExamCenter flag.
            var center = new ComGroupBLL().Retrieve(id);
            return center != null && center.Parent_ID == UserState.ID && center.Group_Flag == Enum_GroupFlags.ExamCenter;
        }

        /// <summary>
        /// 删除考点
        /// </summary>
        /// <param name="id"></param>
        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void DeleteExamCenterOrg(int id)
        {
            var comGroupBll = new ComGroupBLL();
            var result = new BasicResult();
            // Fetched before the try, and later used to choose between a soft and a hard delete.
            var examCenters = new ExamCenterBLL().RetrieveExamCenterBySchooId(id);
            try
            {
                // The ownership check comes first, then the binding check; either failure leaves
                // the center untouched and returns the message in msg.
                if (!IsOwnExamCenter(id))
                {
                    throw new ApplicationException("不是本单位的考点，不能删除");
                }
                if (Service<RegisterExamCenterBindBLL>.Load().RetrieveByExamCenterId(id).Count() > 0)
                {
                    throw new ApplicationException("本考点还有未结束的考试，不能删除");
                }
                // A center that still has ExamCenter records for this school is only soft-deleted;
                // otherwise it is removed with Delete(id, true).
                if(examCenters.Count() > 0) {
                    comGroupBll.SoftDelete(id);
                } else {
                    comGroupBll.Delete(id, true);
                }
                result.ok = true;
            }
            catch (Exception ex)
            {
                result.msg = ex.Message;
            }
            string json = JsonConvert.SerializeObject(result);
            Context.Response.ContentType = "application/json";
            Context.Response.Write(json);
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void GetExamCenterOrg(int id)
        {
            var comBll = new ComGroupBLL();
            ComGroup<School> school;
            // The center is read twice: once as ComGroup<School> to reach Detail.Address, and once
            // as a plain ComGroup for the contact fields.
            comBll.Retrieve<School>(id, out school);
            var comGroup = comBll.Retrieve(id);
            var rooms = new ClassRoomBLL().Retrieve(new Filter_ClassRoom {SchoolID = id });
            string json = JsonConvert.SerializeObject(new ExamCenterOrgInfo()
            {
                Id = comGroup.Id,
                Admin = comGroup.Contact,
                QQ = comGroup.QQ,
                Phone = comGroup.Phone,
                Name = comGroup.Name,
                Email = comGroup.Email,
                Address = school.Detail.Address,
                Rooms = rooms.Select(item => new ExamCenterOrgInfo.RoomInfo
                {
                    Id = item.Id,
                    Admin = item.Admin,
                    Phone = item.Phone,
                    QQ = item.QQ,
                    Email = item.Email,
                    Name = item.RoomName,
                    ComputersCount = item.ComputerCount ?? default(short),
                })
            });
            Context.Response.ContentType = "application/json";
            Context.Response.Write(json);
        }

        /// <summary>
        /// 创建考点
        /// </summary>
        /// <param name="examCenterOrg"></param>
        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void SaveExamCenterOrg(string examCenterOrg)
        {
            // The posted string is a JSON ExamCenterOrgInfo. A null Id means create; a value means
            // edit an existing center.
            ExamCenterOrgInfo o = JsonConvert.DeserializeObject<ExamCenterOrgInfo>(examCenterOrg);
            ComGroup g;
            // g is the caller's own group. Its Id, AreaCode and Parent_ID feed the authority code,
            // region and generated code of the school.
            new ComGroupBLL().Retrieve(UserState.ID, out g);
            var schoolBll = new SchoolBLL();
            // Characters refused in center and room names; the same list is applied to both.
            var inValidChars = new[]{
                @"\",
                "/",
                ":",
                "*",
                "?",
                "\"",
                "<",
                ">",
                "|"
            };
            var result = new BasicResult();
            string json;
            try
            {
                School org = null;
                if (o.Id != null)
                {
                    // Editing requires that the center is the caller's own and that no students
                    // are bound to it yet.
                    if (!IsOwnExamCenter(o.Id.Value))
                    {
                        throw new ApplicationException("不是本单位的考点，不能修改");
                    }
                    org = schoolBll.Retrieve(o.Id.Value);
                    if (Service<RegisterExamCenterBindBLL>.Load().RetrieveByExamCenterId(org.Id.Value).Count() > 0)
                    {
                        throw new ApplicationException("该考点已经有考生绑定，不能被修改");
                    }
                }
                var school = new School
                {
                    Id = o.Id,
                    HoldTypeCode = "3",
                    Phone = o.Phone,
                    HomePage = "xxx",
                    CompenentAuthoritiesCode = g.Id.ToString(),
                    RegionCode = g.AreaCode,
                    PrincipalName = o.Admin,
                    Email = o.Email,
                    Address = o.Address == null ? "default" : o.Address,
                    Code = org == null ? g.Parent_ID + DateTime.Now.ToString("yyMMddHHmmssffff") : org.Code,
                    Name = o.Name,
                    QQ = o.QQ
                };
                foreach (var str in inValidChars)
                {
                    if (school.Name.Contains(str))
                    {
                        throw new ApplicationException("考点名称不能包含 “" + str + "”");
                    }
                }
                // The name check inside this Select only runs when rooms is enumerated. It first
                // fires at the Count() below, which is still inside the try, so its exception
                // lands in msg.
                var rooms = o.Rooms.Select(item => {
                    foreach (var str in inValidChars)
                    {
                        if (item.Name.Contains(str))
                        {
                            throw new ApplicationException("考场名称不能包含 “" + str + "”");
                        }
                    }
                    return (new ClassRoom
                    {
                        Id = item.Id,
                        ComputerCount = item.ComputersCount,
                        RoomName = item.Name,
                        Location = "x",
                        Admin = item.Admin,
                        Email = item.Email,
                        QQ = item.QQ,
                        Phone = item.Phone
                    });
                });
                // At least one room is required and the summed computers must exceed 0, with null
                // counted as 0. Rooms of 0 and null are rejected; rooms of 0 and 3 pass.
                if (rooms.Count() == 0 || rooms.Sum(item => item.ComputerCount ?? default(int)) == 0)
                {
                    throw new ApplicationException("考点至少要有一个机位数大于0的考场");
                }
                // Any school returned for this name, with the edited Id passed as Id_NE, aborts
                // the save as a duplicate name.
                if (schoolBll.Retrieve(new Filter_School
                {
                    Id_NE = o.Id,
                    Name = o.Name
                }).Count() > 0)
                {
                    throw new ApplicationException("系统中已经存在名为" + o.Name + "的考点");
                }
                // The deferred rooms sequence is handed over as is, so each enumeration inside
                // Update or Create rebuilds the ClassRoom objects.
                if (school.Id != null)
                {
                    schoolBll.Update(school, rooms, UserState.ID);
                }
                else
                {
                    schoolBll.Create(school, rooms, UserState.ID);
                }
                result.ok = true;
            }
            catch (Exception ex)
            {
                result.msg = ex.Message;
            }
            json = JsonConvert.SerializeObject(result);
            Context.Response.ContentType = "application/json";
            Context.Response.Write(json);

        }

        /// <summary>
        /// 获取考生
        /// </summary>
        /// <param name="auditState"></param>
        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void GetCompanyStudents(int auditState, int examId)
        {
            // Students are looked up by the caller's Code rather than its ID.
            var code = UserState.Code;
            string json = JsonConvert.SerializeObject(new
            {
                Students = new RegisterBLL().Retrieve(code, examId, auditState)
                .Select(item => new examStudents
                {
                    id = item.Id.Value,
                    name = item.Name,
                    sex = EnumDescription.ToDescription(item.Sex),
                    qq = item.QQ,
                    email = item.Email,
                    idno = item.IDCard,
                    phone = item.Phone,
                    imageUrl = string.Format("/Register/{0}/{1}.jpg", item.ExamId, item.IDCard)
                }).OrderBy(item => item.name),
                StudentsCount = new RegisterBLL().RetrieveStudentsCount(examId, code, (Enum_StudentAudit)auditState)
            });
            Context.Response.ContentType = "application/json";
            Context.Response.Write(json);
        }

        /// <summary>
        /// 导出学生报名信息
        /// </summary>
        /// <param name="auditState"></param>
        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void ExportStudents(int auditState, int examId)
        {
            var code = UserState.Code;
            string json = JsonConvert.SerializeObject(new
            {
                url = new RegisterBLL().ExportRegisterInfo(code, examId, auditState)
            });
            Context.Response.ContentType = "application/json";
            Context.Response.Write(json);
        }

        /// <summary>
        /// 审核考生
        /// </summary>
        /// <param name="ids">考生的Id</param>
        /// <param name="pass"></param>
        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void AuditStudents(string ids, bool pass)
        {
            var result = new BasicResult();
            try
            {
                // Blank or whitespace ids skip the audit entirely but still report ok true.
                if (!string.IsNullOrWhiteSpace(ids))
                {
                    // Ids are comma-separated integers. Parsing is deferred into Audit, so "1,,2"
                    // or a non-number throws there and is reported in msg.
                    var s = ids.Split(',').Select(item => int.Parse(item));

                    new RegisterBLL().Audit(s, pass);
                }
                result.ok = true;
            }
            catch (Exception ex)
            {
                result.msg = ex.Message;
            }
            var json = JsonConvert.SerializeObject(result);
            Context.Response.ContentType = "application/json";
            Context.Response.Write(json);
        }


        /// <summary>
        /// 获取报名审核状态
        /// </summary>
        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void GetParentAuditState(int examId)
        {
            var audit = Service<OrgStudentsAuditBLL>.Load().Retrieve(examId, UserState.ID);
            var result = new BasicResult<int>();
            // With no audit record the state is 0. A record with a null AuditState yields the
            // enum's default, cast to int.
            if (audit == null)
            {
                result.data = 0;
            }
            else
            {
                result.data = (int)(audit.AuditState ?? default(Enum_StudentAudit));
            }
            result.ok = true;
            // Only ok and the numeric state are sent, under the name state.
            string json = JsonConvert.SerializeObject(new { ok=result.ok, state = result.data } );
            Context.Response.ContentType = "application/json";
            Context.Response.Write(json);
        }

        /// <summary>
        /// 提交报名审核
        /// </summary>
        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void SubmitToParentAudit(int examId)
        {
            var result = new BasicResult();
            try
            {
                // Submits the caller's students for this exam to the parent's audit; any refusal
                // from the business layer comes back in msg.
                Service<OrgStudentsAuditBLL>.Load().SubmitAudit(UserState.ID, examId);
                result.ok = true;
            }
            catch (Exception ex)
            {
                result.msg = ex.Message;
            }
            var json = JsonConvert.SerializeObject(result);
            Context.Response.ContentType = "application/json";
            Context.Response.Write(json);
        }

        /// <summary>
        /// 撤销审核
        /// </summary>
        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void Reback(int examId)
        {
            var result = new BasicResult();
            try
            {
                // Withdraws the caller's submitted audit for the exam; errors are returned in msg.
                Service<OrgStudentsAuditBLL>.Load().RebackAudit(UserState.ID, examId);
                result.ok = true;
            }
            catch (Exception ex)
            {
                result.msg = ex.Message;
            }
            var json = JsonConvert.SerializeObject(result);
            Context.Response.ContentType = "application/json";
            Context.Response.Write(json);
        }

        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void GetSessionTime(int examId)
        {
            // Each session is sent as its id plus StartTime formatted MM-dd HH:mm; a session
            // without a StartTime makes .Value throw.
            var result = Service<SessionTimeBLL>.Load().RetrieveSessionTimesByExamID(examId).Select(item => new
            {
                id = item.Id,
                time = item.StartTime.Value.ToString("MM-dd HH:mm")
            });

            var json = JsonConvert.SerializeObject(result);
            Context.Response.ContentType = "application/json";
            Context.Response.Write(json);
        }


        /// <summary>
        /// 获取考点
        /// </summary>
        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void GetExamCenters(int examId)
        {
            // Centers the caller has already bound for this exam, used below to leave them out of
            // the choice list.
            var examCenterIds = Service<RegisterExamCenterBindBLL>.Load().Retrieve(examId, UserState.ID).Select(item => item.ExamCenterId.Value);
            var comBll = Service<ComGroupBLL>.Load();
            var current = comBll.Retrieve(UserState.ID);
            // Both the caller's own centers and its parent's centers are offered, so the caller's
            // Parent_ID must have a value.
            var parentIds = new[] { UserState.ID, current.Parent_ID.Value };
            var filter = new Filter_ComGroup
            {
                Group_Flag = Enum_GroupFlags.ExamCenter,
                Ids_NotIn = examCenterIds.Count() > 0 ? examCenterIds : null,
                Parent_IDs = parentIds.ToList(),
                StatusIsNull = true
            };
            var examCenters = comBll.Retrieve(filter).OrderBy(item => item.Name);

            var roombll = Service<ClassRoomBLL>.Load();
            var result = examCenters.Select(item =>
                new
                {
                    id = item.Id,
                    name = item.Name,
                    @checked = item.Parent_ID == UserState.ID ? true : false,
                    computersCount = roombll.Retrieve(new Filter_ClassRoom { SchoolID = item.Id.Value }).Sum(t => t.ComputerCount ?? default(short))
                });
            string json = JsonConvert.SerializeObject(result);
            Context.Response.ContentType = "application/json";
            Context.Response.Write(json);
        }

        /// <summary>
        /// 获取未绑定考站的人数
        /// </summary>
        /// <param name="examId"></param>
        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void GetUnBindStudentsCount(int examId)
        {
            // The business layer counts the caller's students for this exam that are not yet bound
            // to a center.
            var cnt = Service<RegisterExamCenterBindBLL>.Load().GetUnbindStudentsCount(examId, UserState.ID);
            var result = new
            {
                ok = true,
                count = cnt
            };
            string json = JsonConvert.SerializeObject(result);
            Context.Response.ContentType = "application/json";
            Context.Response.Write(json);
        }

        /// <summary>
        /// 绑定
        /// </summary>
        /// <param name="examId"></param>
        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void BindStudents(int examId, int examCenterId, int studentsCount, int sessionTimeId)
        {
            var result = new BasicResult();
            try
            {
                // Binds studentsCount of the caller's students to the chosen center and session;
                // capacity or count rules enforced there surface in msg.
                Service<RegisterExamCenterBindBLL>.Load().Bind(examId, examCenterId, UserState.ID, studentsCount, sessionTimeId);
                result.ok = true;
            }
            catch (Exception ex)
            {
                result.msg = ex.Message;
            }
            var json = JsonConvert.SerializeObject(result);
            Context.Response.ContentType = "application/json";
            Context.Response.Write(json);
        }

        /// <summary>
        /// 获取绑定信息
        /// </summary>
        /// <param name="examId"></param>
        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void GetBindStudents(int examId)
        {
            // One entry per binding the caller holds for this exam, each enriched with the
            // center's name, rooms and computers.
            var entities = Service<RegisterExamCenterBindBLL>.Load().Retrieve(examId, UserState.ID);
            var comGroupBll = Service<ComGroupBLL>.Load();

            var classRoomBll = new ClassRoomBLL();
            var sessionTimeBll = new SessionTimeBLL();
            string output = JsonConvert.SerializeObject(
                entities.Select(item =>
                {
                    var rooms = classRoomBll.Retrieve(new Filter_ClassRoom { SchoolID = item.ExamCenterId.Value });
                    var compCount = rooms.Sum(t => t.ComputerCount ?? default(short));
                    return new
                    {
                        id = item.Id,
                        examCenter = comGroupBll.Retrieve(item.ExamCenterId.Value).Name,
                        roomsCount = rooms.Count(),
                        computersCount = compCount,
                        studentsCount = item.StudentsCount,
                        roundsCount = (int)Math.Ceiling(item.StudentsCount.Value * 1.0 / compCount),
                        sessionTime = item.SessionTimeId.GetValueOrDefault() > 0 ? sessionTimeBll.Retrieve(item.SessionTimeId.Value).StartTime.Value.ToString("MM-dd HH:mm") : ""
                    };
                })
            );

            Context.Response.ContentType = "application/json";
            Context.Response.Write(output);
        }

        /// <summary>
        /// 删除绑定
        /// </summary>
        /// <param name="id"></param>
        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void DeleteBindInfo(int id)
        {
            var result = new BasicResult();
            try
            {
                // The binding is removed by its own id as given; errors from the business layer
                // are returned in msg.
                Service<RegisterExamCenterBindBLL>.Load().DeleteBindInfo(id);
                result.ok = true;
            }
            catch (Exception ex)
            {
                result.msg = ex.Message;
            }
            var json = JsonConvert.SerializeObject(result);
            Context.Response.ContentType = "application/json";
            Context.Response.Write(json);
        }

    }
}
