/*
 * Carries one exam site's contact details together with the computer rooms it provides, each room
 * with its own staff contact and computer count.
 */
using System.Collections.Generic;

namespace Web.Model
{
    /// <summary>
    /// 考点（机构）信息
    /// </summary>
    public class ExamCenterOrgInfo
    {
        /// <summary>
        /// Id may be null, as may the room Id below.
        /// </summary>
        public int? Id { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public string Admin { get; set; }
        public string Email { get; set; }
        public string QQ { get; set; }
        public string Phone { get; set; }
        /// <summary>
        /// Left null until assigned.
        /// </summary>
        public IEnumerable<RoomInfo> Rooms { get; set; }

        public class RoomInfo
        {
            public int? Id { get; set; }	 //机房id（主键）
            public string Name { get; set; }	//权机房	机房的名称 10 允许数字，数字，数学符号
            public string Admin { get; set; }	//权机房管理员姓名	10
            /// <summary>
            /// Stored as a short, so the count cannot exceed 32767.
            /// </summary>
            public short ComputersCount { get; set; }	//权机房考试高峰期间内投入使用考试计算机的最大使用数量	11
            public string Phone { get; set; }	//权机房管理员联系电话	10
            public string Email { get; set; }	//权机房管理员邮箱	32
            public string QQ { get; set; }	//权机房管理员QQ许数	20 允许数发，通讯符号
        }
    }


}
