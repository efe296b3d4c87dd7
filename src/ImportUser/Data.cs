/*
 * Turns an uploaded student list into User rows of five fields: number, name, gender, class and
 * grade. The list is CSV text or the first sheet of an XLS or XLSX workbook read with NPOI. Rows
 * that cannot be split that way are still returned, with the raw text in stuNum and a single
 * InvalidCellCount flag, so the caller can report them. Enum_UnintentedEffect holds per-row
 * problems as bit flags. The extension methods test such a set against one flag mask, or against
 * the mask GetErrorDetail builds for an error category.
 */
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Enum;
using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System;

namespace Web.ImportUser
{
    public static class Data
    {
        /// <summary>
        /// 错误类型
        /// </summary>
        public enum Enum_ErrorType
        {
            /// <summary>
            /// 整行错误，表示本行记录不符合导入标准
            /// </summary>
            RowError = 1,
            /// <summary>
            /// 无关联错误，该关联无法在本文件中与其他数据进行关联
            /// </summary>
            UnRelationError = 2,
            /// <summary>
            /// 有关联错误，该关联可以和其它数据进行对照验证
            /// </summary>
            RelationError = 3,
            /// <summary>
            /// 警告
            /// </summary>
            Warn = 4
        }

        /// <summary>
        /// 示例学校版Excel包含的单元格数
        /// </summary>
        private static int CellCountInSchoolVersion = 5;
        //第一单元格内容
        private const string firstCellTitle = "学号";

        /// <summary>
        /// 获取人员表中的信息
        /// </summary>
        /// <param name="Content">文件内容</param>
        /// <param name="encoding">文本编码</param>
        /// <param name="ext">文件扩展名</param>
        /// <returns></returns>
        public static List<User> GetData(byte[] Content, Encoding encoding, Enum_SpreadSheetExtension ext)
        {
            // Null content, or any extension other than Csv, XLS or XLSX, gives an empty list.
            List<User> users = new List<User>();

            if (Content != null)
            {
                MemoryStream ContentStream = new MemoryStream(Content);

                if (ext == Enum_SpreadSheetExtension.Csv)
                {
                    using (StreamReader sr = new StreamReader(ContentStream, encoding))
                    {
                        int index = 0;//用于填充行号
                        // Peek turns negative at the end of the text, which ends the loop.
                        while (sr.Peek() > 0)
                        {
                            string line = sr.ReadLine();

                            // Any line starting with firstCellTitle is skipped wherever it stands
                            // and is not counted toward Id, so Id is the 1-based number of the
                            // data line.
                            if (line.StartsWith(firstCellTitle))//如果是标题行则不处理
                            {
                                continue;
                            }

                            // A bare split on commas: a quoted field holding a comma adds a part
                            // and makes the row a row error, and a blank line gives one part and
                            // is a row error too.
                            string[] strArrValue = line.Split(','); //用于分离字段得到纯数据
                            if (strArrValue.Count() == CellCountInSchoolVersion)
                            {
                                // Every space is removed from each field, including inner ones;
                                // e.g. "A B" becomes "AB".
                                User user = new User
                                {
                                    Id = ++index,
                                    stuNum = strArrValue[0].Replace(" ", ""),
                                    name = strArrValue[1].Replace(" ", ""),
                                    gender = strArrValue[2].Replace(" ", ""),
                                    className = strArrValue[3].Replace(" ", ""),
                                    gradeName = strArrValue[4].Replace(" ", "")
                                };

                                // In the school version, schoolName gets the fixed value "1";
                                // otherwise it stays null.
                                if (BELDARIO.Exam.BLL.SystemInfo.Version == BELDARIO.Exam.BLL.SystemInfo.VersionType.SchoolVersion)
                                {
                                    user.schoolName = "1";
                                }
                                users.Add(user);
                            }
                            else
                            {
                                // The whole line goes into stuNum so the rejected row can be shown
                                // as it was read.
                                User user = new User()
                                {
                                    Id = ++index,
                                    stuNum = line
                                };
                                user.UnintentedEffectInfo = new Tuple<int, Enum_UnintentedEffect>[] { Tuple.Create(0, Enum_UnintentedEffect.InvalidCellCount) };//行错误
                                users.Add(user);
                            }
                        }
                    }
                }
                //如果是Excel
                else if (ext == Enum_SpreadSheetExtension.XLS || ext == Enum_SpreadSheetExtension.XLSX)
                {
                    NPOI.SS.UserModel.IWorkbook workbook = null;
                    if (ext == Enum_SpreadSheetExtension.XLS)
                    {
                        workbook = new HSSFWorkbook(ContentStream, false);
                    }
                    else if (ext == Enum_SpreadSheetExtension.XLSX)
                    {
                        workbook = new XSSFWorkbook(ContentStream);
                    }

                    // 读取页
                    System.Collections.IEnumerator rows = workbook.GetSheetAt(0).GetRowEnumerator();
                    // index counts every row the enumerator yields, the title row included, so
                    // with a title in the first row the first data row gets Id 2.
                    int index = 0;
                    List<string> cellValues = new List<string>();
                    while (rows.MoveNext())
                    {
                        index++;
                        NPOI.SS.UserModel.IRow row = (NPOI.SS.UserModel.IRow)rows.Current;//循环行

                        bool hasValue = false;
                        cellValues.Clear();
                        // Only the first five cells are read; extra cells are ignored and a
                        // missing cell reads as "". An Excel row therefore never fails on cell
                        // count the way a CSV line does.
                        for (int i = 0; i < CellCountInSchoolVersion; i++)//循环单元格
                        {
                            NPOI.SS.UserModel.ICell cell = row.GetCell(i);
                            if (cell != null)
                            {
                                // The title is recognised only in the first enumerated row.
                                // Breaking here leaves cellValues empty, and the check below then
                                // skips the row.
                                if (index == 1 && i == 0 && cell.ToString() == firstCellTitle)//如果是标题行则不处理
                                {
                                    break;
                                }
                                hasValue = true;
                                cellValues.Add(cell.ToString());
                            }
                            else
                            {
                                cellValues.Add("");
                            }
                        }

                        if (cellValues.Count() == 0)
                        {
                            continue;
                        }

                        // hasValue is false only when all five cells are absent. Such a row
                        // becomes a row error whose stuNum is ",,,," after joining.
                        if (hasValue)
                        {
                            User user = new User
                            {
                                Id = index,
                                stuNum = cellValues[0].Replace(" ", ""),
                                name = cellValues[1].Replace(" ", ""),
                                gender = cellValues[2].Replace(" ", ""),
                                className = cellValues[3].Replace(" ", ""),
                                gradeName = cellValues[4].Replace(" ", "")
                            };

                            if (BELDARIO.Exam.BLL.SystemInfo.Version == BELDARIO.Exam.BLL.SystemInfo.VersionType.SchoolVersion)
                            {
                                user.schoolName = "1";
                            }
                            users.Add(user);
                        }
                        else
                        {
                            User user = new User()
                            {
                                Id = index,
                                stuNum = string.Join(",", cellValues.ToArray()).Replace(" ", "")
                            };
                            user.UnintentedEffectInfo = new Tuple<int, Enum_UnintentedEffect>[] { Tuple.Create(0, Enum_UnintentedEffect.InvalidCellCount) };//行错误
                            users.Add(user);
                        }
                    }
                }
            }
            return users;
        }

