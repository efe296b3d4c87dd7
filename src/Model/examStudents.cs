/*
 * Examinee record exposing identity, contact details and an image URL as plain lowercase-named
 * settable properties, with no logic of its own.
 */
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Model.Entity;
namespace Web.Model
{
    public class examStudents
    {
        public int id { get; set; }
        public string sex { get; set; }
        public string qq { get; set; }
        public string email { get; set; }
        public string idno { get; set; }
        public string phone { get; set; }
        public string name { get; set; }
        public string imageUrl { get; set; }
    }
}
