/*
 * Generic create, update and delete for one entity type; each call passes straight to EntityDAL<T>
 * and turns the result into Enum_Result. Only Update can report failure, which happens when no row
 * is changed.
 */
using BELDARIO.Exam.DAL;
using BELDARIO.Exam.Enum;

namespace BELDARIO.Exam.BLL
{
    /// <summary>一种实体的增、改、删</summary>
    public abstract class EntityBLL<T> : BLL_Root where T : class, new()
    {
        protected readonly EntityDAL<T> dal = new EntityDAL<T>();

        public Enum_Result Create(T entity, out int id)
        {
            id = dal.Create(entity);
            return Enum_Result.成功;
        }

        public Enum_Result Update(T entity)
        {
            return dal.Update(entity) > 0 ? Enum_Result.成功 : Enum_Result.失败;
        }

        public Enum_Result Delete(int[] ids)
        {
            dal.Delete(ids);
            return Enum_Result.成功;
        }
    }
}