        /// <summary>
        /// 获取单行错误项代表的错误内容
        /// </summary>
        /// <param name="errorType"></param>
        /// <returns></returns>
        public static Enum_UnintentedEffect GetErrorDetail(Data.Enum_ErrorType errorType)
        {
            // Starts at 0 (OK), which is also what an unlisted category returns. Each category
            // maps to a mask of flags; e.g. UnRelationError gives 2|4|8|16 = 30.
            Enum_UnintentedEffect source = new Enum_UnintentedEffect();
            switch (errorType)
            {
                case Enum_ErrorType.RowError:
                    source = Enum_UnintentedEffect.InvalidCellCount;
                    break;
                case Enum_ErrorType.UnRelationError:
                    source = Enum_UnintentedEffect.Unidentification | Enum_UnintentedEffect.Empty | Enum_UnintentedEffect.NotPreSet | Enum_UnintentedEffect.InvalidLength;
                    break;
                case Enum_ErrorType.RelationError:
                    source = Enum_UnintentedEffect.ExistedInSameFile | Enum_UnintentedEffect.ExistedInDataBase | Enum_UnintentedEffect.UnidentificationByOrtherData;
                    break;
                case Enum_ErrorType.Warn:
                    source = Enum_UnintentedEffect.Adjusted | Enum_UnintentedEffect.RepeatWarn;
                    break;
            }
            return source;
        }

        /// <summary>
        /// 判断枚举里是否包含指定类别以外的成员
        /// </summary>
        /// <param name="effects"></param>
        /// <param name="errorType"></param>
        /// <returns></returns>
        public static bool IsContainsExceptSpecified(this Enum_UnintentedEffect effects, Enum_ErrorType errorType)
        {
            // Asks whether effects holds any flag outside the category's mask; OK (0) gives false.
            // E.g. Empty|Adjusted (4|64 = 68) against Warn's mask (64|256 = 320) leaves 4, so the
            // result is true: there is more than a warning.
            bool flag = false;
            if (effects != 0)
            {
                flag = IsContainsExceptSpecified(effects, GetErrorDetail(errorType));
            }
            return flag;
        }

