/*
 * Shows a spreadsheet of student rows that an earlier step stored in session (its bytes and file
 * name, keyed by the file id in the query string), checks every row, lets the user edit or delete
 * rows in a grid, and imports the rows that pass into the student library. State lives in session:
 * "all_data" holds the full list of parsed User rows, "data" holds the filtered list last bound to
 * the grid, and "ALL_STUDENT_USER_INDATABASE" holds a snapshot of existing students. Each row
 * carries UnintentedEffectInfo, an array of (column index, flags) pairs kept to one pair per
 * column by Union. Checks run in a fixed order: each row on its own, then against the other rows
 * of the file, then against the stored students, schools and classes. Edits, deletions and imports
 * rerun the checks for the rows they touch, and PreRender rebinds the grid and recounts the totals
 * on every postback.
 */
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Web.ImportUser
{
    public partial class preview : System.Web.UI.Page
    {
        /// <summary>
        /// Triples of (school id, code, name), refilled from SchoolBLL on every Page_Load; this
        /// empty list is only what the field holds before that.
        /// </summary>
        List<Tuple<int, string, string>> school_code = new List<Tuple<int, string, string>>();
        /// <summary>
        /// Class list reloaded in Page_PreInit on every request, so class lookups in
        /// ValidateDependentDataInDataBase see the current classes.
        /// </summary>
        List<Classe> classes_cur;

        protected void Page_PreInit(object sender, EventArgs e)
        {
            // Everything the page works on is kept in session, so a brand-new session has no
            // uploaded file and the response is ended at once.
            if (Session.IsNewSession)
                Response.End();

            CClassBLL bll = new CClassBLL();
            // Uses an empty Filter_Class and puts the result in the field for the class lookups.
            bll.Retrieve(new Filter_Class() { }, out classes_cur);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Cleared on every request so a message appears only in the response of the action
            // that set it.
            this.Litera_tips.Text = "";

            //获取本学校合法数据
            school_code = new SchoolBLL().GetSchoolID_Code_Name();

            // Parsing and the first round of checks happen only on the initial GET; postbacks
            // rebind from session in GridView1_PreRender.
            if (!IsPostBack)
            {
                //加载学生库中用户数据
                LoadStudentUserFromDB();
                //从数据库加载数据
                string fileid = Request.QueryString["fileid"];
                // Rows are parsed and validated only on the first GET with a file id;
                // postbacks work only on Session["all_data"].
                if (!string.IsNullOrEmpty(Request.QueryString["fileid"]) && Request.QueryString["fileid"] == fileid)
                {
                    // 从Session[filecontents_id]得到文件内容   
                    var fileContents = (byte[])Session["fileContents_" + fileid];
                    // The extension comes from the file name saved under the same file id as the
                    // bytes.
                    string ext = System.IO.Path.GetExtension((string)Session["filename_" + fileid]);
                    // Stays 0 when the extension matches none of the cases below.
                    Enum_SpreadSheetExtension _ext = 0;
                    // The match is case-sensitive, so a name ending in ".CSV" or ".Xlsx" leaves
                    // _ext at 0.
                    switch (ext)
                    {
                        case ".csv":
                            _ext = Enum_SpreadSheetExtension.csv;
                            break;
                        case ".xls":
                            _ext = Enum_SpreadSheetExtension.xls;
                            break;
                        case ".xlsx":
                            _ext = Enum_SpreadSheetExtension.xlsx;
                            break;
                    }
                    // Encoding.Default is the system's default code page in the .NET Framework; it
                    // is what the page passes to the parser.
                    var data = Data.GetData(fileContents, Encoding.Default, _ext);
                    // Stored before the checks because ValidateDependentDataInSameFile and
                    // ValidateDependentDataInDataBase read the rows from Session["all_data"], not
                    // from this local.
                    Session["all_data"] = data;

                    #region 检查
                    //自身数据验证
                    data.ForEach(x =>
                    {
                        // Runs first because it rewrites grade names, sets gradeId and fills a
                        // blank school name, and the class and school lookups in the later passes
                        // depend on those values.
                        ValidateIdependentData(x);
                    });
                    //文件中数据间依赖关系验证
                    ValidateDependentDataInSameFile();
                    //相关数据库验证
                    ValidateDependentDataInDataBase();
                    #endregion

                    // Binds with whatever filter the dropdown shows on first load.
                    BindData();
                }
            }
        }
        /// <summary>
        /// 加载学生库中用户数据
        /// </summary>
        private void LoadStudentUserFromDB()
        {
            // The snapshot is taken with an empty filter and is reloaded after an import, so rows
            // created by that import are seen by the library check.
            List<StudentUser> studentUsers = new List<StudentUser>();
            Filter_StudentUsers stuFiter = new Filter_StudentUsers();
            new BELDARIO.Exam.BLL.StudentUserBLL(0).Retrieve(stuFiter, ref studentUsers);
            Session["ALL_STUDENT_USER_INDATABASE"] = studentUsers;
        }
        /// <summary>
        /// 从session中初步找出成功或者失败数据
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        private List<User> FindUserData(EnumFilter filter)
        {
            // ORs the flags of every cell of a row, starting from OK; an empty array gives OK.
            Func<Tuple<int, Enum_UnintentedEffect>[], Enum_UnintentedEffect> getLogicalOr = (x) =>
            {
                Enum_UnintentedEffect effects = Enum_UnintentedEffect.OK;
                if (x.Count() > 0)
                {
                    foreach (Tuple<int, Enum_UnintentedEffect> temp in x)
                        effects |= temp.Item2;
                }
                return effects;
            };

            /************* 得到错误数据，由此与“得到导入数据”分离*************/
            Func<User, bool> GetErrorData = x =>
            {
                // A row is error data when Data.IsContainsExceptSpecified reports its combined
                // flags against the Warn class; a row with no flagged cells is never error data.
                bool flag = false;
                Tuple<int, Enum_UnintentedEffect>[] details = x.UnintentedEffectInfo;
                if (details.Count() > 0)
                {
                    if (Data.IsContainsExceptSpecified(getLogicalOr(details), Data.Enum_ErrorType.Warn))
                        flag = true;
                }
                return flag;
            };
            /************* 得到要导入的数据  *************/
            Func<User, bool> GetCanImportData = x =>
            {
                bool flag = false;
                Tuple<int, Enum_UnintentedEffect>[] details = x.UnintentedEffectInfo;
                Enum_UnintentedEffect effects = getLogicalOr(details);
                // The exact opposite of GetErrorData: no details, or combined flags for which the
                // same test is false, so every row falls in exactly one of the two views.
                if (details.Count() == 0 || (details.Count() > 0 && !Data.IsContainsExceptSpecified(effects, Data.Enum_ErrorType.Warn)))
                {
                    flag = true;
                }
                return flag;
            };

            List<User> user = new List<User>();
            // Every filter reads the session list; for allData the same list object is returned,
            // so Session["data"] then refers to it and not to a copy.
            List<User> all = (List<User>)Session["all_data"];
            // A filter value outside the three cases returns the empty list created above, and the
            // grid binds nothing.
            switch (filter)
            {
                case EnumFilter.errorData:
                    user = all.Where(x => GetErrorData(x)).ToList();
                    break;
                case EnumFilter.rightData:
                    user = all.Where(x => GetCanImportData(x)).ToList();
                    break;
                case EnumFilter.allData:
                    user = all;
                    break;
            }
            return user;
        }

        //计算所有错误数目
        private int Count(Enum_UnintentedEffect enum_unintentedeffect)
        {
            // Counts cell entries whose flags equal the given value exactly; a cell holding that
            // flag together with another one is not counted.
            int count = 0;
            foreach (User user in (List<User>)Session["all_data"])
            {
                foreach (Tuple<int, Enum_UnintentedEffect> tuple in user.UnintentedEffectInfo)
                {
                    if (tuple.Item2 == enum_unintentedeffect)
                        count++;
                }
            }
            return count;
        }

        //计算所有类型错误数目
        private Tuple<int, int, int, int> Count()
        {
            // The counters are per cell, not per row, and one cell adds to every class its flags
            // touch; a row with an empty number and an unknown grade adds two entries.
            int rowErrors = 0, unRelationErrors = 0, relationErrors = 0, warns = 0;
            foreach (User userex in (List<User>)Session["all_data"])
            {
                foreach (Tuple<int, Enum_UnintentedEffect> tuple in userex.UnintentedEffectInfo)
                {
                    if (Data.IsContainsSpecified(tuple.Item2, Data.Enum_ErrorType.RowError))
                        rowErrors++;
                    if (Data.IsContainsSpecified(tuple.Item2, Data.Enum_ErrorType.UnRelationError))
                        unRelationErrors++;
                    if (Data.IsContainsSpecified(tuple.Item2, Data.Enum_ErrorType.RelationError))
                        relationErrors++;
                    if (Data.IsContainsSpecified(tuple.Item2, Data.Enum_ErrorType.Warn))
                        warns++;
                }
            }
            return Tuple.Create(rowErrors, unRelationErrors, relationErrors, warns);
        }

        private void ValidateIdependentData(User user)
        {
            // A null row gets no flags at all.
            if (user != null)
            {
                List<Tuple<int, Enum_UnintentedEffect>> list = new List<Tuple<int, Enum_UnintentedEffect>>();
                // Column indexes used throughout: 0 student number, 1 name, 2 gender, 3 class, 4
                // grade, 5 school; they also index the grid's cells in GridView1_RowDataBound.
                if (string.IsNullOrWhiteSpace(user.stuNum))
                    list.Add(Tuple.Create(0, Enum_UnintentedEffect.Empty));
                else if (user.stuNum.Length < 4)
                    list.Add(Tuple.Create(0, Enum_UnintentedEffect.InvalidLength));
                if (string.IsNullOrWhiteSpace(user.name))
                    list.Add(Tuple.Create(1, Enum_UnintentedEffect.Empty));
                if (string.IsNullOrWhiteSpace(user.className))
                    list.Add(Tuple.Create(3, Enum_UnintentedEffect.Empty));
                if (string.IsNullOrWhiteSpace(user.gradeName))
                    list.Add(Tuple.Create(4, Enum_UnintentedEffect.Empty));
                else
                {
                    bool flag = true;
                    // Each alias list maps onto one canonical grade name and grade id 1, 2 or 3;
                    // once rewritten, the name no longer matches the following lists.
                    if (user.gradeName == "初一" || user.gradeName == "1" || user.gradeName == "一年级" || user.gradeName == "一" || user.gradeName == "七年级")
                    {
                        user.gradeName = "初一";
                        user.gradeId = 1;
                        flag = false;
                    }
                    if (user.gradeName == "初二" || user.gradeName == "2" || user.gradeName == "二年级" || user.gradeName == "二" || user.gradeName == "八年级")
                    {
                        user.gradeName = "初二";
                        user.gradeId = 2;
                        flag = false;
                    }
                    if (user.gradeName == "初三" || user.gradeName == "3" || user.gradeName == "三年级" || user.gradeName == "三" || user.gradeName == "九年级")
                    {
                        user.gradeName = "初三";
                        user.gradeId = 3;
                        flag = false;
                    }
                    // Any alias match, the canonical spelling included, adds Adjusted to the grade
                    // cell.
                    if (flag == false)
                        list.Add(Tuple.Create(4, Enum_UnintentedEffect.Adjusted));
                    // The three other names accepted here pass without being rewritten and without
                    // a gradeId set in this method; any other text, such as "4", is marked
                    // Unidentification.
                    if (!(user.gradeName == "初一" || user.gradeName == "初二" || user.gradeName == "初三" || user.gradeName == "高一" || user.gradeName == "高二" || user.gradeName == "高三"))
                        list.Add(Tuple.Create(4, Enum_UnintentedEffect.Unidentification));
                }
                if (string.IsNullOrWhiteSpace(user.schoolName))
                {
                    // In the Standard edition a blank school takes the name of school 1; otherwise
                    // the fixed placeholder text is written, which the code lookup in
                    // ValidateDependentDataInDataBase will not find.
                    if (SystemInfo.Version == SystemInfo.VersionType.Standard)
                        user.schoolName = new SchoolBLL().Retrieve(1).Name;
                    else
                        user.schoolName = "（请填写编码）";
                    list.Add(Tuple.Create(5, Enum_UnintentedEffect.Adjusted));
                }
                // Gender gets no flag; anything but the two accepted values becomes the unknown
                // value, and the cell text is rewritten to that value's description.
                if (user.gender == "男")
                    user.Gender = BELDARIO.Exam.Enum.Enum_Sex.男;
                else if (user.gender == "女")
                    user.Gender = BELDARIO.Exam.Enum.Enum_Sex.女;
                else
                {
                    user.Gender = BELDARIO.Exam.Enum.Enum_Sex.未知;
                    user.gender = EnumDescription.ToDescription(BELDARIO.Exam.Enum.Enum_Sex.未知);
                }
                #region 更新tuple到user中
                // Union needs a list to start from, so a missing array is treated as empty.
                if (user.UnintentedEffectInfo == null)
                {
                    user.UnintentedEffectInfo = new Tuple<int, Enum_UnintentedEffect>[] { };
                }
                // Merging keeps flags set by earlier passes or left after an edit, so re-running
                // this on an edited row only adds flags.
                user.UnintentedEffectInfo = Union(list, user.UnintentedEffectInfo.ToList<Tuple<int, Enum_UnintentedEffect>>());

                #endregion
            }
        }

        /// <summary>
        /// LINQ Union drops tuples equal in both items, then flags are ORed per column; (4,
        /// Adjusted) and (4, Unidentification) become one (4, Adjusted|Unidentification). Groups
        /// come out in order of first appearance.
        /// </summary>
        private Tuple<int, Enum_UnintentedEffect>[] Union(List<Tuple<int, Enum_UnintentedEffect>> list1, List<Tuple<int, Enum_UnintentedEffect>> list2)
        {
            List<Tuple<int, Enum_UnintentedEffect>> list = new List<Tuple<int, Enum_UnintentedEffect>>();
            var group = from x in list1.Union<Tuple<int, Enum_UnintentedEffect>>(list2) group x by x.Item1;
            foreach (var g in group)
            {
                Enum_UnintentedEffect effects = Enum_UnintentedEffect.OK;
                foreach (Tuple<int, Enum_UnintentedEffect> t_tuple in g)
                {
                    effects |= t_tuple.Item2;
                }
                list.Add(Tuple.Create(g.Key, effects));
            }
            return list.ToArray();
        }

        private void ValidateDependentDataInSameFile()
        {
            //文件中数据间依赖关系验证
            List<User> user_oploaded = (List<User>)Session["all_data"];
            // Each row is compared with every row, so work grows with the square of the row count.
            int count = user_oploaded.Count();
            if (count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    // Both rows of a duplicated pair are flagged, since each one runs the check
                    // against the other.
                    ValidateDependentDataInSameFile(user_oploaded, user_oploaded.ElementAt(i));
                }
            }
        }

        /// <summary>
        /// 每个学生数据都进行验证
        /// </summary>
        /// <param name="user_oploaded"></param>
        /// <param name="u"></param>
        private void ValidateDependentDataInSameFile(List<User> user_oploaded, User u)
        {
            if (u.UnintentedEffectInfo == null)
            {
                u.UnintentedEffectInfo = new Tuple<int, Enum_UnintentedEffect>[] { };
            }
            List<Tuple<int, Enum_UnintentedEffect>> InnerList = new List<Tuple<int, Enum_UnintentedEffect>>();
            // A duplicate number is flagged on column 0, while a duplicate name only adds
            // RepeatWarn on column 1. Two rows with null numbers match each other, because string
            // == treats two nulls as equal.
            if ((from x in user_oploaded where x != u && x.stuNum == u.stuNum select x).Count() > 0)
                InnerList.Add(Tuple.Create(0, Enum_UnintentedEffect.ExistedInSameFile));
            if ((from x in user_oploaded where x != u && x.name == u.name select x).Count() > 0)
                InnerList.Add(Tuple.Create(1, Enum_UnintentedEffect.RepeatWarn));
            //原来的tuple构造的UnintentedEffectInfo和增加新的tuple合并
            u.UnintentedEffectInfo = Union(u.UnintentedEffectInfo.ToList<Tuple<int, Enum_UnintentedEffect>>(), InnerList);
        }

        private void ValidateDependentDataInDataBase()
        {
            //查找数据库中需要的表数据
            List<User> user_oploaded = (List<User>)Session["all_data"];
            //学生库中数据
            List<StudentUser> user_inDB = (List<StudentUser>)Session["ALL_STUDENT_USER_INDATABASE"];
            // Every row is checked against the same snapshot taken by LoadStudentUserFromDB.
            if (user_oploaded.Count > 0)
            {
                foreach (User user_uploaded in user_oploaded)
                {
                    ValidateDependentDataInDataBase(user_inDB, user_uploaded);
                }
            }
        }

        private void ValidateDependentDataInDataBase(List<StudentUser> user_inDB, User u)
        {
            if (u.UnintentedEffectInfo == null)
            {
                u.UnintentedEffectInfo = new Tuple<int, Enum_UnintentedEffect>[] { };
            }
            List<Tuple<int, Enum_UnintentedEffect>> InnerList = new List<Tuple<int, Enum_UnintentedEffect>>();
            // After an import the created rows are in the reloaded snapshot, so re-running this
            // check marks them ExistedInDataBase.
            if ((from x in user_inDB where x.PersonNumber == u.stuNum select x).Count() > 0)
                InnerList.Add(Tuple.Create(0, Enum_UnintentedEffect.ExistedInDataBase));
            if ((from x in user_inDB where x.RealName == u.name select x).Count() > 0)
                InnerList.Add(Tuple.Create(1, Enum_UnintentedEffect.RepeatWarn));

            // Trailing class characters are trimmed before comparing, so "3" and the same name
            // with the suffix are equal; TrimEnd removes every repeat of it.
            Func<string, string, bool> compare_class_name = (x1, x2) =>
            {
                bool flag = false;
                if (x1.EndsWith("班"))
                {
                    x1 = x1.TrimEnd('班');
                }
                if (x2.EndsWith("班"))
                {
                    x2 = x2.TrimEnd('班');
                }
                if (x1 == x2)
                {
                    flag = true;
                }
                return flag;
            };
            // The school and class rules differ between the two editions; with any other edition
            // value only the library checks above are applied.
            switch (SystemInfo.Version)
            {
                case SystemInfo.VersionType.Standard:
                    // school_code holds (id, code, name); the cell is matched by code and then
                    // replaced by the display name, which a later check matches by the row's school
                    // id. SingleOrDefault throws if two schools share a code.
                    var c1 = school_code.SingleOrDefault(x => x.Item2 == u.schoolName || (x.Item1 == u.schoolId && x.Item3 == u.schoolName));
                    // A row whose school is neither a known code nor its own id with the matching
                    // name is moved to school 1 and marked Adjusted on column 5.
                    if (c1 != null)
                    {
                        u.schoolId = c1.Item1;
                        u.schoolName = c1.Item3;
                    }
                    else
                    {
                        u.schoolId = 1;
                        u.schoolName = new SchoolBLL().Retrieve(1).Name;//本校名
                        InnerList.Add(Tuple.Create(5, Enum_UnintentedEffect.Adjusted));
                    }
                    //处于数据修正程度时，用一般方式判断完善不了
                    if (HasErrorInTheCell(u.UnintentedEffectInfo, 4))
                    {
                        InnerList.Add(Tuple.Create(3, Enum_UnintentedEffect.UnidentificationByOrtherData));
                    }
                    else
                    {
                        bool flag = true;
                        try
                        {
                            // Matches by class name and grade only, not by school, and takes the
                            // first match. First throws when nothing matches, and the empty catch
                            // leaves flag true, which marks the class Unidentification.
                            Classe theone = classes_cur.First(
                                                o => compare_class_name(o.ClassName, u.className) && o.Gradename == u.gradeName
                                                );
                            if (theone != null)
                            {
                                u.classId = theone.Id;
                                flag = false;
                            }
                        }
                        catch (Exception ee)
                        {

                        }
                        if (flag == true)
                        {
                            InnerList.Add(Tuple.Create(3, Enum_UnintentedEffect.Unidentification));
                        }
                    }
                    break;
                // In this edition an unknown school is not replaced; it is marked Unidentification
                // on column 5.
                case SystemInfo.VersionType.Company:
                    var c = school_code.SingleOrDefault(x => x.Item2 == u.schoolName || (x.Item1 == u.schoolId && x.Item3 == u.schoolName));
                    if (c != null)
                    {
                        u.schoolId = c.Item1;
                        u.schoolName = c.Item3;
                    }
                    else
                        InnerList.Add(Tuple.Create(5, Enum_UnintentedEffect.Unidentification));

                    //处于数据修正程度时，用一般方式判断完善不了
                    if (HasErrorInTheCell(u.UnintentedEffectInfo, 5) || HasErrorInTheCell(u.UnintentedEffectInfo, 4))
                    {
                        InnerList.Add(Tuple.Create(3, Enum_UnintentedEffect.UnidentificationByOrtherData));
                    }
                    else
                    {
                        bool flag = true;
                        try
                        {
                            // This lookup also needs the school to match. SingleOrDefault throws
                            // when two classes match, and the catch then treats an ambiguous class
                            // as not found.
                            Classe theone = classes_cur.SingleOrDefault(
                                                o => compare_class_name(o.ClassName, u.className) && o.Gradename == u.gradeName
                                                    && o.SchoolID == u.schoolId
                                                );
                            if (theone != null)
                            {
                                u.classId = theone.Id;
                                flag = false;
                            }
                        }
                        catch (Exception ee)
                        {

                        }
                        if (flag == true)
                        {
                            InnerList.Add(Tuple.Create(3, Enum_UnintentedEffect.Unidentification));
                        }
                    }
                    break;
            }
            //原来的tuple构造的UnintentedEffectInfo和增加新的tuple合并
            u.UnintentedEffectInfo = Union(u.UnintentedEffectInfo.ToList<Tuple<int, Enum_UnintentedEffect>>(), InnerList);
        }

        /// <summary>
        /// Returns true when the pair for that column has flags for which
        /// Data.IsContainsExceptSpecified against Warn is true.
        /// </summary>
        private bool HasErrorInTheCell(Tuple<int, Enum_UnintentedEffect>[] details, int item_index)
        {
            bool hasError = false;
            if (details.Where(x => x.Item1 == item_index).Count() > 0)
            {
                // SingleOrDefault depends on Union keeping one pair per column; two pairs for the
                // same column would throw here.
                if (Data.IsContainsExceptSpecified(details.SingleOrDefault(x => x.Item1 == item_index).Item2, Data.Enum_ErrorType.Warn))
                {
                    hasError = true;
                }
            }
            return hasError;
        }

        /// <summary>
        /// The dropdown values must be the integers of EnumFilter. The filtered list is saved so
        /// that row indexes in the grid's edit and delete events can be looked up in it.
        /// </summary>
        void BindData()
        {
            //过滤后的数据可在（data）中引用
            EnumFilter enumvalue = (EnumFilter)Convert.ToInt32(this.DropDownList_Filter.SelectedValue);
            var value = FindUserData(enumvalue);
            Session["data"] = value;
            this.GridView1.DataSource = value;
            this.GridView1.DataBind();
        }

        /// <summary>
        /// 在编辑模式下所有值（因为NewValues属性只有值而没有name）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void GridView1_RowUpdating(object sender, GridViewUpdateEventArgs e)
        {
            // Only plain spaces are removed, inside the text as well. Values are read by position,
            // so the order of the editable columns in the markup decides which index holds which
            // field.
            string stuNum = Convert.ToString(e.NewValues[0]).Replace(" ", string.Empty);
            string name = Convert.ToString(e.NewValues[1]).Replace(" ", string.Empty);
            string gender = Convert.ToString(e.NewValues[2]).Replace(" ", string.Empty);
            string className = Convert.ToString(e.NewValues[3]).Replace(" ", string.Empty);
            // The grade comes from the row's dropdown text, not from NewValues, and is not
            // stripped of spaces.
            string gradeName = ((DropDownList)((GridView)(sender)).Rows[e.RowIndex].FindControl("DropDownList1")).SelectedItem.Text;
            string schoolName = Convert.ToString(e.NewValues[4]).Replace(" ", string.Empty);
            List<User> all = (List<User>)Session["all_data"];
            List<User> data = (List<User>)Session["data"];
            // The grid's first data key is read as the row Id, which is what finds the row in the
            // full list.
            Func<User, bool> comparer = x => x.Id == (int)e.Keys[0];
            User one = all.SingleOrDefault(comparer);
            if (one != null)
            {
                // Each changed column drops its old flags so that revalidation can set them
                // afresh; flags of unchanged columns stay.
                List<Tuple<int, Enum_UnintentedEffect>> old_tuple = one.UnintentedEffectInfo.ToList<Tuple<int, Enum_UnintentedEffect>>();
                // Comparisons ignore case, so changing only the case, such as "ab12" to "AB12", is
                // not applied.
                if (String.Compare(one.stuNum, stuNum, true) != 0)
                {
                    old_tuple.RemoveAll(x => x.Item1 == 0);
                    string old_stuNum = one.stuNum;
                    one.stuNum = stuNum;
                    // Rows that still carry the old number are rechecked so that a duplicate flag
                    // caused only by this row goes away.
                    ValidateRowsWithNumber(all, old_stuNum);
                }
                if (String.Compare(one.name, name, true) != 0)
                {
                    old_tuple.RemoveAll(x => x.Item1 == 1);
                    one.name = name;
                }
                if (String.Compare(one.gender, gender, true) != 0)
                {
                    old_tuple.RemoveAll(x => x.Item1 == 2);
                    one.gender = gender;
                }
                if (String.Compare(one.className, className, true) != 0)
                {
                    old_tuple.RemoveAll(x => x.Item1 == 3);
                    one.className = className;
                }
                if (String.Compare(one.gradeName, gradeName, true) != 0)
                {
                    old_tuple.RemoveAll(x => x.Item1 == 4);
                    one.gradeName = gradeName;
                }
                if (String.Compare(one.schoolName, schoolName, true) != 0)
                {
                    old_tuple.RemoveAll(x => x.Item1 == 5);
                    one.schoolName = schoolName;
                }
                #region 重新验证并赋值
                // Written back before the checks, since each of them reads and merges into
                // one.UnintentedEffectInfo.
                one.UnintentedEffectInfo = old_tuple.ToArray();

                //自身数据验证
                ValidateIdependentData(one);
                //文件中数据间依赖关系验证
                ValidateDependentDataInSameFile((List<User>)Session["all_data"], one);
                //相关数据库验证
                ValidateDependentDataInDataBase((List<StudentUser>)Session["ALL_STUDENT_USER_INDATABASE"], one);
                #endregion
            }
            // Leaves edit mode; GridView1_PreRender then rebinds the grid with the new values.
            GridView1.EditIndex = -1;
        }

        protected void GridView1_RowEditing(object sender, GridViewEditEventArgs e)
        {
            // Editing forces the "all data" view; the edited row's index in the bound (filtered)
            // list is turned into its index in the full list.
            GridView1.EditIndex = ((List<User>)Session["all_data"]).IndexOf(((List<User>)Session["data"])[e.NewEditIndex]);
            if (this.DropDownList_Filter.SelectedValue != Convert.ToString((int)EnumFilter.allData))
            {
                // Keeps the filter chosen before the switch in view state.
                ViewState["last_DropDownList_Filter_SelectedValue"] = this.DropDownList_Filter.SelectedValue;
                this.DropDownList_Filter.SelectedValue = Convert.ToString((int)EnumFilter.allData);
                Litera_tips.Text = "<span style='color:rgb(73,202,158);'>编辑模式下已经将视图切换到“显示所有数据”</span>";
            }
        }

        protected void GridView1_PreRender(object sender, EventArgs e)
        {
            // PreRender runs after the event handlers, so the grid and totals show the result of
            // an update, delete or import; the first GET was already bound in Page_Load.
            if (IsPostBack)
            {
                BindData();
            }
            GridView _gridview = (GridView)sender;
            // EditIndex is a position in the full list, which matches the grid rows because
            // GridView1_RowEditing switched the view to all data.
            if (GridView1.EditIndex != -1 && _gridview.Rows.Count > 0)
            {
                //GridView中只能有一个编辑行
                GridViewRow _row = _gridview.Rows[GridView1.EditIndex];
                // Reapplied after binding, so it overrides the cell colors set in
                // GridView1_RowDataBound.
                SetEdtingRowAndCellStyle(_row);
            }
            #region 状态统计
            Tuple<int, int, int, int> tuple = Count();
            if (tuple != null)
            {
                // A zero total shows fixed text; any other total shows the number followed by a
                // unit character.
                tips_row_error.Text = tuple.Item1 == 0 ? "：)" : string.Format("{0}个", tuple.Item1.ToString());
                tips_nonrelation_error.Text = tuple.Item2 == 0 ? "：)" : string.Format("{0}个", tuple.Item2.ToString());
                tips_relation_error.Text = tuple.Item3 == 0 ? "：)" : string.Format("{0}个", tuple.Item3.ToString());
                tips_warn.Text = tuple.Item4 == 0 ? "：)" : string.Format("{0}个", tuple.Item4.ToString());
            }
            #endregion
        }

        /// <summary>
        /// 取消编辑按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void GridView1_RowCancelingEdit(object sender, GridViewCancelEditEventArgs e)
        {
            // Only edit mode ends; the row's values and flags stay as they were.
            GridView1.EditIndex = -1;
        }

        protected void GridView1_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                // The row in edit mode opens its grade list on the row's grade, so saving keeps it.
                var grade = e.Row.FindControl("DropDownList1") as DropDownList;
                // Only the edit template has this dropdown, so rows in normal mode skip it.
                if (grade != null) grade.SelectedIndex = grade.Items.IndexOf(grade.Items.FindByText((string)DataBinder.Eval(e.Row.DataItem, "gradeName")));
                Tuple<int, Enum_UnintentedEffect>[] details = (Tuple<int, Enum_UnintentedEffect>[])DataBinder.Eval(e.Row.DataItem, "UnintentedEffectInfo");
                if (details != null && details.Count() > 0)
                {
                    Enum_UnintentedEffect cell = Enum_UnintentedEffect.OK;
                    foreach (Tuple<int, Enum_UnintentedEffect> tuple in details)
                    {
                        // The flag's column index is used directly as the cell index, so the
                        // grid's first six columns must follow the column order used by the
                        // checks.
                        SetCellStyle(e.Row.Cells[tuple.Item1], tuple.Item2);
                        cell |= tuple.Item2;
                    }
                    // The row style uses the flags of all cells ORed together.
                    SetRowStyle(e.Row, cell);
                }
                // Column 6 is styled on every data row and shows the imported marker once the row
                // has been created.
                SetCellStyle(e.Row.Cells[6], Color.FromArgb(255, 255, 255), Color.FromArgb(0, 0, 255));
                e.Row.Cells[6].Style["text-align"] = "center";
                bool? imported = (bool?)DataBinder.Eval(e.Row.DataItem, "Imported");
                if (imported != null && imported.Value)
                    e.Row.Cells[6].Text = "（已导入）";
            }
        }

        protected void GridView1_RowDeleting(object sender, GridViewDeleteEventArgs e)
        {
            // ToList makes a new list, so the grid's bound list and any earlier reference to the
            // old one are left as they were until the new list is stored below.
            List<User> all = ((List<User>)Session["all_data"]).ToList<User>();
            List<User> data = (List<User>)Session["data"];
            // The row index refers to the filtered list that was bound, not to the full list.
            User user_deleting = data.ElementAt(e.RowIndex);
            all.RemoveAll(x => x.Id == user_deleting.Id);
            // Rows that shared the deleted row's number are rechecked, so a lone survivor loses
            // its duplicate flag.
            ValidateRowsWithNumber(all, user_deleting.stuNum);
            Session["all_data"] = all;
            // A row in edit mode would move up or past the end.
            GridView1.EditIndex = -1;
        }

        /// <summary>
        /// Checks again, in the file and in the library, the rows with the student number that a
        /// deleted or renumbered row had, so that none keeps a duplicate that is gone.
        /// </summary>
        private void ValidateRowsWithNumber(List<User> all, string stuNum)
        {
            // ToList takes the matching rows first, so the checks run over a fixed set.
            all.Where(x => x.stuNum == stuNum).ToList().ForEach(x =>
            {
                // Union only adds flags, so the old relation flags must be cleared first or a
                // duplicate that has gone would stay marked.
                ClearSpecifiedUnEffect(x, Data.Enum_ErrorType.RelationError);
                ValidateDependentDataInSameFile(all, x);
                ValidateDependentDataInDataBase((List<StudentUser>)Session["ALL_STUDENT_USER_INDATABASE"], x);
            });
        }

        #region 编辑模式行和单元格样式
        /// <summary>
        /// 编辑模式行和单元格样式
        /// </summary>
        /// <param name="row"></param>
        private void SetEdtingRowAndCellStyle(GridViewRow row)
        {
            row.Height = 35;
            foreach (TableCell c in row.Cells)
            {
                c.BackColor = Color.FromArgb(73, 202, 158);
                c.ForeColor = Color.Black;
                c.BorderColor = Color.FromArgb(112, 112, 112);
                // Undoes what SetRowStyle does to rows with a wrong cell count, so all cells of
                // the edited row can be seen.
                c.Visible = true;
                c.ColumnSpan = 1;
            }
        }

        /// <summary>
        /// 清除特殊单元格样式
        /// </summary>
        /// <param name="cell"></param>
        private void ClearCellStyle(TableCell cell)
        {
            cell.BackColor = Color.White;
            cell.ForeColor = Color.Black;
        }

        /// <summary>
        /// 设置单元格样式
        /// </summary>
        /// <param name="cell"></param>
        /// <param name="BackColor"></param>
        /// <param name="ForeColor"></param>
        private void SetCellStyle(TableCell cell, Color BackColor, Color ForeColor)
        {
            cell.BackColor = BackColor;
            cell.ForeColor = ForeColor;
        }

        /// <summary>
        /// 设置行样式
        /// </summary>
        /// <param name="row"></param>
        /// <param name="enum_UnintentedEffect"></param>
        private void SetRowStyle(GridViewRow row, Enum_UnintentedEffect enum_UnintentedEffect)
        {
            // Example with nine cells: cells 1 to 7 are hidden, cell 0 spans 8 columns and cell 8
            // stays visible.
            if ((enum_UnintentedEffect & Enum_UnintentedEffect.InvalidCellCount) == Enum_UnintentedEffect.InvalidCellCount)
            {
                int count_right = row.Cells.Count;
                for (int i = 1; i < count_right - 1; i++)
                {
                    row.Cells[i].Visible = false;
                }
                row.Cells[0].ColumnSpan = count_right - 1;
                row.BackColor = Color.FromArgb(255, 221, 202);
                row.ForeColor = Color.FromArgb(217, 0, 18);
                ((LinkButton)row.FindControl("LinkButton_Edit")).CssClass = "display_none";
            }
        }
        /// <summary>
        /// 传入枚举设置错误类型单元格样式
        /// </summary>
        /// <param name="cell"></param>
        private void SetCellStyle(TableCell cell, Enum_UnintentedEffect enum_UnintentedEffect)
        {
            //根据业务逻辑的不同将错误类型分为三种级别
            if (Data.IsContainsSpecified(enum_UnintentedEffect, Data.Enum_ErrorType.UnRelationError))
            {
                cell.BackColor = Color.FromArgb(213, 0, 18);
                cell.ForeColor = Color.White;
            }
            else if (Data.IsContainsSpecified(enum_UnintentedEffect, Data.Enum_ErrorType.RelationError))
            {
                cell.BackColor = Color.FromArgb(238, 102, 0);
                cell.ForeColor = Color.White;
            }
            else if (Data.IsContainsSpecified(enum_UnintentedEffect, Data.Enum_ErrorType.Warn))
            {
                cell.BackColor = Color.FromArgb(240, 230, 79);
                cell.ForeColor = Color.Black;
            }
        }
        #endregion

        protected void DropDownListFilter_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The edited row's index is one in the view being left.
            GridView1.EditIndex = -1;
        }

        //导入所有信息
        protected void LinkButton_Import_Click(object sender, EventArgs e)
        {
            // Only rows in the "right data" view are created; rows counted as errors are left out.
            List<User> enable = FindUserData(EnumFilter.rightData);
            List<User> allUsers = (List<User>)Session["all_data"];
            List<StudentUser> allUsers_InDb = (List<StudentUser>)Session["ALL_STUDENT_USER_INDATABASE"];
            int success_count = 0;
            int fail_count = 0;
            if (enable.Count > 0)
            {
                #region 导入学生
                BELDARIO.Exam.BLL.StudentUserBLL stuBLL = new BELDARIO.Exam.BLL.StudentUserBLL();
                Action<User> create = X =>
                {
                    StudentUser stuUser = new StudentUser()
                    {
                        PersonNumber = X.stuNum,
                        RealName = X.name,
                        Gender = X.Gender,
                        ClassID_Cur = X.classId,
                        Group_ID = X.schoolId,
                        Password = Guid.NewGuid().ToString("N").Substring(0, 8)
                    };

                    int userId = 0;
                    try
                    {
                        // A failing create is caught and counted, the row keeps no Imported mark,
                        // and the remaining rows are still tried.
                        stuBLL.Create(stuUser, out userId);
                        //数据库中插入成功的数据，设置Imported为true，作用是为了在数据库验证中判断改用户为已经存在
                        allUsers.First(x => x.Id == X.Id).Imported = true;
                        allUsers.ForEach(x =>
                        {
                            if (x.Id == X.Id)
                            {
                                x.Imported = true;
                            }
                        });
                        success_count++;
                    }
                    catch (Exception e1)
                    {
                        fail_count++;
                    }
                };
                // Rows are created one at a time in the order of the full list.
                enable.ForEach(x => create(x));
                #endregion
            }
            //重新加载
            LoadStudentUserFromDB();
            allUsers_InDb = (List<StudentUser>)Session["ALL_STUDENT_USER_INDATABASE"];
            //清除已经导入的
            allUsers.ForEach(x =>
            {
                // Runs for every row marked Imported, including rows imported by earlier clicks.
                if (x.Imported != null)
                {
                    if (x.Imported.Value)
                    {
                        ClearSpecifiedUnEffect(x, Data.Enum_ErrorType.RelationError);
                        ValidateDependentDataInSameFile(allUsers, x);
                        ValidateDependentDataInDataBase(allUsers_InDb, x);
                    }
                }
            });
            // The total passed is the number of rows that were tried, not the number of rows in
            // the file.
            Litera_tips.Text = GetAlert(enable.Count, success_count, fail_count);
        }

        //清除指定错误类型
        private void ClearSpecifiedUnEffect(User u, Data.Enum_ErrorType error_type)
        {
            // Data.GetErrorDetail turns the error class into the flag mask to remove.
            Enum_UnintentedEffect enum_unintentedeffect = Data.GetErrorDetail(error_type);
            if (u.UnintentedEffectInfo != null && u.UnintentedEffectInfo.Count() > 0)
            {
                List<Tuple<int, Enum_UnintentedEffect>> old_tuple = u.UnintentedEffectInfo.ToList<Tuple<int, Enum_UnintentedEffect>>();
                // Loops over the original array while changing the copy, so the collection being
                // enumerated is never modified.
                foreach (Tuple<int, Enum_UnintentedEffect> _temp in u.UnintentedEffectInfo)
                {
                    // The class's flags are cleared from the cell; remaining flags are kept as the
                    // cell's new flags, and none left drops the tuple.
                    if ((_temp.Item2 & ~enum_unintentedeffect) != 0)
                    {
                        // A cell with flags A|B, where the mask covers only A, becomes (column,
                        // B); rewritten pairs move to the end of the array.
                        old_tuple.Remove(_temp);
                        old_tuple.Add(Tuple.Create(_temp.Item1, _temp.Item2 & ~enum_unintentedeffect));
                    }
                    else
                    {
                        old_tuple.Remove(_temp);
                    }
                }
                u.UnintentedEffectInfo = old_tuple.ToArray();
            }
        }

        /// <summary>
        /// 弹出导入成功
        /// </summary>
        ///<param name="total">可用数量</param>
        ///<param name="success_count">成功数量</param>
        ///<param name="fail_count">失败数量</param>
        private string GetAlert(int total, int success_count, int fail_count)
        {
            StringBuilder sb = new StringBuilder();
            // Example: 5 usable rows with 3 created and 2 failing give the message with both
            // counts; 0 usable rows give the first message.
            if (total == 0)
            {
                sb.Append("未导入任何数据，因为没有可用数据");
            }
            else
            {
                if (success_count == 0)
                {
                    sb.Append("未导入任何数据");
                }
                else
                {
                    if (fail_count == 0)
                    {
                        sb.Append("成功导入" + success_count + "条数据");
                    }
                    else
                    {
                        sb.Append("成功导入" + success_count + "条数据，另有" + fail_count + "条数据未导入");
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// 数据过滤方式
        /// </summary>
        private enum EnumFilter
        {
            /// <summary>
            /// These numbers must equal the values of DropDownList_Filter's items, since BindData
            /// converts the selected value straight to this enum.
            /// </summary>
            errorData = 1,
            rightData = 2,
            allData = 3
        }
    }
}
