/*
 * Error categories numbered 0 to 3, with None as zero.
 */
namespace jalriZa.API.Utopia.DataClasses
{
    public enum ExceptionTypeEnum
    {
        None = 0,
        SystemException = 1,
        General = 2,
        Authentication = 3
    }
}