        /// <summary>
        /// 判断枚举里是否包含指定类别以外的成员
        /// </summary>
        /// <param name="effects"></param>
        /// <param name="effect"></param>
        /// <returns></returns>
        public static bool IsContainsExceptSpecified(this Enum_UnintentedEffect effects, Enum_UnintentedEffect effect)
        {
            bool flag = false;
            // True when effects has a bit outside effect. Example: effects 6, effect 2 gives 6 & ~2 = 4, true.
            if (effects != 0 && (effects & ~effect) != 0)
            {
                flag = true;
            }
            return flag;
        }

        /// <summary>
        /// 判断枚举里是否包含指定类别的成员
        /// </summary>
        /// <param name="effects"></param>
        /// <param name="effect"></param>
        /// <returns></returns>
        public static bool IsContainsSpecified(this Enum_UnintentedEffect effects, Enum_UnintentedEffect effect)
        {
            // True when the two sets share a flag; e.g. effect 128 against effects
            // Empty|ExistedInDataBase (132) gives 128, so true. An empty effects gives false.
            bool flag = false;
            if (effects != 0 && (effect & effects) != 0)
            {
                flag = true;
            }
            return flag;
        }

        /// <summary>
        /// 判断枚举里是否包含指定类别的成员
        /// </summary>
        /// <param name="effects"></param>
        /// <param name="errorType"></param>
        /// <returns></returns>
        public static bool IsContainsSpecified(this Enum_UnintentedEffect effects, Enum_ErrorType errorType)
        {
            // The same shared-flag test against a category mask; e.g. 128 against RelationError's
            // mask 1|128|512 = 641 is true.
            bool flag = false;
            if (effects != 0)
            {
                flag = IsContainsSpecified(effects, GetErrorDetail(errorType));
            }
            return flag;
        }
    }

    /// <summary>
    /// One imported row. GetData fills Id, the string fields and sometimes schoolName. Gender, the
    /// id fields and Imported are not set there and keep their defaults.
    /// </summary>
    public class User
    {
        public int Id
        {
            get;
            set;
        }

        /// <summary>
        /// For a rejected row, this holds the raw text that was read.
        /// </summary>
        public string stuNum
        {
            get;
            set;
        }
        public string gender
        {
            get;
            set;
        }
        public Enum_Sex Gender
        {
            get;
            set;
        }
        public string name
        {
            get;
            set;
        }
        public string className
        {
            get;
            set;
        }
        public int? classId
        {
            get;
            set;
        }
        public string gradeName
        {
            get;
            set;
        }
        public int? gradeId
        {
            get;
            set;
        }
        public string schoolName
        {
            get;
            set;
        }
        public int? schoolId
        {
            get;
            set;
        }
        /// <summary>
        /// GetData sets this only on row errors, to a single pair of 0 and InvalidCellCount; it is
        /// null for rows read normally.
        /// </summary>
        public Tuple<int, Enum_UnintentedEffect>[] UnintentedEffectInfo
        {
            get;
            set;
        }

        public bool? Imported { get; set; }
    }

    /// <summary>
    /// 意向外效果
    /// </summary>
    [Flags]
    public enum Enum_UnintentedEffect
    {
        /// <summary>
        /// Zero means no problem, and every other member is a single bit, so any mix can be stored
        /// in one value and tested with the mask methods.
        /// </summary>
        OK = 0,
        /// <summary>
        /// 0000000001
        /// </summary>
        ExistedInSameFile = 1 << 0,
        /// <summary>
        /// 0000000010
        /// </summary>
        Unidentification = 1 << 1,
        /// <summary>
        /// 0000000100
        /// </summary>
        Empty = 1 << 2,
        /// <summary>
        /// 0000001000
        /// </summary>
        NotPreSet = 1 << 3,
        /// <summary>
        /// 0000010000
        /// </summary>
        InvalidLength = 1 << 4,
        /// <summary>
        /// 0000100000
        /// </summary>
        InvalidCellCount = 1 << 5,
        /// <summary>
        /// 0001000000
        /// </summary>
        Adjusted = 1 << 6,
        /// <summary>
        /// 0010000000
        /// </summary>
        ExistedInDataBase =1<<7,
        /// <summary>
        /// 0100000000
        /// </summary>
        RepeatWarn=1<<8,
        /// <summary>
        /// 1000000000
        /// </summary>
        UnidentificationByOrtherData =1<<9
    }
}
