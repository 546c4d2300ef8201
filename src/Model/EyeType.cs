/*
 * Eye-count setting; Default is 0 and is the enum's default value.
 */
namespace Model
{
    public enum EyeType { Default, OneEye, TwoEyes }
}
