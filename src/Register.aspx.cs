/*
 * Lets a candidate create or edit an exam registration: personal details, an organisation code
 * checked against schools, a photo and the chosen exam. A 'register' id in the session decides
 * between editing and creating. On first load it prefills the form from that record, and on save
 * it picks Update or Add. The exam list is filtered by the Currency and Position drop-downs. The
 * photo is always staged in ~/temp, and that staged file's path is what Save hands to the business
 * layer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Model.Entity;
using System.Drawing;
namespace Web
{
    public partial class Register : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Filling the form only on the first request keeps postbacks from overwriting what the
            // user has typed.
            if (!Page.IsPostBack)
            {
                int? registerId=null;
                if(Session["register"]!=null)
                {
                    registerId = int.Parse(Session["register"].ToString());
                }
                // The selector is filled before Init so that Init can select the registered exam
                // in it.
                RefreshExamSelector();
                Init(registerId);
                
            }
        }

        private void Init(int? id)
        {
            if (id == null)
            {
                // A new registration starts with empty fields and the first Sex item.
                CompanyCodeBox.Text = CompanyName.Text = Name.Text = QQNO.Text = Email.Text = CellPhone.Text = string.Empty;
                Sex.SelectedIndex = 0;
            }
            else
            {
                var register = new RegisterBLL().Retrieve(id.Value);
                Name.Text = register.Name;
                // The enum value is used directly as the item index, so the Sex list order must
                // match Enum_Sex.
                Sex.SelectedIndex = (int)register.Sex;
                CompanyCodeBox.Text = register.OrgCode;
                QQNO.Text = register.QQ;
                Email.Text = register.Email;
                IDCard.Text = register.IDCard;
                CellPhone.Text = register.Phone;
                var school=new SchoolBLL().RetrieveByCode(register.OrgCode);
                CompanyName.Text = school != null ? school.Name : string.Empty;
                Save.Text = "修改报名信息";
                //加载报名照片
                int examId = int.Parse(Session["examId"].ToString());
                // The stored photo is copied, overwriting any earlier copy, from
                // ~/Register/{examId}/ into ~/temp. Image1 then points at the same staging folder
                // a fresh upload uses, and Save can pass it on unchanged.
                System.IO.File.Copy(this.MapPath("~/Register/" + examId + "/") + register.Image, this.MapPath("~/temp/") + register.Image, true);
                Image1.ImageUrl = "/temp/" + register.Image;
                //加载考试
                ExamSelector.SelectedValue = register.ExamId.Value.ToString();
            }
        }

        private void RefreshExamSelector()
        {
            // Both drop-downs must hold integer values that map onto the enums.
            var currencyValue = (BELDARIO.Exam.Enum.Enum_Currency)int.Parse(Currency.SelectedValue);
            var positionValue = (BELDARIO.Exam.Enum.Enum_Position)int.Parse(Position.SelectedValue);
            var exams = Service<ExamBLL>.Load().Retrieve(currencyValue, positionValue);
            var examRegisterConfigBll = new ExamRegisterConfigBLL();
            // An exam is offered when it has no register config or RegisterIsOpen is true, and its
            // start is no more than two months back; newest start first. Each exam costs one
            // config lookup.
            var items = exams.Where(item =>
                {
                    var c= examRegisterConfigBll.Retrieve(item.Id.Value);
                    return c == null || c.RegisterIsOpen.GetValueOrDefault();
                }).Where(item => item.ExamStartTime.Value >= DateTime.Now.AddMonths(-2)).OrderByDescending(item => item.ExamStartTime.Value);
            // The empty-valued first item is what Save treats as no exam chosen.
            ExamSelector.Items.Clear();
            ExamSelector.Items.Add(new ListItem("请选择考试",""));
            foreach (var item in items)
            {
                ExamSelector.Items.Add(new ListItem(item.ExamName, item.Id.Value.ToString()));
            }
        }

        protected void ImageUploadBtn_Click(object sender, EventArgs e)
        {
            if (!FileUpload1.HasFile) return;
            // Every upload gets a fresh GUID name ending in .jpg, whatever the uploaded format.
            string uploadName=Guid.NewGuid().ToString("N")+".jpg";
            string name = MapPath("~/temp/") + uploadName;
            FileUpload1.SaveAs(name);
            Image1.ImageUrl = "/temp/"+uploadName;
            System.Drawing.Image image;
            try
            {
                image = System.Drawing.Image.FromFile(name);
            }
            catch (OutOfMemoryException)
            {
                // GDI+ answers a file that is not a picture so
                Image1.ImageUrl = "";
                Response.Write("<script>alert('请上传图片')</script>");
                return;
            }
            // The size check only shows an alert and leaves the picture in Image1. The limit is at
            // most 150 pixels wide and 210 high.
            if (image.Width > 150 || image.Height > 210)
            {
                Response.Write("<script>alert('图片像素必须为150*210')</script>");
            }
            // Disposing releases the lock that Image.FromFile keeps on the file, so the staged
            // file can be used later.
            image.Dispose();
        }

        protected void CheckCode_Click(object sender, EventArgs e)
        {
            // Looks the code up exactly as typed, without trimming.
            var school=new SchoolBLL().RetrieveByCode(CompanyCodeBox.Text);
            if (school != null)
            {
                CompanyName.Text = school.Name;
                CompanyName.ToolTip = school.Name;
            }
            else
            {
                CompanyName.ToolTip = CompanyName.Text = string.Empty;
                Response.Write("<script>alert('未找到对应的单位')</script>");
            }
        }

        protected void Save_Click(object sender, EventArgs e)
        {
            int? registerId = null;
            if (Session["register"] != null)
            {
                registerId = int.Parse(Session["register"].ToString());
            }

            var school = new SchoolBLL().RetrieveByCode(CompanyCodeBox.Text);
            // An existing school and a chosen exam are both required before anything is saved.
            if (school == null || ExamSelector.SelectedValue == string.Empty)
            {
                Response.Write("<script>alert('" + (school == null ? "未找到对应的单位" : "请选择考试") + "')</script>");
                return;
            }

            var register = new BELDARIO.Exam.Model.Entity.Register
                {
                    Id = registerId,
                    IDCard=IDCard.Text.Trim().Replace(" ", "").Replace("　", ""),
                    Name=Name.Text.Trim().Replace(" ", "").Replace("　", ""),
                    Email=Email.Text.Trim(),
                    OrgCode=school.Code,
                    Phone=CellPhone.Text.Trim(),
                    QQ=QQNO.Text.Trim(),
                    Sex=(BELDARIO.Exam.Enum.Enum_Sex)int.Parse(Sex.SelectedValue),
                    ExamId=int.Parse(ExamSelector.SelectedValue)
                };

            RegisterBLL bll = new RegisterBLL();
            string msg = string.Empty;
            // The message prefix is chosen by the same null test that picks Add or Update below.
            if (registerId == null)
                msg = "注册";
            else
                msg = "修改";
            
            try
            {
                if (registerId == null)
                {
                    // The photo is passed as the physical path of the file Image1 currently shows.
                    bll.Add(register, Server.MapPath(Image1.ImageUrl));
                }
                else
                {
                    bll.Update(register, Server.MapPath(Image1.ImageUrl));
                }
                msg += "成功";
                // Quotes are escaped so the message stays inside the JavaScript string. On success
                // the browser moves to /Signup.aspx; on failure it stays on the form.
                Response.Write("<script>alert('" + msg.Replace("'",@"\'").Replace("\"",@"\""") + "');location.href=\"/Signup.aspx\"</script>");
            }
            catch(Exception error)
            {
                msg += "失败！" + error.Message;
                Response.Write("<script>alert('" + msg.Replace("'", @"\'").Replace("\"", @"\""") + "');</script>");
            }
            
        }
        /// <summary>
        /// Rebuilds the exam list from the current Position and Currency values so only matching
        /// exams can be chosen.
        /// </summary>
        protected void position_SelectedIndexChanged(object sender, EventArgs e)
        {
            RefreshExamSelector();
        }
    }
}
