/*
 * Declares three page types, each tied to a fixed integer code.
 */
namespace Web
{
    public enum OrginalPageType
    {
        Normal = 300507,
        /// <summary>
        /// 年级长专用
        /// </summary>
        GLeader = 600801,
        Pro = 900104
    }
}
