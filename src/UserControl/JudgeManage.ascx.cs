/*
 * Declares four numbered values, one to four, that name the action under way.
 */
namespace Web.UserControl
{
    public enum IamDoing
    {
        CreatingJGroup = 1,
        UpdateJGroup = 2,
        UpdateProficient = 3,
        UpdateJudgeManger = 4
    }
}
