/*
 * Imports organisations row by row from the first sheet of an Excel file. Each row is validated
 * and, if accepted, created through ComGroupBLL. The result is a message for each rejected row
 * plus a final count.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BELDARIO.Exam.DAL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using NPOI.SS.UserModel;

namespace BELDARIO.Exam.BLL.OtherComponents
{
    /// <summary>
    /// 从 Excel 导入组织机构：第一个工作表，首行为标题，以下每行一个单位（名称，代码，上级代码；上级代码为空是顶级单位）。
    /// 上级可以是库中已有的，也可以是表中在前面的行
    /// </summary>
    public class OrgImport
    {
        /// <summary>导入，返回每个未导入行一行说明，最后一行为导入数</summary>
        public string Import(string excelPath)
        {
            var msg = new StringBuilder();
            var groups = new EntityDAL<ComGroup>();
            var bll = new ComGroupBLL();
            int count = 0;
            var sheet = WorkbookFactory.Create(excelPath).GetSheetAt(0);
            // Row 0 is the header; messages add 1, so index 1 is reported as row 2.
            for (int i = 1; i <= sheet.LastRowNum; i++)
            {
                var row = sheet.GetRow(i);
                if (row == null) continue;
                // Missing cells read as empty strings, and fully empty rows are skipped.
                var cells = Enumerable.Range(0, 3).Select(c => row.GetCell(c) == null ? "" : row.GetCell(c).ToString().Trim()).ToArray();
                if (cells.All(c => c == "")) continue;
                ComGroup parent = null;
                // The checks run in order and the first failure rejects the row. Each accepted row
                // is created before the next one is read, so a later row can name an earlier row's
                // code as its parent, and a code repeated within the file is rejected as already
                // existing.
                if (cells[0] == "" || cells[1] == "")
                    msg.AppendLine("第" + (i + 1) + "行：名称和代码不能为空");
                else if (groups.Count(new { Code = cells[1] }) > 0)
                    msg.AppendLine("第" + (i + 1) + "行：代码" + cells[1] + "已存在");
                else if (cells[2] != "" && (parent = groups.Retrieve(new { Code = cells[2] }).FirstOrDefault()) == null)
                    msg.AppendLine("第" + (i + 1) + "行：上级代码" + cells[2] + "不存在");
                else
                {
                    int id;
                    var parentId = parent == null ? (int?)null : parent.Id;
                    bll.Create(new ComGroup<ComOrganization> { Name = cells[0], Code = cells[1], Parent_ID = parentId, Group_Flag = Enum_GroupFlags.单位, Detail = new ComOrganization { SuperiorNo = parentId } }, out id);
                    count++;
                }
            }
            return msg.Append("导入" + count + "个组织").ToString();
        }
    }
}
