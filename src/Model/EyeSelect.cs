/*
 * Eye choice of left, right or both; Left is the default.
 */
namespace Model
{
    public enum EyeSelect { Left, Right, Binocular }
}
